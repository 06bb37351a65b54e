/*
 * Builds and fills one tab page of a work-order screen: the layout id decides which page object
 * loads data into the given view. Correctivo, avisos and recogida/entrega page objects are kept in
 * dictionaries owned by the caller and keyed by the principal id as text, so each is created once
 * and reused on later calls. Incidence, intervention and revision page objects are made fresh on
 * every call. The constructor runs CargarFicha at once, and GetFichaCorrectivos then returns
 * whichever correctivo object that call created or found.
 */
using Android.Views;
using Android.App;
using System;
using System.Collections.Generic;

namespace aaaaaaaaaaaaaa
{
    class CargadorFichas
    {

        /// <summary>
        /// These three fields are set only when the matching dictionary is passed. Otherwise each
        /// keeps its value from an earlier CargarFicha call on this object, or stays null.
        /// </summary>
        FichasCorrectivo oFichasCorrectivo;
        FichasAvisos oFichasAvisos;
        FichasRecogidaEntrega oFichaRecogidaEntrega;

        /// <summary>
        /// Returns null when no correctivo dictionary was given to any CargarFicha call on this
        /// loader.
        /// </summary>
        public FichasCorrectivo GetFichaCorrectivos()
        {
            return oFichasCorrectivo;
        }

        /// <summary>
        /// Parameter order differs from CargarFicha, where OldView comes after the recogida/entrega
        /// dictionary, and the call below reorders them to match. Keep both signatures in step when
        /// either changes.
        /// </summary>
        public CargadorFichas(View oView, Activity pActiviy, int intIdLayout, int intIDIntervencion, int intIDPrincipal, Dictionary<string, FichasCorrectivo> pDicFichas = null, Dictionary<string, FichasAvisos> pDicFichasAvisos = null, View OldView = null, Dictionary<string, FichasRecogidaEntrega> pDicFichasRecogidaEntregas = null, bool pBloqueado = false, bool pLeerCodigoEquipo = false)
        {
            try
            {
                CargarFicha(oView, pActiviy, intIdLayout, intIDIntervencion, intIDPrincipal, pDicFichas, pDicFichasAvisos, pDicFichasRecogidaEntregas, OldView, pBloqueado, pLeerCodigoEquipo);
            }
            catch (Exception ex)
            {
                // Reports the exception message and the name of the method that threw, with an
                // empty third argument.
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// The caller's dictionaries are changed here: an id not yet present gets a new entry.
        /// Passing the same dictionaries on each call lets the same page object be reused across
        /// calls.
        /// </summary>
        public void CargarFicha(View oView, Activity pActiviy, int intIdLayout, int intIDIntervencion, int intIDPrincipal, Dictionary<string, FichasCorrectivo> pDicFichas = null, Dictionary<string, FichasAvisos> pDicFichasAvisos = null, Dictionary<string, FichasRecogidaEntrega> pDicFichasRecogidaEntrega = null, View OldView = null, bool pBloqueado = false, bool pLeerCodigoEquipo = false)
        {
            // Any exception raised while building or loading a page is caught below and dropped
            // with no message. The call then returns with the page partly filled or not filled.
            try
            {
                // Create-or-reuse step: the key is the principal id as a decimal string, so id 42
                // uses key "42". The first call for an id builds the page with pBloqueado and
                // stores it. Later calls reuse the stored object, so a different pBloqueado or
                // activity passed later does not reach it.
                if (pDicFichas != null)
                {
                    if (pDicFichas != null)
                    {
                        if (!pDicFichas.ContainsKey(intIDPrincipal.ToString()))
                        {
                            oFichasCorrectivo = new FichasCorrectivo(oView, pActiviy, intIdLayout, intIDPrincipal, pBloqueado);
                            pDicFichas.Add(intIDPrincipal.ToString(), oFichasCorrectivo);
                        }
                        else
                        {
                            oFichasCorrectivo = pDicFichas[intIDPrincipal.ToString()];
                            // oView is reached through the type, so one value is shared by every
                            // FichasCorrectivo. This sets that shared view to the one just passed
                            // in, for all instances alike.
                            FichasCorrectivo.oView = oView;
                        }
                    }
                    else
                    {
                        oFichasCorrectivo = new FichasCorrectivo(oView, pActiviy, intIdLayout, intIDPrincipal, pBloqueado);
                    }
                }
                // Same create-or-reuse rule for avisos pages, with their own dictionary and the
                // same string key.
                if (pDicFichasAvisos != null)
                {
                    if (pDicFichasAvisos != null)
                    {
                        if (!pDicFichasAvisos.ContainsKey(intIDPrincipal.ToString()))
                        {
                            oFichasAvisos = new FichasAvisos(oView, pActiviy, intIdLayout, intIDPrincipal, pBloqueado);
                            pDicFichasAvisos.Add(intIDPrincipal.ToString(), oFichasAvisos);
                        }
                        else
                        {
                            oFichasAvisos = pDicFichasAvisos[intIDPrincipal.ToString()];
                            FichasAvisos.oView = oView;
                        }
                    }
                    else
                    {
                        oFichasAvisos = new FichasAvisos(oView, pActiviy, intIdLayout, intIDPrincipal, pBloqueado);
                    }
                }
                // Same rule again for recogida/entrega pages; their oView is also set through the
                // type.
                if (pDicFichasRecogidaEntrega != null)
                {
                    if (pDicFichasRecogidaEntrega != null)
                    {
                        if (!pDicFichasRecogidaEntrega.ContainsKey(intIDPrincipal.ToString()))
                        {
                            oFichaRecogidaEntrega = new FichasRecogidaEntrega(oView, pActiviy, intIdLayout, intIDPrincipal, pBloqueado);
                            pDicFichasRecogidaEntrega.Add(intIDPrincipal.ToString(), oFichaRecogidaEntrega);
                        }
                        else
                        {
                            oFichaRecogidaEntrega = pDicFichasRecogidaEntrega[intIDPrincipal.ToString()];
                            FichasRecogidaEntrega.oView = oView;
                        }
                    }
                    else
                    {
                        oFichaRecogidaEntrega = new FichasRecogidaEntrega(oView, pActiviy, intIdLayout, intIDPrincipal, pBloqueado);
                    }
                }

                // These three are built on every call, whatever the layout, and are never cached.
                // Incidence and revision also take the intervention id, which the cached kinds do
                // not receive.
                FichasIncidencia oFichasIncidencia = new FichasIncidencia(oView, pActiviy, intIDIntervencion, intIDPrincipal);
                FichasIntervencion oFichasIntervencion = new FichasIntervencion(oView, pActiviy, intIDPrincipal);
                FichasRevision oFichasRevision = new FichasRevision(oView, pActiviy, intIDIntervencion, intIDPrincipal);



                // intIdLayout picks the loader, and several layouts share one loader. A layout
                // with no case loads nothing. Cases for a cached kind use its field, so the
                // matching dictionary must have been passed in this call or an earlier one.
                switch (intIdLayout)
                {
                    case Resource.Layout.Avisos_DatosAvisos:
                        oFichasAvisos.CargarFichaDatosAvisos();
                        break;

                    case Resource.Layout.Avisos_Actividades:
                        oFichasAvisos.CargarFichaActividades();
                        break;

                    case Resource.Layout.Avisos_Mensajes:
                        oFichasAvisos.CargarFichaMensajes();
                        break;

                    case Resource.Layout.Avisos_Documentos:
                        oFichasAvisos.CargarFichaDocumentos();
                        break;

                    case Resource.Layout.Correctivos_Datos:
                    case Resource.Layout.Correctivos_DatosOnline:
                        // Both correctivo data layouts go through the same loader, which also gets
                        // the previous view.
                        oFichasCorrectivo.CargarFichaDatosCorrectivo(OldView);
                        break;

                    case Resource.Layout.Correctivos_Contactos:
                        oFichasCorrectivo.CargarFichaContactoCorrectivo();
                        break;

                    case Resource.Layout.Correctivos_Equipos:
                        oFichasCorrectivo.CargarFichaEquipos(OldView);
                        break;

                    // A forecast of the order, opened from its list to edit it or to make a new one.
                    case Resource.Layout.Correctivos_Materiales:
                    case Resource.Layout.AccionCorrectivaMaterialPrevisionLayout:
                    case Resource.Layout.nuevo_material:
                        oFichasCorrectivo.CargarFichaMateriales();
                        break;
                    // The locked materials layout runs the same loader as the editable ones. Any
                    // difference must come from the layout itself or from the pBloqueado given
                    // when the page was first built.
                    case Resource.Layout.Correctivos_MaterialesBloqueado:
                        oFichasCorrectivo.CargarFichaMateriales();
                        break;
                    case Resource.Layout.Correctivos_MaterialesPrevision:
                        oFichasCorrectivo.CargarFichaMaterialesPrevision();
                        break;

                    case Resource.Layout.Correctivos_Tiempos:
                        oFichasCorrectivo.CargarFichaTiempos();
                        break;

                    case Resource.Layout.Correctivos_Cierre:
                        oFichasCorrectivo.CargarFichaCierreCorrectivo(OldView);
                        break;

                    case Resource.Layout.Correctivos_Documentos:
                        oFichasCorrectivo.CargarFichaImagenes();
                        break;

                    case Resource.Layout.RevisionWordPdf:
                        // This viewer layout is shared, and the avisos dictionary decides its
                        // owner. A call that passes both an avisos and a correctivo dictionary
                        // shows the avisos viewer.
                        if (pDicFichasAvisos != null)
                        {
                            oFichasAvisos.CargarVisorWeb();
                        }
                        else
                        {
                            oFichasCorrectivo.CargarVisorWeb();
                        }
                        break;

                    // The intervention, incident and revision pages MainTabs is given (DasboardCentro,
                    // FichasIntervencion) show the pages of these cases.
                    case Resource.Layout.IntervencionDatosGenerales:
                        // Intervention page objects are built from the principal id only, without
                        // the intervention id.
                        oFichasIntervencion.CargarFichaDatosIntervencion();
                        break;

                    case Resource.Layout.Correctivos_Gastos:
                    case Resource.Layout.IntervencionGasto:
                        oFichasIntervencion.CargarFichaGastosIntervencion();
                        break;

                    case Resource.Layout.Correctivos_Acciones:
                    case Resource.Layout.IntervencionAccion:
                        oFichasIntervencion.CargarFichaAccionesIntervencion();
                        break;

                    case Resource.Layout.Correctivos_Incidencias_Datos:
                    case Resource.Layout.IncidenciaDatosGenerales:
                    case Resource.Layout.FichaContenidoVacia:
                        // The empty-content layout is routed to the incidence data loader along
                        // with the two incidence data layouts.
                        oFichasIncidencia.CargarFichaDatosIncidencia();
                        break;

                    case Resource.Layout.Correctivos_Incidencias_Acciones:
                    case Resource.Layout.IncidenciaAccion:
                    case Resource.Layout.DatosGenerales_Fichas:
                        // The general-data layout goes to the incidence actions loader, not to a
                        // data loader.
                        oFichasIncidencia.CargarFichaAccionesIncidencia();
                        break;

                    case Resource.Layout.Correctivos_Incidencias_Diagnostico:
                    case Resource.Layout.IncidenciaDiagnostico:
                    case Resource.Layout.FichaContenidoDiagnostico:
                        oFichasIncidencia.CargarFichaDatosDiagnosticoIncidencia();
                        break;

                    case Resource.Layout.CorrectivoIncidenciaMateriales:
                    case Resource.Layout.IncidenciaMaterial:
                    case Resource.Layout.FichaContenidoMateriales:
                        oFichasIncidencia.CargarFichaMaterialesIncidencia();
                        break;

                    case Resource.Layout.Revision_Datos:
                    case Resource.Layout.RevisionDatosGenerales:
                        oFichasRevision.CargarFichaDatosRevision();
                        break;

                    case Resource.Layout.Revision_Materiales:
                    case Resource.Layout.RevisionMaterial:
                        // Two revision materials layouts share one loader on the fresh revision
                        // object.
                        oFichasRevision.CargarFichaMaterialesRevision();
                        break;
                    case Resource.Layout.PreventivosRecogidaEntregaEquipos_Datos:
                        oFichaRecogidaEntrega.CargarFichaDatosRecogidaEntrega(OldView);
                        break;
                    case Resource.Layout.CorrectivosRecogidaEntregaEquipos_Equipos:
                        // Only this editable equipment layout forwards pLeerCodigoEquipo; the
                        // locked variant below always passes false.
                        oFichaRecogidaEntrega.CargarFichaEquipos(OldView, pLeerCodigoEquipo);
                        break;
                    case Resource.Layout.CorrectivosRecogidaEntregaEquipos_EquiposPropios:
                        oFichaRecogidaEntrega.CargarFichaEquiposPropios(OldView);
                        break;
                    case Resource.Layout.Correctivos_DatosRecogidaEntregaEquipos:
                        // This layout passes null instead of OldView to the same data loader used
                        // for the preventive layout above.
                        oFichaRecogidaEntrega.CargarFichaDatosRecogidaEntrega(null);
                        break;
                    case Resource.Layout.CorrectivosRecogidaEntregaEquipos_EquiposBloqueados:
                        oFichaRecogidaEntrega.CargarFichaEquipos(OldView, false);
                        break;
                    case Resource.Layout.CorrectivosRecogidaEntregaEquipos_EquiposPropiosBloqueados:
                        // The locked variant of own equipment calls the same loader as the
                        // editable one, with the previous view.
                        oFichaRecogidaEntrega.CargarFichaEquiposPropios(OldView);
                        break;
                    case Resource.Layout.Correctivos_Cierre_RecogidaEntrega:
                        // The closing page for recogida/entrega also gets the previous view, like
                        // the correctivo closing loader.
                        oFichaRecogidaEntrega.CargarFichaCierreRecogidaEntrega(OldView);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

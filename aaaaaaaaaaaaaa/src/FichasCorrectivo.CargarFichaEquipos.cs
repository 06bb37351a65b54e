/*
 * Fills the equipment tab of a corrective order. It reads the order header, wires the tab's
 * buttons, fills the inspection and linked-order spinners, decides whether the order may be
 * edited, and builds the equipment list with one column per configured attribute plus an anomaly
 * count. The list rows are prepared on a worker thread, which posts the adapter and item-click
 * handler to the UI thread and then passes the same rows, columns and lookups to
 * CrearAdaptadorEquipos. Fields of the partial class carry state between methods:
 * oRevisionPlanificadaTecnico set here is read later by SeleccionarAnomaliasEquipo, bEditable
 * gates the equipment form, and oTipoEquipamientoActual, when set, narrows the list to one zone
 * and type family. AgregarObservaciones edits the notes of one equipment row of the order through
 * a dialog.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using System.Data;
using Negocio;
using Datos;
using BaseNegocio;
using Android.Widget;
using FlatUI;
using Android.Graphics;
using Entidades;
using System.Linq;
using System.Threading;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// Business object the methods here use to look up inspections, either by equipment type or
        /// by inspection code.
        /// </summary>
        private RevisionPlanificadaTecnicoNE oRevisionPlanificadaTecnicoNE = new RevisionPlanificadaTecnicoNE();

        #region <---  FUNCIONES  --->
        /// <summary>
        /// Rebuilds the tab from the stored order IDPrincipal. When OldView is given, its list is
        /// the one refilled and the list's existing checks are kept. A null OldView means a fresh
        /// load that clears them. The method can run again on the same view: the button and header
        /// handlers are removed before being added, so those subscriptions do not pile up across
        /// reloads.
        /// </summary>
        public void CargarFichaEquipos(View OldView = null)
        {
            // Any failure below goes to the console and leaves the tab partly filled. Nothing is
            // rethrown to the caller.
            try
            {
                //Cargo la cabecera
                oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);

                //Controles xml
                bHayCambiosFichaEquipos = false;
                Spinner oEdRevision = (Spinner)oView.FindViewById(Resource.Id.revisiones);
                LinearLayout oLyctrlRevisiones = (LinearLayout)oView.FindViewById(Resource.Id.lyctrl_revisiones);
                // Removing the handler before adding it keeps exactly one header toggle handler,
                // even after repeated loads.
                oLyctrlRevisiones.Click -= Ly_cabecera_equipos_Click;
                oLyctrlRevisiones.Click += Ly_cabecera_equipos_Click;

                //Controles de la ficha de equipos
                FlatButton oBtSeleccionarEquipo = (FlatButton)oView.FindViewById(Resource.Id.btSeleccionarEquipo);
                if (oBtSeleccionarEquipo != null)
                {
                    oBtSeleccionarEquipo.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                    oBtSeleccionarEquipo.Click -= ClickAgregarEquipos;
                    oBtSeleccionarEquipo.Click += ClickAgregarEquipos;
                }
                FlatButton oBtQuitarEquipo = (FlatButton)oView.FindViewById(Resource.Id.btDesseleccionarEquipo);
                if (oBtQuitarEquipo != null)
                {
                    oBtQuitarEquipo.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                    oBtQuitarEquipo.Click -= clickQuitarEquipo;
                    oBtQuitarEquipo.Click += clickQuitarEquipo;
                }
                FlatButton oBtAltaEquipo = (FlatButton)oView.FindViewById(Resource.Id.btAltaEquipo);
                if (oBtAltaEquipo != null)
                {
                    // The add, modify and remove buttons depend on the technician's permission.
                    // With the permission their handlers are wired. Without it each button is
                    // hidden entirely (Gone) rather than disabled.
                    if (TecnicoNE.SePermiteEdicionEquipos())
                    {
                        oBtAltaEquipo.Click -= clickAltaEquipo;
                        oBtAltaEquipo.Click += clickAltaEquipo;
                    }
                    else
                    {
                        oBtAltaEquipo.Visibility = ViewStates.Gone;
                    }
                }
                FlatButton oBtModificarEquipo = (FlatButton)oView.FindViewById(Resource.Id.btModificarEquipo);
                if (oBtModificarEquipo != null)
                {
                    if (TecnicoNE.SePermiteEdicionEquipos())
                    {
                        oBtModificarEquipo.Click -= clickModificarEquipo;
                        oBtModificarEquipo.Click += clickModificarEquipo;
                    }
                    else
                    {
                        oBtModificarEquipo.Visibility = ViewStates.Gone;
                    }

                }
                FlatButton oBtBajaEquipo = (FlatButton)oView.FindViewById(Resource.Id.btBajaEquipo);
                if (oBtBajaEquipo != null)
                {
                    if (TecnicoNE.SePermiteEdicionEquipos())
                    {
                        // The remove button gets its own theme instead of the global one used by
                        // the other buttons.
                        oBtBajaEquipo.Theme = FlatUI.FlatUI.GetTheme("blood");
                        oBtBajaEquipo.Click -= clickBajaEquipo;
                        oBtBajaEquipo.Click += clickBajaEquipo;
                    }
                    else
                    {
                        oBtBajaEquipo.Visibility = ViewStates.Gone;
                    }
                }
                FlatButton oBtHojaVida = (FlatButton)oView.FindViewById(Resource.Id.btHojaVida);
                if (oBtHojaVida != null)
                {
                    oBtHojaVida.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                    oBtHojaVida.Click -= clickHojaVidaEquipo;
                    oBtHojaVida.Click += clickHojaVidaEquipo;
                }

                // Application settings. RequierePlanificacionTrabajoTecnico chooses which
                // inspection query fills the spinner below.
                ConfigApp oConfig = new ConfigNE().Get();

                //Buscamos las revisiones para mostrar
                List<RevisionPlanificadaTecnico> oListRevisiones = new List<RevisionPlanificadaTecnico>();
                string strfiltro = "";
                // cantEquipo stays 0 when the header cannot be read, which leaves the inspection
                // spinner enabled.
                int cantEquipo = 0;
                if (oAccionCorrectiva != null)
                {
                    cantEquipo = oAccionCorrectivaNE.GetCantidadEquipamientos(oAccionCorrectiva.Field<int>("IdObjeto"));
                    // Once the order has any equipment, the inspection can no longer be changed
                    // here. The spinner is disabled, and the same cantEquipo > 0 flag is passed to
                    // every later CargarComboLista call for this spinner.
                    if (cantEquipo > 0)
                    {
                        oEdRevision.Enabled = false;
                    }

                    try
                    {
                        // When planning is not required (value 0), inspections are looked up by
                        // centre, zone, type and the order's own inspection code. Otherwise the
                        // query with anomalies runs with an empty code. Either way the result
                        // fills the spinner, shown by Codigo.
                        if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                        {
                            oListRevisiones = oRevisionPlanificadaTecnicoNE.GetRevisionesTipoEquipamiento(oAccionCorrectiva.Field<int>("IdObjCentro"), oAccionCorrectiva.Field<int>("IdObjZona_Centro"), oAccionCorrectiva.Field<int>("IdObjTipoEquipamiento"), oAccionCorrectiva.Field<string>("CodigoRevision"));
                        }
                        else
                        {
                            oListRevisiones = oRevisionPlanificadaTecnicoNE.GetRevisionesTipoEquipamientoConAnomalias(oAccionCorrectiva.Field<int>("IdObjCentro"), oAccionCorrectiva.Field<int>("IdObjZona_Centro"), oAccionCorrectiva.Field<int>("IdObjTipoEquipamiento"), "");
                        }
                        CargarComboLista<RevisionPlanificadaTecnico>("Revision", oEdRevision, oListRevisiones, "Codigo", (cantEquipo > 0));
                        // Filter that leaves the current order out of the linked-order candidates;
                        // for order 57 it reads "IdObjeto <> 57". It is only built when the
                        // inspection queries succeed.
                        strfiltro = "IdObjeto <> " + oAccionCorrectiva.Field<int>("IdObjeto");

                    }
                    catch (Exception ex)
                    {
                        // A failed inspection query is only logged, and the load continues with
                        // whatever the list holds.
                        Consola.WriteLine(ex.Message);
                    }
                }

                //Cargamos la accion correctiva vinculada
                Spinner oEdAccionesCorrectivas = (Spinner)oView.FindViewById(Resource.Id.spAccionesCorrectivas);
                List<AccionCorrectiva> oListAccionesCorrectivas = new List<AccionCorrectiva>();
                try
                {
                    //IDPrincipal es la que se selecciona en ese momento, se filtra esa
                    oListAccionesCorrectivas = oAccionCorrectivaNE.GetAll(strfiltro);
                    oEdAccionesCorrectivas.Visibility = ViewStates.Invisible;
                    ((TextView)oView.FindViewById(Resource.Id.txAccionCorrectivaVinculada)).Visibility=ViewStates.Invisible; 
                    if (oEdAccionesCorrectivas.Visibility == ViewStates.Visible)
                    {
                        bool solocorr = false;
                        if (!oAccionCorrectiva.Field<string>("Codigo").EndsWith("/T"))
                        {
                            solocorr = true;
                        }
                        CargarComboLista<AccionCorrectiva>("Accion Correctiva", oEdAccionesCorrectivas, oListAccionesCorrectivas, "Codigo",solocorr);
                    }
                }
                catch (Exception ex1)
                {
                    Consola.WriteLine("Error al buscar accion correctiva: " + ex1.Message);
                }
                //fin cargar accion correctiva   
                //Cargamos Valores
                if (oAccionCorrectiva != null)
                {
                    // Records that the technician is working on this order, keyed by the order's
                    // code.
                    ControlActividad.RegistrarTrabajandoAutomatico(oActivity, (string)oAccionCorrectiva["Codigo"]);
                    int estado = oAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo");
                    // Set to 1 only when the order names an inspection that GetByCodigo cannot
                    // find. It is later passed to CrearAdaptadorEquipos.
                    int revision_cerrada = 0;

                    //cargamos la revision
                    try
                    {
                        // The inspection is looked up only when the code column is not DBNull, not
                        // null and not empty. Otherwise oRevisionPlanificadaTecnico keeps its
                        // previous value.
                        if (oAccionCorrectiva["CodigoRevision"] != DBNull.Value && oAccionCorrectiva["CodigoRevision"] != null && oAccionCorrectiva.Field<string>("CodigoRevision") != "")
                        {
                            //cargamos la revision
                            RevisionPlanificadaTecnico oRevisionPlanificada = oRevisionPlanificadaTecnicoNE.GetByCodigo(oAccionCorrectiva.Field<string>("CodigoRevision"),true);
                            // An inspection found here is used. If it isn't listed yet, it is
                            // appended and the combo is rebuilt so it can be selected.
                            if (oRevisionPlanificada != null)
                            {
                                // Stored in the field so that the anomaly column, the anomaly
                                // counts and SeleccionarAnomaliasEquipo all use this inspection.
                                oRevisionPlanificadaTecnico = oRevisionPlanificada;
                                // Prevents a duplicate entry. The combo is rebuilt only when the
                                // inspection was missing from the list, and in both cases the
                                // entry is then selected by IdObjeto.
                                if (!oListRevisiones.Where(d => d.IdObjeto == oRevisionPlanificada.IdObjeto).Any())
                                {
                                    oListRevisiones.Add(oRevisionPlanificada);
                                    CargarComboLista<RevisionPlanificadaTecnico>("Revision", oEdRevision, oListRevisiones, "Codigo", (cantEquipo > 0));
                                }
                                SeleccionarItemCombo<RevisionPlanificadaTecnico>(oEdRevision, oRevisionPlanificada.IdObjeto.ToString(), oListRevisiones, "IdObjeto");
                            }
                            else
                            {
                                // The inspection was not found. A placeholder entry is built
                                // from the order's own code and centre so the spinner can still
                                // show it.
                                try
                                {
                                    //Si la revisión está cerrada no aparece en la lista y la cargamos manualmente
                                    revision_cerrada = 1;
                                    RevisionPlanificadaTecnico oRevisionPlanificadaTecnicoNueva = null;
                                    // An entry with IdObjeto -1 already in the list is reused;
                                    // otherwise a new entry is built.
                                    if (!oListRevisiones.Where(d => d.IdObjeto == -1).Any())
                                    {
                                        //Creamos manualmente una revisión para mostrar en el spinner
                                        int IdObjeto = new Random().Next(1, 999999);
                                        // The new entry carries a random IdObjeto from 1 to 999998
                                        // (Random.Next excludes its upper bound), the order's
                                        // inspection code and its centre; every other field keeps
                                        // its default. The selection below matches on this same
                                        // IdObjeto, so the value only needs to be consistent
                                        // within this load.
                                        oRevisionPlanificadaTecnicoNueva = new RevisionPlanificadaTecnico();
                                        oRevisionPlanificadaTecnicoNueva.IdObjeto = IdObjeto;
                                        oRevisionPlanificadaTecnicoNueva.Codigo = oAccionCorrectiva.Field<string>("CodigoRevision");
                                        oRevisionPlanificadaTecnicoNueva.IdObjCentro = oAccionCorrectiva.Field<int>("IdObjCentro");
                                        oListRevisiones.Add(oRevisionPlanificadaTecnicoNueva);
                                    }
                                    else
                                    {
                                        oRevisionPlanificadaTecnicoNueva = oListRevisiones.Where(d => d.IdObjeto == -1).FirstOrDefault();
                                    }

                                    //Gardamos globalmente la revisión para saber si se le quita el id o no
                                    oRevisionPlanificadaTecnico = oRevisionPlanificadaTecnicoNueva;

                                    //Cargamos la revisión en el spinner y la seleccionamos
                                    CargarComboLista<RevisionPlanificadaTecnico>("Revision", oEdRevision, oListRevisiones, "Codigo", (cantEquipo > 0));
                                    // The entry becomes both the spinner's selection and
                                    // oRevisionPlanificadaTecnico. Any error while building it is
                                    // swallowed by the empty catch, and the spinner stays as
                                    // loaded.
                                    SeleccionarItemCombo<RevisionPlanificadaTecnico>(oEdRevision, oRevisionPlanificadaTecnicoNueva.IdObjeto.ToString(), oListRevisiones, "IdObjeto");
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    catch (Exception exr)
                    {

                        Consola.WriteLine("Error al buscar accion correctiva: " + exr.Message);
                    }
                    
                    //Cargamos la accion correctiva vinculada
                    if ((oAccionCorrectiva.Field<int?>("IdObjAccionCorrectiva_Vinculada") ?? 0) != 0)
                    {
                        // A null or 0 link column means no linked order. Otherwise the linked
                        // order is fetched, selected in its spinner by IdObjeto and kept in
                        // oAccionCorrectivaVinculada.
                        AccionCorrectiva oAccionCorrectivaVincualda = oAccionCorrectivaNE.GetByID(oAccionCorrectiva.Field<int>("IdObjAccionCorrectiva_Vinculada").ToString());
                        SeleccionarItemCombo<AccionCorrectiva>(oEdAccionesCorrectivas, oAccionCorrectivaVincualda.IdObjeto.ToString(), oListAccionesCorrectivas, "IdObjeto");
                        oAccionCorrectivaVinculada = oAccionCorrectivaVincualda;
                    }
                    //Escondemos los botones en caso de esta cerrada
                    byte cerrada = oAccionCorrectiva.Field<byte>("cerrada");
                    int IdEstado = oAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo");
                    // Editing rule, traced case by case. States 3 and 4 force cerrada to 1, so the
                    // order is read-only whatever the stored flag says. Otherwise a stored 3
                    // becomes 0 (editable), 0 and 2 are editable, and 1 or any other nonzero value
                    // is read-only. Examples: state 1 with flag 3 gives 0, so editable; state 4
                    // with flag 2 gives 1, so not editable.
                    if (IdEstado == 3 || IdEstado == 4)
                    {
                        cerrada = 1;
                    }

                    if (cerrada == 3)
                    {
                        cerrada = 0;
                    }

                    bool bPermitirEditar = !Convert.ToBoolean(cerrada);
                    if (cerrada == 2)
                    {
                        bPermitirEditar = true;
                    }
                    // bEditable is the flag later checked before the equipment form opens. A
                    // blocked tab (bBloqueado) forces both flags to false regardless of the state.
                    bEditable = bPermitirEditar;
                    if (bBloqueado)
                    {
                        bEditable = false;
                        bPermitirEditar = false;
                    }
                    // The same flag enables the five action buttons. The hoja de vida button is
                    // not affected.
                    oBtSeleccionarEquipo.Enabled = bPermitirEditar;
                    oBtQuitarEquipo.Enabled = bPermitirEditar;
                    oBtAltaEquipo.Enabled = bPermitirEditar;
                    oBtModificarEquipo.Enabled = bPermitirEditar;
                    oBtBajaEquipo.Enabled = bPermitirEditar;

                    //cargamos el listado de equipos

                    List<DataRow> oListEquipos = oAccionCorrectivaNE.GetEquipamientos(oAccionCorrectiva.Field<int>("IdObjeto"));
                    // oColumnas and oColumnasAlias are parallel lists: the header text for the
                    // column at index i sits at index i of the alias list. Every Add to one must
                    // be matched by an Add to the other, in the same order.
                    List<string> oColumnas = new List<string>();
                    List<string> oColumnasAlias = new List<string>();

                    oColumnas.Add("operacion");
                    oColumnasAlias.Add("Operación");
                    
                    // Child types of a heredable system, keyed by IdObjeto. The item-click handler
                    // uses this lookup to decide which form, if any, a row opens.
                    Dictionary<int, TipoEquipamiento> oDicTiposEquiposHijos = new Dictionary<int, TipoEquipamiento>();
                    //Cargamos los datos del tipo de equipamiento actual
                    //Si es un tipo de equipamiento que está heredado
                    oTipoEquipamiento = oTipoEquipamientoNE.GetByID(oAccionCorrectiva.Field<int>("IdObjTipoEquipamiento").ToString(),true);
                    // When a current type is set, it replaces the header's type and the list is
                    // narrowed to equipment in oZonaActual. Without it, every equipment row of the
                    // order is kept.
                    if (oTipoEquipamientoActual != null)
                    {
                        oTipoEquipamiento = oTipoEquipamientoActual;
                        //si es un padre sistema heredable: cargamos los equipos del tipo de equipamiento hijo pero
                        //del centro marcado en la revision
                        if (oTipoEquipamiento.SistemaHeredable == 1)
                        {
                            // Heredable system: keep the equipment whose type is one of its
                            // non-general, Android-visible child types.
                            var oListTiposEquiposHijos = oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1 AND IdObjTipoEquipamiento_Padre=" + oTipoEquipamiento.IdObjeto, "sistema asc, orden asc");//se coge todos los que no son general                    
                            int[] idsTiposHijos = oListTiposEquiposHijos.AsEnumerable().Select(te => te.IdObjeto).ToArray();
                            oListEquipos = oListEquipos.AsEnumerable().Where(e => idsTiposHijos.Contains(e.Field<int>("IdObjTipoEquipamiento")) && e.Field<int>("IdObjZona_Centro").Equals(oZonaActual.IdObjeto)).ToList();

                        }
                        else if (oTipoEquipamiento.Sistema == 0)
                        {
                            // A type that is not a system keeps only equipment of exactly this
                            // type.
                            oListEquipos = oListEquipos.AsEnumerable().Where(e => e.Field<int>("IdObjTipoEquipamiento").Equals(oTipoEquipamiento.IdObjeto) && e.Field<int>("IdObjZona_Centro").Equals(oZonaActual.IdObjeto)).ToList();
                        }
                        else
                        {
                            // Any other system: join each equipment row with its type row and keep
                            // those whose type's parent is this type. Equipment whose type has no
                            // row in the table is dropped by the inner join.
                            DataTable oDtTipos = oTipoEquipamientoNE.GetDataTable();
                            oListEquipos = oListEquipos.AsEnumerable().Join(oDtTipos.AsEnumerable(),
                                   a => a.Field<int>("IdObjTipoEquipamiento"),
                                   b => b.Field<int>("IdObjeto"),
                                   (a, b) => new { e = a, te = b })
                                   .Where(a => a.te.Field<int>("IdObjTipoEquipamiento_Padre").Equals(oTipoEquipamiento.IdObjeto) && a.e.Field<int>("IdObjZona_Centro").Equals(oZonaActual.IdObjeto))
                                   .Select(a => a.e).ToList();
                        }
                    }
                        //colocamos el tipo de equipamiento marcado en la revisión
                        if (oTipoEquipamiento.SistemaHeredable == 1)
                    {
                        //en el caso de que sea sistema heredable añadimos el tipo equipamiento
                        oColumnas.Add("TipoEquipamiento");
                        oColumnasAlias.Add("Tipo de Equipamiento");
                        //si es un padre sistema heredable: cargamos los equipos del tipo de equipamiento hijo pero
                        //del centro marcado en la revision
                        var oListTiposEquiposHijos = oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1 AND IdObjTipoEquipamiento_Padre=" + oTipoEquipamiento.IdObjeto, "sistema asc, orden asc");//se coge todos los que no son general                    
                        // The same child-type query fills the lookup. A type returned more than
                        // once is added only once.
                        foreach (TipoEquipamiento teObjetoDatos2 in oListTiposEquiposHijos)
                        {
                            if (!oDicTiposEquiposHijos.ContainsKey(teObjetoDatos2.IdObjeto))
                            {
                                oDicTiposEquiposHijos.Add(teObjetoDatos2.IdObjeto, teObjetoDatos2);
                            }
                        }
                    }



                    //cargamos las columnas que son las configuraciones de tipo de equipamiento
                    TipoEquipamiento oTipoEquipamientoSeleccionado = null;
                    List<ConfTipoEq> oLista = null;
                    // Attribute columns come from the parent's configuration when the type has a
                    // heredable parent. Otherwise they come from the type's own configuration,
                    // including when it has no parent (parent id 0).
                    if (oTipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
                    {
                        oTipoEquipamientoSeleccionado = oTipoEquipamientoNE.GetByID(oTipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString(),true);
                        if (oTipoEquipamientoSeleccionado.SistemaHeredable == 1)
                        {
                            oLista = oConfTipoEqNE.GetAll(oTipoEquipamientoSeleccionado, true);
                        }
                        else
                        {
                            oLista = oConfTipoEqNE.GetAll(oTipoEquipamiento, true);
                        }
                    }
                    else
                    {
                        oLista = oConfTipoEqNE.GetAll(oTipoEquipamiento, true);
                    }
                    // Names are added first, then aliases in the same order, so index i of both
                    // lists describes the same attribute. An empty alias falls back to the
                    // attribute name.
                    foreach (ConfTipoEq oConfTipoEq in oLista)
                    {
                        oColumnas.Add(oConfTipoEq.NombreAtributo);
                    }
                    foreach (ConfTipoEq oConfTipoEq in oLista)
                    {
                        if (oConfTipoEq.Alias != "")
                        {
                            oColumnasAlias.Add(oConfTipoEq.Alias);
                        }
                        else
                        {
                            oColumnasAlias.Add(oConfTipoEq.NombreAtributo);
                        }
                    }
                    // The anomaly column exists only when an inspection was resolved above.
                    if (oRevisionPlanificadaTecnico != null)
                    {
                        oColumnas.Add("Anomalias");
                        oColumnasAlias.Add("Anomalias");
                    }
                    // A fresh load (no OldView) clears the checks held by the list adapter; a
                    // reload keeps them.
                    if (OldView == null)
                    {
                        GeneralListViewAdapter<DataRow>.ClearChecks();
                    }

                    DataRow[] oListAnomaliasRevision = null;
                    DataRow[] oListResultadoRevisionAccionCorrectiva = null;
                    // Two lookups feed the count. The first holds the anomaly results of this
                    // inspection, skipping deleted rows. The second holds the links of those
                    // anomalies that belong to this order.
                    if (oRevisionPlanificadaTecnico != null)
                    {

                        // Read directly from the in-memory data set tables, not through a business
                        // object.
                        DataTable oDtrra = GestorArchivos.ArchivoDat.Ds.Tables["ResultadoRevisionAnomalia"];
                        oListAnomaliasRevision = oDtrra.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted).
                            Where(rra => rra.Field<String>("CodigoRevision").Equals(oRevisionPlanificadaTecnico.Codigo)).ToArray();

                        DataTable dt = GestorArchivos.ArchivoDat.Ds.Tables["ResultadoRevisionAccionCorrectiva"];
                        // Links are joined to anomalies on IdObjResultadoRevision = anomaly
                        // IdObjeto, deleted links are skipped, and only links for IDPrincipal are
                        // kept.
                        oListResultadoRevisionAccionCorrectiva = dt.AsEnumerable()
                              .Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                              .Join(
                                      oListAnomaliasRevision.AsEnumerable(),
                                      rrac => rrac.Field<int>("IdObjResultadoRevision"),
                                      a => a.Field<int>("IdObjeto"),
                                      (rrac, a) => new { rrac, a }
                                 ).Where(a => a.rrac.Field<int>("IdObjAccionCorrectiva").Equals(IDPrincipal))
                              .Select(a => a.rrac)
                              .ToArray();
                    }

                    // The type is reloaded from the header here; the item-click handler uses
                    // oTipoEquipamientoActual instead when it is set, as the list above does.
                    oTipoEquipamiento = oTipoEquipamientoNE.GetByID(oAccionCorrectiva.Field<int>("IdObjTipoEquipamiento").ToString(),true);
                    // The per-equipment anomaly cache is emptied before the rows are rebuilt.
                    oDicAnomaliasEquipo.Clear();

                    // Shown on the calling thread before the worker starts.
                    UIHelper.CrearProgressBar("Telrator", "Cargando equipos, por favor espere...", 0, false, false, "Ocultar");
                    // The worker captures the locals built above (columns, rows, lookups, estado,
                    // revision_cerrada). This method does not change them after the thread starts.
                    new Thread(() =>
                    {
                        // OldView, when given, supplies the list instead of the tab's current
                        // view.
                        if (OldView != null)
                        {
                            lstEquipos = (ListView)OldView.FindViewById(Resource.Id.lstListaEquipos);
                        }
                        else
                        {
                            lstEquipos = (ListView)oView.FindViewById(Resource.Id.lstListaEquipos);
                        }

                        lstEquipos.ChoiceMode = ChoiceMode.None;
                        lstEquipos.ChoiceMode = ChoiceMode.Multiple;

                        long iIndice = 0;
                        foreach (DataRow oDrKey in oListEquipos)
                        {
                            // Every row starts unmarked for the operation column.
                            oDrKey["OperacionMarcada"] = false;

                            //Si hay anomalias del resultado de la revisión para este equipo las calculamos
                            if (oRevisionPlanificadaTecnico != null)
                            {
                                // Only the first anomaly result found for the equipment is used.
                                // Its number of links to this order is stored as text; two links
                                // give "2". Equipment with no anomaly result keeps whatever its
                                // Anomalias field already held.
                                DataRow oDataRow = oListAnomaliasRevision.Where(f => f.Field<int>("idObjEquipamiento") == oDrKey.Field<int>("idObjeto")).FirstOrDefault();
                                if (oDataRow != null)
                                {
                                    // Counts the links of this anomaly result that belong to
                                    // IDPrincipal.
                                    DataRow[] oListEquiposArray = oListResultadoRevisionAccionCorrectiva.Where(d => d.Field<int>("IdObjResultadoRevision") == oDataRow.Field<int>("IdObjeto")
                                    && d.Field<int>("IdObjAccionCorrectiva") == IDPrincipal).ToArray().Where(d => d.Field<int>("IdObjResultadoRevision") == oDataRow.Field<int>("IdObjeto")
                                    && d.Field<int>("IdObjAccionCorrectiva") == IDPrincipal).ToArray();

                                    oDrKey["Anomalias"] = oListEquiposArray.Length.ToString();
                                }
                            }
                            iIndice++;
                        }
                        // The adapter and click handler are set on the UI thread.
                        oActivity.RunOnUiThread(() =>
                        {
                            lstEquipos.Adapter = FormularioTraspaso.GetListViewAdapter<DataRow>(oActivity.BaseContext, oColumnas, oColumnasAlias, oListEquipos.ToArray());
                            // A click opens the equipment form for the row's equipment id.
                            // bEditable is read at click time, not when the handler is added.
                            lstEquipos.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
                             {
                                 GeneralListViewAdapter<DataRow> adapter = (GeneralListViewAdapter<DataRow>)lstEquipos.Adapter;
                                 TipoEquipamiento teHijo = null;

                                 if (adapter != null)
                                 {
                                     // For a heredable system, the row's own type decides. A
                                     // non-heredable child type opens the form with that type. A
                                     // heredable child shows an alert that it has sub-equipment. A
                                     // type not in the lookup does nothing. For other types the
                                     // form opens with the current type, or with the header's type
                                     // when none is set.
                                     if ((oTipoEquipamientoActual ?? oTipoEquipamiento).SistemaHeredable == 1)
                                     {
                                         oDicTiposEquiposHijos.TryGetValue(adapter[e.Position].Field<int>("idTipoEquipamiento"), out teHijo);
                                         if (teHijo != null && teHijo.SistemaHeredable == 0)
                                         {
                                             LanzarModificarEquipamiento(teHijo, adapter[e.Position].Field<int>("idObjeto"), IDPrincipal, bEditable);

                                         }
                                         else
                                         {
                                             if (teHijo != null && teHijo.SistemaHeredable == 1)
                                             {
                                                 Consola.MostrarAlerta("Gestión de equipos", "Esté equipo no puede ser modificados porque tiene sub-equipos.");
                                             }
                                         }
                                     }
                                     else
                                     {
                                         LanzarModificarEquipamiento(oTipoEquipamientoActual ?? oTipoEquipamiento, adapter[e.Position].Field<int>("idObjeto"), IDPrincipal, bEditable);
                                     }
                                 }
                             };


                        });
                        // The order's equipment list with its checks, icons and handlers.
                        CrearAdaptadorEquipos(oAccionCorrectiva, oColumnas, oListEquipos, oColumnasAlias, revision_cerrada, oListAnomaliasRevision, oListResultadoRevisionAccionCorrectiva, oDicTiposEquiposHijos, estado);
                    }).Start();

                }
            }
            catch (Exception ex)
            {
                Consola.WriteLine(ex.Message);
            }
        }

        /// <summary>Opens the equipment form on the equipment pIdEquipo of type pTipoEquipamiento, only while the order is editable.</summary>
        private void LanzarModificarEquipamiento(TipoEquipamiento pTipoEquipamiento, int pIdEquipo, int pIdAccionCorrectiva, bool pEditable)
        {
            // When the order is not editable the request is ignored without a message. Otherwise
            // the form opens with a null first argument, the equipment id and the type.
            if (pEditable)
                AbrirPantallaAgregarEquipo(null, pIdEquipo, pTipoEquipamiento);
        }

        /// <summary>
        /// Toggles the header's four sections together. The inspection-type section decides the
        /// direction: if it is Gone, all four are shown; in any other state all four are set Gone.
        /// Exceptions are swallowed.
        /// </summary>
        private void Ly_cabecera_equipos_Click(object sender, EventArgs e)
        {
            try
            {
                LinearLayout oLinear = (LinearLayout)oView.FindViewById(Resource.Id.lyTipoRevision);
                LinearLayout oLyAccioCorrectivaVinculada = (LinearLayout)oView.FindViewById(Resource.Id.lyAccioCorrectivaVinculada);
                LinearLayout oLyOperarios = (LinearLayout)oView.FindViewById(Resource.Id.lyOperarios);
                LinearLayout oLySupervisores = (LinearLayout)oView.FindViewById(Resource.Id.lySupervisores);

                if (oLinear.Visibility == ViewStates.Gone)
                {
                    oLinear.Visibility = ViewStates.Visible;
                    oLyAccioCorrectivaVinculada.Visibility = ViewStates.Visible;
                    oLyOperarios.Visibility = ViewStates.Visible;
                    oLySupervisores.Visibility = ViewStates.Visible;
                }
                else
                {
                    oLinear.Visibility = ViewStates.Gone;
                    oLyAccioCorrectivaVinculada.Visibility = ViewStates.Gone;
                    oLyOperarios.Visibility = ViewStates.Gone;
                    oLySupervisores.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Opens DetalleRevisionEquipo in corrective mode for one equipment of the order, with
        /// request code 1030. It needs oRevisionPlanificadaTecnico to be set, as CargarFichaEquipos
        /// does when the order has an inspection code. If it is not set, reading its fields throws
        /// and the catch shows the message. revision_cerrada is passed through unchanged.
        /// </summary>
        public void SeleccionarAnomaliasEquipo(int idEquipo, int revision_cerrada=0)
        {
            try
            {
                TipoEquipamiento oTipoEquipamientoSeleccionado = null;
                DataRow oCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                //este obtiene el tipo de equipamiento hijo (ej:detector humos)
                int IdTipoEquipamiento = oAccionCorrectivaNE.GetEquipamiento(idEquipo).Field<int>("IdObjTipoEquipamiento");
                // The type of the equipment itself. When its parent id is nonzero, the parent is
                // fetched as the system type.
                TipoEquipamiento oTipoEquipamiento = oTipoEquipamientoNE.GetByID(IdTipoEquipamiento.ToString(),true);
                if (oTipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
                {
                    oTipoEquipamientoSeleccionado = oTipoEquipamientoNE.GetByID(oTipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString(),true);
                }


                Intent oActividad = new Intent(oActivity.BaseContext, typeof(DetalleRevisionEquipo));
                //Evitar pq en la app se l quitamos ñal idrev si la cambiamos --> le pasamos juntos cod revision y el tipo con el ID si la queremos cambiar
                string strCodRevision = "";
                // A DBNull inspection code is sent as an empty string.
                if (oCorrectiva["CodigoRevision"]!=DBNull.Value)
                {
                    strCodRevision = oCorrectiva.Field<string>("CodigoRevision");
                }
                // The inspection id, periodicity and centre come from the inspection field, not
                // from the order header.
                oActividad.PutExtra("IdRevisionPlanificada", oRevisionPlanificadaTecnico.IdObjeto);
                oActividad.PutExtra("CodigoRevision", strCodRevision);
                oActividad.PutExtra("IdEquipo", idEquipo);
                oActividad.PutExtra("IdPeriodicidad", oRevisionPlanificadaTecnico.IdObjPeriodicidad);
                oActividad.PutExtra("IdCentro", oRevisionPlanificadaTecnico.IdObjCentro);
                // The system extras name the parent type when there is one, and the equipment's
                // own type otherwise. idTipoEquipamientoHijo is always the equipment's own type.
                // So equipment of type C with parent P sends P as the system and C as the child;
                // with no parent it sends C for both.
                if (oTipoEquipamientoSeleccionado != null)
                {
                    oActividad.PutExtra("TipoEquipamientoSistema", oTipoEquipamientoSeleccionado.Descripcion);
                    oActividad.PutExtra("idTipoEquipamientoSistema", oTipoEquipamientoSeleccionado.IdObjeto);
                }
                else
                {
                    oActividad.PutExtra("TipoEquipamientoSistema", oTipoEquipamiento.Descripcion);
                    oActividad.PutExtra("idTipoEquipamientoSistema", oTipoEquipamiento.IdObjeto);
                }
                oActividad.PutExtra("idTipoEquipamientoHijo", IdTipoEquipamiento);
                // The zone comes from the order header.
                oActividad.PutExtra("IdZona", oCorrectiva.Field<int>("IdObjZona_Centro"));
                oActividad.PutExtra("ModoCorrectivos", 1);
                oActividad.PutExtra("idAccionCorrectiva", IDPrincipal);
                oActividad.PutExtra("revision_cerrada", revision_cerrada);
                // If the screen is already running in the task, the activities above it are closed
                // and that instance receives the intent instead of a new one being created.
                oActividad.AddFlags(ActivityFlags.SingleTop);
                oActividad.AddFlags(ActivityFlags.ClearTop);
                oActivity.StartActivityForResult(oActividad, 1030);
            }
            catch (Exception ex)
            {
                // Errors are shown to the user rather than only logged.
                Consola.MostrarMensaje(ex.Message, "Telrator");
            }
        }
        /// <summary>
        /// Dialog for editing the notes of one equipment of this order. The equipment id is parsed
        /// from pArgumentos.Parameter, and the order-equipment row is fetched by that id and
        /// IDPrincipal. pImgObservaciones is the row's icon, switched to the accept image once
        /// non-empty notes are saved.
        /// </summary>
        private void AgregarObservaciones(ImageView pImgObservaciones, ListadoEventArgs pArgumentos)
        {
            Resources res = oActivity.BaseContext.Resources;
            ImageView imgObservaciones = pImgObservaciones;
            int IdObjeto = System.Convert.ToInt32(pArgumentos.Parameter);
            DataRow oAccionCorrectivaEquipamiento = oAccionCorrectivaNE.GetAccionCorrectivaEquipamiento(IdObjeto, IDPrincipal);

            Android.App.Dialog dialogTexto = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
            dialogTexto.SetTitle("observaciónes del equipo");
            dialogTexto.SetCancelable(true);
            dialogTexto.SetContentView(Resource.Layout.editexcanceltheme);

            TextView edValor = (TextView)dialogTexto.FindViewById(Resource.Id.edValor);
            // The field is prefilled only when the row exists and its notes are neither DBNull nor
            // empty.
            if (oAccionCorrectivaEquipamiento != null && oAccionCorrectivaEquipamiento["observaciones"] != DBNull.Value && oAccionCorrectivaEquipamiento.Field<string>("observaciones") != "")
            {
                edValor.Text = oAccionCorrectivaEquipamiento.Field<string>("observaciones");
            }

            ((Button)dialogTexto.FindViewById(Resource.Id.btdialogoaceptar)).Click += (object sender, EventArgs e) =>
            {
                try
                {
                    // The field is read again from the dialog before saving.
                    edValor = (TextView)dialogTexto.FindViewById(Resource.Id.edValor);
                    // When no order-equipment row exists, the accept button does nothing and the
                    // dialog stays open.
                    if (oAccionCorrectivaEquipamiento != null)
                    {
                        // The text is written into the row. The order's first-attention date is
                        // set whenever the stored value is not DBNull, even for empty text, while
                        // the icon changes only for non-empty text. Saving "" therefore sets the
                        // date but leaves the icon as it was.
                        oAccionCorrectivaEquipamiento["observaciones"] = edValor.Text;
                        if (oAccionCorrectivaEquipamiento["observaciones"] != DBNull.Value)
                        {
                            oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);
                            if (oAccionCorrectivaEquipamiento.Field<string>("observaciones") != "")
                            {
                                imgObservaciones.SetImageBitmap(Android.Graphics.BitmapFactory.DecodeResource(res, Resource.Drawable.ic_accept));
                                // Redraws the list so the new icon appears.
                                lstEquipos.Invalidate();
                            }
                        }
                        dialogTexto.Dismiss();
                    }
                }
                catch (Exception ex)
                {
                    // The error is shown together with the name of the method that failed.
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name, "");
                }
            };
            ((Button)dialogTexto.FindViewById(Resource.Id.btdialogocancel)).Click += (object sender, EventArgs e) => { dialogTexto.Dismiss(); };

            // The dialog is cancelable, so back also closes it without saving.
            dialogTexto.Show();
        }
        #endregion
    }
}

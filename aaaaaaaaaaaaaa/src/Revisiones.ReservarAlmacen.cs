/*
 * Shows a dialog for reserving warehouse equipment and, once the user has picked a centro, a
 * system type and a destination warehouse, opens the equipment list activity with a filter, a sort
 * order and the columns to show. The spinner handlers and the accept button all share the method's
 * local variables (oCentro, oListSistemas, oSistemaTipoEquipamientoSeleccionado, oAlmacen). The
 * selection handlers fill these in, and the accept button reads them later. The systems spinner
 * stays disabled until a centro that has systems is selected. The file also opens a planned
 * revision's detail screen and restarts the current activity.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.App;
using Android.Widget;
using Android.Content;
using Entidades;
using Negocio;
using Datos;
using Android.Content.PM;
using Android.Locations;
using Android.Views;
using Java.IO;
using Android.Graphics;
using Plugin.Media;
using Android.Content.Res;
using Environment = System.Environment;
using Android.Text;
using Plugin.Media.Abstractions;
using Plugin.FirebaseCrashlytics;
using Android.Runtime;
using FlatUI;

namespace aaaaaaaaaaaaaa
{
    public partial class Revisiones : Activity, ILocationListener
    {
        /// <summary>
        /// Builds and shows the dialog, then returns at once; everything after that happens in the
        /// handlers attached here. Any exception while building the dialog is reported through
        /// Consola.MostrarError with the failing member and source.
        /// </summary>
        public void ReservarAlmacen()
        {
            try
            {
                AlmacenNE oAlmacenNE = new AlmacenNE();
                TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();
                Centro oCentro = null;
                ConfTipoEqNE oConfTipoEqNE = new ConfTipoEqNE();
                Almacen oAlmacen = null;
                List<TipoEquipamiento> oListSistemas = new List<TipoEquipamiento>();
                TipoEquipamiento oSistemaTipoEquipamientoSeleccionado = null;


                // A new dialog and new views are created on every call, so the handlers below are
                // bound only to this dialog instance and to this call's captured variables.
                Android.App.Dialog dialogReservarEquipos = new TelratorDialog(this);
                dialogReservarEquipos.SetTitle("Reservar equipos almacen");
                dialogReservarEquipos.SetCancelable(true);
                dialogReservarEquipos.SetContentView(Resource.Layout.reservarEquipoAlmacen);



                // Buscar Centro
                dialogReservarEquipos.FindViewById<ImageView>(Resource.Id.imageViewBuscarCentro).Click -= new EventHandler(BuscarCentro);
                // Removing the handler before adding it means at most one BuscarCentro
                // subscription stays on this image view.
                dialogReservarEquipos.FindViewById<ImageView>(Resource.Id.imageViewBuscarCentro).Click += new EventHandler(BuscarCentro);


                Spinner spinnerAlmacen = dialogReservarEquipos.FindViewById<Spinner>(Resource.Id.cmbAlmacen_ReservarEquipoAlmacen);
                Spinner spinnerSistemas = dialogReservarEquipos.FindViewById<Spinner>(Resource.Id.spinnerSistemas_ReservarEquipoAlmacen);
                spinnerSistemas.Enabled = false;
                // This is stored in the class field cmbCentro rather than a local, so other
                // members of the class work with the same spinner the dialog shows.
                cmbCentro = dialogReservarEquipos.FindViewById<Spinner>(Resource.Id.cmbCentro_ReservarEquipoAlmacen);


                List<Centro> oListInventarios = oCentroNE.GetInventariosSustitucion();
                Global.CargarComboListaItems<Centro>("Centro", cmbCentro, oListInventarios, "Descripcion");


                // All warehouses are loaded, sorted by description, and their positions match the
                // spinner item ids used in the selection handler below.
                List<Almacen> oListalmacen = oAlmacenNE.GetAll("", "descripcion asc", 0);
                Global.CargarComboListaItems<Almacen>("Almacen", spinnerAlmacen, oListalmacen, "Descripcion");

                // Every selection handler here reads e.Id as a 1-based position: 0 means no real
                // choice, and id n maps to list element n-1. For example, id 3 selects
                // oListInventarios[2].
                cmbCentro.ItemSelected += (sender_centro, e_centro) =>
            {
            try
                {

                    if (e_centro.Id > 0)
                    {
                        oCentro = oListInventarios[(int)(e_centro.Id) - 1];

                        // oListSistemas is replaced on each centro change, and the systems handler
                        // indexes into this same list, so the two stay in step only while the
                        // spinner shows this list.
                        oListSistemas = oTipoEquipamientoNE.GetTiposEquiposCentroZona(oCentro.IdObjeto, 0, false, false);
                        if (oListSistemas.Count > 0)
                        {
                            spinnerSistemas.Enabled = true;
                            Global.CargarComboListaItems<TipoEquipamiento>("Sistema / Tipo de Equipamiento", spinnerSistemas, oListSistemas, "Descripcion");


                        }
                        else
                        {
                            // When the centro has no system types, only a message is shown; the
                            // systems spinner is not reloaded here.
                            Consola.MostrarMensaje("El inventario seleccionado no tiene sistemas o tipos de equipamientos registrados", "", 0, true);
                        }
                    }
                    else
                    {
                        // oSistemaTipoEquipamientoSeleccionado is cleared here as well. The
                        // accept button checks only that value and oAlmacen, not oCentro.
                        oCentro = null;
                        oSistemaTipoEquipamientoSeleccionado = null;
                        spinnerSistemas.Adapter = null;
                        spinnerSistemas.Enabled = false;
                    }
                }
                catch (Exception X)
                {
                    Consola.MostrarMensaje(X.Message, "", 0, true);
                }
                };

                // Records the chosen system type, or clears it when the placeholder (id 0) is
                // picked. The accept button checks this value before anything else.
                spinnerSistemas.ItemSelected += (sender_sistema, e_sistema) =>
            {
            try
                {
                    if (e_sistema.Id > 0)
                    {
                        oSistemaTipoEquipamientoSeleccionado = oListSistemas[(int)(e_sistema.Id) - 1];
                    }
                    else
                    {
                        oSistemaTipoEquipamientoSeleccionado = null;
                    }
                }
                catch (Exception X)
                {
                    Consola.MostrarMensaje(X.Message, "", 0, true);
                }
                };

                // Records the destination warehouse the same way, using id minus one as the index
                // into oListalmacen.
                spinnerAlmacen.ItemSelected += (sender_almacen, e_almacen) =>
            {
            try
                {
                    if (e_almacen.Id > 0)
                    {
                        oAlmacen = oListalmacen[(int)(e_almacen.Id) - 1];
                    }
                    else
                    {
                        oAlmacen = null;
                    }
                }
                catch (Exception X)
                {
                    Consola.MostrarMensaje(X.Message, "", 0, true);
                }
                };

                Button btnAceptar = dialogReservarEquipos.FindViewById<Button>(Resource.Id.btnAceptar_ReservarEquipoAlmacen);


                btnAceptar.Click += delegate
            {
                    try
                    {

                        // Both a system type and a warehouse must be chosen; otherwise the else
                        // branch below reports which one is missing.
                        if (oSistemaTipoEquipamientoSeleccionado != null && oAlmacen != null)
                        {

                            Android.Content.Intent activityListado = new Android.Content.Intent(this, typeof(ListadoEquiposSustitucion));

                            List<string> _Columnas = new List<string>();
                            List<string> _ColumnasAlias = new List<string>();

                            // Heritable systems get an extra leading column, so _Columnas and
                            // _ColumnasAlias both start with the same pair and stay the same
                            // length.
                            if (oSistemaTipoEquipamientoSeleccionado.SistemaHeredable == 1)
                            {
                                _Columnas.Add("TipoEquipamiento");
                                _ColumnasAlias.Add("Tipo de Equipamiento");
                            }

                            ConfTipoEq oAtributoPorDefecto = null;

                            // The default attribute decides the sort order. A non-heritable type
                            // that has a parent takes it from the parent type; in every other case
                            // it comes from the selected type itself.
                            if (oSistemaTipoEquipamientoSeleccionado.SistemaHeredable == 0)
                            {
                                if (oSistemaTipoEquipamientoSeleccionado.IdObjTipoEquipamiento_Padre != 0)
                                {
                                    oAtributoPorDefecto = oConfTipoEqNE.GetAtributoPorDefecto(oTipoEquipamientoNE.GetByID(oSistemaTipoEquipamientoSeleccionado.IdObjTipoEquipamiento_Padre.ToString()));
                                }
                                else
                                {
                                    oAtributoPorDefecto = oConfTipoEqNE.GetAtributoPorDefecto(oSistemaTipoEquipamientoSeleccionado);
                                }
                            }
                            else
                            {
                                oAtributoPorDefecto = oConfTipoEqNE.GetAtributoPorDefecto(oSistemaTipoEquipamientoSeleccionado);
                            }

                            List<ConfTipoEq> oListConfiguracion = null;
                            TipoEquipamiento oTipoEquipamientoPadre = null;
                            // The default filter matches active, non-excluded equipment of exactly
                            // the selected type in the selected centro.
                            string _Filtro = "ExcluirRevision=0 AND Activo=1 AND IdObjCentro=" + oCentro.IdObjeto.ToString() + " And IdObjTipoEquipamiento=" + oSistemaTipoEquipamientoSeleccionado.IdObjeto.ToString();
                            string sTipoEquipamentoIN = "";
                            // A type with a parent uses the parent's column configuration when the
                            // parent is heritable. Otherwise it uses its own configuration, and,
                            // if it is itself heritable, its child types are gathered so they can
                            // be included in the filter.
                            if (oSistemaTipoEquipamientoSeleccionado.IdObjTipoEquipamiento_Padre != 0)
                            {
                                oTipoEquipamientoPadre = oTipoEquipamientoNE.GetByID(oSistemaTipoEquipamientoSeleccionado.IdObjTipoEquipamiento_Padre.ToString());
                                if (oTipoEquipamientoPadre.SistemaHeredable == 1)
                                {
                                    oListConfiguracion = oConfTipoEqNE.GetAll(oTipoEquipamientoPadre);
                                }
                                else
                                {
                                    oListConfiguracion = oConfTipoEqNE.GetAll(oSistemaTipoEquipamientoSeleccionado);
                                    if (oSistemaTipoEquipamientoSeleccionado.SistemaHeredable == 1)
                                    {

                                        // Buscar Tipos de equipamientos individuales del Centro (no genéricos) que van bajo el hereditario seleccioando
                                        foreach (TipoEquipamiento oTipoEquipamiento in oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1 AND IdObjTipoEquipamiento_Padre=" + oSistemaTipoEquipamientoSeleccionado.IdObjeto.ToString(), "orden asc"))
                                        {
                                            // Builds a comma-separated id list. For example,
                                            // children with ids 12 and 15 give "12,15", which
                                            // becomes "(12,15)" below.
                                            if (sTipoEquipamentoIN == "")
                                            {
                                                sTipoEquipamentoIN = oTipoEquipamiento.IdObjeto.ToString();
                                            }
                                            else
                                            {
                                                sTipoEquipamentoIN = sTipoEquipamentoIN + "," + oTipoEquipamiento.IdObjeto.ToString();
                                            }
                                        }

                                        // The filter switches to an IN list only when at least one
                                        // child type was found; with none, the exact-type filter
                                        // from above is kept.
                                        if (sTipoEquipamentoIN != "")
                                        {
                                            sTipoEquipamentoIN = "(" + sTipoEquipamentoIN + ")";

                                            // With the example above, this ends in
                                            // "IdObjTipoEquipamiento in (12,15)", so the listing
                                            // shows equipment of any of the child types in the
                                            // centro.
                                            _Filtro = "ExcluirRevision=0 AND Activo=1 AND IdObjCentro=" + oCentro.IdObjeto.ToString() + " And IdObjTipoEquipamiento in " + sTipoEquipamentoIN;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A type with no parent always uses its own attribute
                                // configuration.
                                oListConfiguracion = oConfTipoEqNE.GetAll(oSistemaTipoEquipamientoSeleccionado);
                            }

                            // Each configuration entry adds exactly one column here and one alias
                            // in the next loop, so column i always lines up with alias i.
                            foreach (ConfTipoEq oConfTipoEq in oListConfiguracion)
                            {
                                _Columnas.Add(oConfTipoEq.NombreAtributo);
                            }

                            foreach (ConfTipoEq oConfTipoEq in oListConfiguracion)
                            {
                                // An empty alias falls back to the attribute name, so every column
                                // still gets a header.
                                if (oConfTipoEq.Alias != "")
                                {
                                    _ColumnasAlias.Add(oConfTipoEq.Alias);
                                }
                                else
                                {
                                    _ColumnasAlias.Add(oConfTipoEq.NombreAtributo);
                                }
                            }

                            activityListado.PutExtra("Filtro", _Filtro);
                            // Sorts by the default attribute, giving "<attribute name> ASC".
                            activityListado.PutExtra("Orden", oAtributoPorDefecto.NombreAtributo + " ASC");
                            activityListado.PutExtra("Titulo", "Seleccione uno o mas equipos para reservar");
                            activityListado.PutExtra("TituloBarra", oSistemaTipoEquipamientoSeleccionado.Descripcion);
                            activityListado.PutExtra("IdLayoutBoton", Resource.Drawable.btn_activityequiposegmentado);
                            // The type, centro and destination warehouse ids go along with the
                            // filter, so the listing screen does not need to rebuild them from the
                            // filter string.
                            activityListado.PutExtra("idTipoEquipamiento", oSistemaTipoEquipamientoSeleccionado.IdObjeto);
                            activityListado.PutExtra("IdCentro", oCentro.IdObjeto);
                            activityListado.PutExtra("IdAlmacen_Destino", oAlmacen.IdObjeto);
                            activityListado.PutExtra("disponible", 1); // Solo mostrar los equipos disponibles
                            activityListado.PutExtra("MensajeConfirmacion", "Esta seguro que quiere reservar los equipos seleccionados");

                            activityListado.PutStringArrayListExtra("Columnas", _Columnas);
                            activityListado.PutStringArrayListExtra("ColumnasAlias", _ColumnasAlias);

                            // Tells the listing which action to report when it returns its
                            // selection.
                            activityListado.PutExtra("AccionReturn", "seleccionar_equipos_almacen");
                            activityListado.AddFlags(ActivityFlags.SingleTop);
                            activityListado.AddFlags(ActivityFlags.BroughtToFront);
                            // With ClearTop and SingleTop, if a listing activity is already in the
                            // task, the activities above it are closed and that instance receives
                            // this intent instead of a new one being created.
                            activityListado.AddFlags(ActivityFlags.ClearTop);
                            // The result comes back through this activity's result callback under
                            // request code 2005. The dialog is closed only after the launch has
                            // been requested.
                            StartActivityForResult((activityListado), 2005);
                            dialogReservarEquipos.Dismiss();

                       }
                        else
                        {
                            // The system type is checked first, so when both are missing only the
                            // system message appears.
                            if (oSistemaTipoEquipamientoSeleccionado == null) {
                                Consola.MostrarMensaje("Seleccione un sistema o tipo de equipamiento", "", 0, true);
                            }
                            else {
                                Consola.MostrarMensaje("Seleccione  el almacen de destíno del técnico", "", 0, true);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        
                    }
                };

                Button buttonCancelar = dialogReservarEquipos.FindViewById<Button>(Resource.Id.btnCancelar_ReservarEquipoAlmacen);
                // Cancel only closes the dialog; nothing selected in it is kept, because the state
                // lives in this call's local variables.
                buttonCancelar.Click += delegate
            {
                dialogReservarEquipos.Dismiss();
            };

                dialogReservarEquipos.Show();

            }
            catch (Exception e)
            {
                // Error text combines the message with the name of the member that threw and the
                // exception source.
                Consola.MostrarError(e.Message, e.TargetSite.Name.ToString() + " en " + e.Source.ToString(), "");
            }
        }

        /// <summary>
        /// Marks the revision as being worked on in activity control before opening its detail
        /// screen, so the tracking entry is written even if the launch fails afterwards.
        /// </summary>
        private void EntrarARevision(RevisionPlanificadaTecnico pRevisionPlanificada)
        {
            try
            {
                // Registrar en control de actividad el inicio de trabajo en la revisión
                ControlActividad.RegistrarTrabajandoAutomatico(this, pRevisionPlanificada.Codigo);

                // The detail screen gets the revision id and code, with Recargada set to "0".
                Intent activityAtencion = new Intent(BaseContext, typeof(DetalleRevision));

                activityAtencion.PutExtra("IdRevision", pRevisionPlanificada.IdObjeto);
                activityAtencion.PutExtra("CodigoRevision", pRevisionPlanificada.Codigo);
                activityAtencion.PutExtra("Recargada", "0");

                activityAtencion.AddFlags(ActivityFlags.SingleTop);
                activityAtencion.AddFlags(ActivityFlags.BroughtToFront);
                activityAtencion.AddFlags(ActivityFlags.ClearTop);
                // Request code 1000 identifies this launch when the detail screen returns a
                // result; the flags reuse an existing detail instance in the task.
                StartActivityForResult((activityAtencion), 1000);

            }
            catch (Exception e)
            {
                // Any failure is passed on to the caller instead of being shown here.
                throw e;
            }
        }

        /// <summary>
        /// Replaces the current instance with a new one of the same runtime type.
        /// </summary>
        private void RestartActivity()
        {
            Consola.WriteLine("Se reinicio la actividad " + GetType().Name);
            // The static event is unsubscribed before finishing, so the old instance no longer
            // receives client-update notifications and is not kept alive by the event.
            UIHelper.BuscarClienteUpdateEvent -= ManejadorBuscarClienteUpdate;
            Finish();
            // GetType() keeps the restart on the actual activity class, including any subclass.
            Intent i = new Intent(this, GetType());
            StartActivity(i);
        }
    }
}

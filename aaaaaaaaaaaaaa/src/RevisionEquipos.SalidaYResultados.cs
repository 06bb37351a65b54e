/*
 * Handles leaving the equipment revision screen and the results that child screens send back to
 * it. OnBackPressed either ends the process at once or calls EndRevisionActivity.
 * EndRevisionActivity saves on a background task, may send the data to privoLor, and then, on the
 * UI thread, reports the outcome, turns the exit-sync flag back on and finishes.
 * EditarAgregarEquipo stores the selected equipment's revision row in drRevisionEquipo and opens
 * MantenimientoEquipo for a result. When a result comes back, OnActivityResult reads
 * drRevisionEquipo through CargarDetalleGlobal, handles pickup selections and scanned codes, then
 * reloads the list and scrolls it back to the returned equipment.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using FlatUI;
using Datos;
using Entidades;
namespace aaaaaaaaaaaaaa
{

    public partial class RevisionEquipos : Activity
    {
        /// <summary>The equipment list of the screen.</summary>
        private View Listado
        {
            // Exposed as View; OnActivityResult casts it back to ListView to set the selection.
            get { return this.lstEquipos; }
        }

        /// <summary>The row of the selected equipment.</summary>
        private DataRow drEquipo
        {
            // Null when no equipment is selected, through the null-conditional on the static
            // selection.
            get { return RevisionEquipos.oEquipamientoSelected?.GetDataRow(); }
        }

        /// <summary>
        /// Assigned by EditarAgregarEquipo; CargarDetalleGlobal reads its TipoRevision column.
        /// </summary>
        private DataRow drRevisionEquipo;
        private bool EsNuevoDistinto;

        /// <summary>The list position of the equipment, or 0 when it is not listed.</summary>
        private int GetPosicionListViewByID(int pIdEquipo)
        {
            // FindIndex gives -1 when no listed equipment has the id, and Math.Max turns that into
            // 0. For example, a missing id scrolls to the top, while an id third in the list gives
            // 2.
            return Math.Max(0, this.oAdapter.GetEquipamientos().FindIndex(e => e.IdObjeto == pIdEquipo));
        }

        /// <summary>Reloads the listed equipment and their review state from the store.</summary>
        private void ClearCacheListViewEquipos()
        {
            // The null-conditional skips the reload when the adapter has not been created yet.
            this.oAdapter?.ActualizarListaEquipos();
        }

        /// <summary>The detail of each kind of revision: the app has one detail view, the equipment
        /// list, which is read again.</summary>
        private void CargarDetalleRevisionHuella(Context pContext)
        {
            ClearCacheListViewEquipos();
        }

        private void CargarDetalleRevisionDefinitiva(Context pContext)
        {
            ClearCacheListViewEquipos();
        }

        private void CargarDetalleRevisionGeneral(Context pContext)
        {
            ClearCacheListViewEquipos();
        }

        public override void OnBackPressed()
        {
            // With the exit sync off, the screen disposes itself, finishes every activity of its
            // task affinity and kills its own process, all without saving.
            if (!DataProvider.SincronizarAlSalirRevision)
            {
                this.Dispose(true);
                AndroidX.Core.App.ActivityCompat.FinishAffinity(this);
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                return;
            }

            // The flag is cleared before the save starts, so a back press made while the save runs
            // takes the branch above; the continuation in EndRevisionActivity sets it to true
            // again.
            DataProvider.SincronizarAlSalirRevision = false;
            // A null intent makes every PutExtra call in the continuation a no-op through the
            // null-conditional.
            EndRevisionActivity(null);
            return;
        }
        async void EndRevisionActivity(Intent pIntentActividad)
        {
            // An empty string means no problem; any text is shown to the user and keeps the
            // activity from finishing.
            string mensaje_guardar = "";
            bool bResultadoGuardar = false;

            bool bRequiereSincronizarZona = false;
            DateTimeOffset? dFechaUltimaSincronizacion = null;
            Global.StartClock(false);
            // The save runs off the UI thread, and Guardar fills the captured locals through ref;
            // the continuation reads them afterwards.
            await Task.Factory.StartNew(delegate
            {
                // While SincroTimer.Proceso is set, nothing is saved: bResultadoGuardar stays
                // false and the message stays empty, so the screen finishes with the not-saved
                // extras.
                if(!SincroTimer.Proceso)
                {
                    try
                    {
                        Data.DataService.PermitirGuardar = true;
                        // The last argument is true in installation mode or when the adapter
                        // reports general changes.
                        bResultadoGuardar = this.Guardar(ref bRequiereSincronizarZona, ref dFechaUltimaSincronizacion, this._bModoEquiposInstalacion || DetalleRevisionListViewAdapter.TieneCambiosGeneral);
                        Negocio.Global.StopClock("Fin Guardar()", true);
                        // In installation mode the sending to privoLor still runs when Guardar
                        // returned false.
                        if (bResultadoGuardar || this._bModoEquiposInstalacion)
                        {
                            Entidades.ConfigApp config = new Negocio.ConfigNE().Get();
                            // Sending happens only when privoLor sync is on and the technician has
                            // a warehouse, or when the configuration has a workshop.
                            if ((config.SyncroprivoLor == 1 && Negocio.TecnicoNE.TieneAlmacen()) || config.tieneTaller == 1)
                            {
                                double numGuardados = 0;
                                string resultado = "";
                                string mensaje_error = "";
                                DataProvider.GuardarGeneral(ref numGuardados, ref resultado, ref mensaje_error);
                                // The error is reported only when the result, trimmed, is not "OK"
                                // and a message came back; a non-OK result with an empty message
                                // passes silently.
                                if (resultado.Trim() != "OK" && !string.IsNullOrEmpty(mensaje_error))
                                {
                                    mensaje_guardar = "Se presento el siguiente problema al intentar enviar los datos a privoLor: " + System.Environment.NewLine + System.Environment.NewLine + mensaje_error;
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // An exception from Guardar, the configuration read or the sending becomes
                        // the message shown, and bResultadoGuardar keeps whatever value it had
                        // reached.
                        mensaje_guardar = ex.Message;
                    }
                }



            }).ContinueWith(task =>
            {
                this.RunOnUiThread(() =>
                {
                    this.FinalizarProgressBar();
                    Global.FinalizarTareaSincronizacion();
                    // When called from OnBackPressed, the flag is still false here, so a connected
                    // device shows no notification, and only the disconnected case announces the
                    // save.
                    if (bResultadoGuardar)
                    {
                        if(Sincronizacion.SyncroServiceCliente.Desconectado)
                        {
                            Global.showNotification("Los datos se han guardado correctamente", "Telrator", false, true);
                        }
                        else
                        {
                            if (DataProvider.SincronizarAlSalirRevision)
                            {
                                Global.showNotification("Los datos se han guardado y sincronizado al servidor correctamente", "Telrator", false, true);
                            }
                        }
                    }
                    // The save is over: the exit sync, which OnBackPressed found on and cleared
                    // for it, is on again.
                    DataProvider.SincronizarAlSalirRevision = true;

                    if (mensaje_guardar != "")
                    {
                        // The error is logged to the console only when connected, but it is shown
                        // to the user in both cases.
                        if (!DataProvider.Desconectado)
                        {
                            Consola.WriteLine("Error al sincronizar al volver atras en la revision:" + mensaje_guardar);
                        }
                        Consola.MostrarMensaje(mensaje_guardar);

                    }

                    Global.QuitarFijacionRotacion(this);
                    this.Dispose(true);

                    // With an error, the screen stays open, already disposed and with its rotation
                    // unlocked; only an error-free exit finishes it.
                    if (mensaje_guardar == "")
                    {
                        if (bResultadoGuardar)
                        {
                            pIntentActividad?.PutExtra("RequiereSincronizarZona", bRequiereSincronizarZona);
                            // The "o" round-trip format keeps the offset of the last sync time.
                            pIntentActividad?.PutExtra("FechaUltimaSincronizacion", dFechaUltimaSincronizacion.Value.ToString("o"));
                        }
                        else
                        {
                            pIntentActividad?.PutExtra("RequiereSincronizarZona", false);
                            pIntentActividad?.PutExtra("FechaUltimaSincronizacion", "");
                        }
                        this.Finish();
                    }
                });
            });
        }
        #region dispose
        /// <summary>
        /// Follows the Dispose(bool) pattern, where false marks a call from the finalizer.
        /// </summary>
        ~RevisionEquipos()
        {
            this.Dispose(false);
        }
        #endregion

        public void EditarAgregarEquipo(IMenuItem item)
        {
            try
            {

                int idEquipo = 0;

                // An empty adapter opens nothing.
                if (this.oAdapter.GetData().Count > 0)
                {
                    idEquipo = this.oAdapter.GetSeletectId();
                }else{
                    return;
                }

                Intent oIntent = new Intent(this, typeof(MantenimientoEquipo));

                int idequip = this.oAdapter.GetSeletectId();
                this.drRevisionEquipo = Negocio.EquipamientoNE.GetEquipoRevisado(idequip, this.oAdapter.GetIdRevisionEquipamiento(RevisionEquipos.oEquipamientoSelected));

                oIntent.PutExtra("EsNuevo", false);
                oIntent.PutExtra("IdEquipo", idequip);
                // These values come from the selected equipment's row, not from drRevisionEquipo.
                oIntent.PutExtra("IDPreventivoEquipamiento", this.drEquipo.Field<int>("IDPreventivoEquipamiento"));
                oIntent.PutExtra("Autonumerico", this.drEquipo.Field<string>("Autonumerico"));
                oIntent.PutExtra("NumeroGenerado", this.drEquipo.Field<string>("NumeroGenerado"));
                oIntent.PutExtra("EsNuevoDistinto", this.EsNuevoDistinto);

                oIntent.PutExtra("posicion", this.GetPosicionListViewByID(idequip));

                // The lookups go from the equipment's FabTipoEquipoID to its manufacturer type,
                // then to the AT record, then to ConfTipoEq, then to the ConfTipoEquipoTipoEquipo
                // entries.
                FabricanteTipoEquipo oFabTipoEq = Global.GetTablesManager().TblFabricanteTipoEquipo.Where(dat => dat.FabTipoEquipoID == drEquipo.Field<int>("FabTipoEquipoID")).FirstOrDefault();
                FabricanteTipoEquipoAT oFabTipoEqAt = Global.GetTablesManager().TblFabricanteTipoEquipoAT.Where(dat => dat.FabTipoEquipoATID == oFabTipoEq.FabTipoEquipoATID).FirstOrDefault();
                ConfTipoEq oConTipoEq = Global.GetTablesManager().TblConfTipoEq.Where(dat => dat.conftipoeqid == oFabTipoEqAt.conftipoeqid).FirstOrDefault();

                
                List<aaaaaaaaaaaaaa.ConfTipoEquipoTipoEquipo> oConTipoEquipoTipoEq = Global.GetTablesManager().TblConfTipoEquipoTipoEquipo.Where(dat => dat.ConfTipoEqID == oConTipoEq.conftipoeqid).ToList();

                if (oConTipoEquipoTipoEq != null)
                {
                    // Each entry overwrites the same extra, so the last entry's EsMantEquip (or 0)
                    // wins; an empty list adds no EsMantEquip extra.
                    foreach (ConfTipoEquipoTipoEquipo pORM in oConTipoEquipoTipoEq)
                    {
                        if (pORM.EsMantEquip != null)
                        {
                            oIntent.PutExtra("EsMantEquip", pORM.EsMantEquip.Value);
                        }
                        else
                        {
                            oIntent.PutExtra("EsMantEquip", 0);
                        }
                    }
                }
                else
                {
                    oIntent.PutExtra("EsMantEquip", 0);
                }





                // The result comes back through OnActivityResult, which reloads the detail for
                // this request code.
                this.StartActivityForResult(oIntent, (int)ActivityResult.EditAgregarEquipo);
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        public void CargarDetalleGlobal()
        {
            Context context = this;
            // TipoRevision is compared as text: "7" selects the huella view, "8" the definitiva
            // view, and any other value the general view; each path then reloads the equipment
            // list.
            switch (this.drRevisionEquipo["TipoRevision"].ToString())
            {
               
                //Revision huella
                case "7":
                    Global.SetActiveView("DetalleRevisionHuella");
                    this.CargarDetalleRevisionHuella(context);
                    break;
                //Revision Definitiva
                case "8":
                    Global.SetActiveView("DetalleRevisionDefinitiva");
                    this.CargarDetalleRevisionDefinitiva(context);
                    break;
                default:
                    Global.SetActiveView("DetalleRevision");
                    this.CargarDetalleRevisionGeneral(context);
                    break;
            }
        }
        /// <summary>
        /// Looks for the scanned code in the attribute chosen for the search (strAtributoBusqueda)
        /// as the typed search does: an equipment of the list found is opened for revision (in
        /// installation or corrective mode, in the add-equipment screen); else the technician is
        /// told it was not found.
        /// </summary>
        private void BuscarEquipoEscaneado(string pCodigo)
        {
            // BuscarEquipo narrows the search by equipment type and centre; LastOrDefault takes
            // the last listed equipment among the ids returned, and a null array matches nothing.
            int[] intEquiposEncontrados = this.oEquipamientoNE.BuscarEquipo(pCodigo, this.strAtributoBusqueda, this.oTipoEquipamiento.IdObjeto, this.oZonaDetalleRevision.IdObjCentro);
            Equipamiento oEquipoEncontrado = this.oListaEquipos.LastOrDefault(e => intEquiposEncontrados != null && intEquiposEncontrados.Contains(e.IdObjeto));
            if (oEquipoEncontrado == null)
            {
                Consola.MostrarMensaje("No se encontro el equipo especificado", "Telrator", 0, true, false, false, false);
            }
            else if (!this._bModoEquiposInstalacion && !this._bModoEquiposCorrectivo)
            {
                this.oAdapter.EntrarARevisarEquipo(oEquipoEncontrado);
            }
            else
            {
                this.AbrirPantallaAgregarEquipo(null, oEquipoEncontrado.IdObjeto, this.oTipoEquipamiento);
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            int posicion = 0;

            base.OnActivityResult(requestCode, resultCode, data);
            // Only the MantenimientoEquipo request reloads the detail; other request codes skip
            // it.
            if (requestCode != (int)ActivityResult.EditAgregarEquipo)
            {
            }
            else
            {
                this.CargarDetalleGlobal();
            }
            // The equipment picked to pick up (SeleccionarEquiposRecogida).
            if ((requestCode == 2006 || requestCode == 2007) && resultCode == Android.App.Result.Ok && data != null)
            {
                this.GenerarRecogidaEquipos(data.GetIntArrayExtra("IdsSeleccionados"));
            }
            // A code scanned for the equipment search (BuscarEquipoClick).
            if (requestCode == 0 && resultCode == Android.App.Result.Ok && data != null && data.Action == "com.google.zxing.client.android.SCAN")
            {
                this.BuscarEquipoEscaneado(data.GetStringExtra("SCAN_RESULT").Trim());
            }


            // An "idequipo" extra of -1 or no extra at all leaves the position at 0.
            if (data != null)
            {
                if (data.GetIntExtra("idequipo", -1) != -1)
                {
                    posicion = GetPosicionListViewByID(data.GetIntExtra("idequipo", -1));
                }
            }

            // Runs for every request code and result, so the list and the table data source are
            // reloaded even after a cancel.
            ClearCacheListViewEquipos();
            TablesManager.ClearDataSource();

            ((ListView)this.Listado).Post(() =>
            {
                ((ListView)this.Listado).SetSelection(posicion);
            });

        }
    }
}

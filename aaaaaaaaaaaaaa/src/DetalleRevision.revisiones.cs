using System;
using System.Data;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using Datos;
using Entidades;
using FlatUI;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The results of the screens the revision detail opens, and the signing that ends its close.</summary>
    public partial class DetalleRevision : Activity
    {
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            Consola.SetContext(this);
            switch (requestCode)
            {
                // The web viewer (new budget, consult price) closed: another one may open.
                case 5000:
                    bUsandoVisor = false;
                    break;
                // A zone added (ListadoAplicaciones, ListadoPeriodosAgregarZona): it is sent at once.
                case 1500:
                case 1600:
                    if (resultCode == Result.Ok && data != null)
                        EnviarZonaAgregada(data.GetIntExtra("IdZona", 0));
                    break;
                // The close confirmed (CierreRevision): the technician and the client sign.
                case 3000:
                    if (resultCode == Result.Ok)
                        MostrarDialogoTextoFirmar();
                    break;
                // A code scanned. From "Conjunto de equipos" (0, the scan started with no search field) the revision is
                // filtered by that set; for the equipment search (0: with the field searched, or "$GlobalSearch$") or to
                // add equipment (8200) the equipment is looked for in the revision's zones as the search dialog does.
                // Anything else back on 0 or 8200 reads the zones' states again, as the default does.
                case 0:
                case 8200:
                    if (resultCode == Result.Ok && data?.Action == "com.google.zxing.client.android.SCAN")
                    {
                        if (requestCode == 0 && strAtributoBusqueda == "")
                            FiltrarPorConjunto(data.GetStringExtra("SCAN_RESULT").Trim());
                        else
                            BuscarEquipoEnZonas(null, oTipoEquipamientoSeleccionado, strAtributoBusqueda, data.GetStringExtra("SCAN_RESULT").Trim(), requestCode == 8200 || bBusquedaGlobal, true);
                    }
                    else
                        CargarListaDetalleRevision();
                    break;
                // Back from the equipment (ratings) or the anomalies: the zones' states are read again.
                default:
                    CargarListaDetalleRevision();
                    break;
            }
        }

        /// <summary>Filters the revision by the centre's equipment set of that code, as the set code typed in
        /// "Conjunto de equipos" does; a code of no set is said.</summary>
        private void FiltrarPorConjunto(string pCodigo)
        {
            GrupoEquipamiento oGrupoEquipamiento = oGrupoEquipamientoNE.GetByCodigo(pCodigo, oRevision.IdObjCentro);
            if (oGrupoEquipamiento != null)
            {
                intZona = 0;
                intConjunto = oGrupoEquipamiento.IdObjeto;
                oAdapter.Conjuntofiltro = intConjunto;
                oAdapter.ZonaFiltro = 0;
                oAdapter.ActualizarLista(oRevision, intZona, intConjunto, true);
            }
            else
            {
                Consola.MostrarMensaje("El código de conjunto no se encuentra", "TELRATOR", 0, true, false, false, false);
            }
        }

        /// <summary>The "Nueva zona" dialog whose list added the zone (ActualizarZonaPeriodicidad closes it).</summary>
        TelratorDialog dialogNuevaZona;

        /// <summary>Sends the zone just added with the general changes (GuardarGeneral) under a progress bar;
        /// ActualizarZonaPeriodicidad then shows the revision again with the zone as the server has it, or says
        /// it could not be sent.</summary>
        private void EnviarZonaAgregada(int pIdZona)
        {
            Zona oZona = oZonaNE.GetByID(pIdZona.ToString());
            mensaje_error = "";
            sincronizado = false;
            Global.FijarRotacion(this);
            UIHelper.CrearProgressBar("Telrator", "Agregando zona, por favor espere...", 0, false, false, "Ocultar", false);
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    sincronizado = GuardarGeneral(false);
                }
                catch (Exception ex)
                {
                    mensaje_error = ex.Message;
                }
            }).ContinueWith(task => RunOnUiThread(() => ActualizarZonaPeriodicidad(oZona, dialogNuevaZona)));
        }

        /// <summary>The signing of the close (dialogTextoFirmar): each signature is taken in the signature dialog
        /// (FirmarTecnico, FirmarCliente); with both, the revision is pre-closed and sent.</summary>
        private void MostrarDialogoTextoFirmar()
        {
            firma_tecnico = firma_cliente = null;
            oPointsFirmaTecnico = oPointsFirmaCliente = null;
            dialogTextoFirmar = new TelratorDialog(this);
            dialogTextoFirmar.SetTitle("Firmas de la revision");
            dialogTextoFirmar.SetCancelable(false);
            dialogTextoFirmar.SetContentView(Resource.Layout.dialog_texto_firmar);
            dialogTextoFirmar.FindViewById<TextView>(Resource.Id.txtTextoFirmar).Text = "Firmas del técnico y del cliente para precerrar la revision " + oRevision.Codigo + " de " + oRevision.Centro.Descripcion;
            FlatButton btnFirmaTecnico = dialogTextoFirmar.FindViewById<FlatButton>(Resource.Id.btnFirmaTecnico);
            FlatButton btnQuitarFirmaTecnico = dialogTextoFirmar.FindViewById<FlatButton>(Resource.Id.btnQuitarFirmaTecnico);
            FlatButton btnFirmaCliente = dialogTextoFirmar.FindViewById<FlatButton>(Resource.Id.btnFirmaCliente);
            FlatButton btnQuitarFirmaCliente = dialogTextoFirmar.FindViewById<FlatButton>(Resource.Id.btnQuitarFirmaCliente);
            btnFirmaTecnico.Click += (s, e) => FirmarTecnico(btnFirmaTecnico, btnQuitarFirmaTecnico);
            btnQuitarFirmaTecnico.Click += (s, e) => QuitarFirmaTecnico(btnFirmaTecnico, btnQuitarFirmaTecnico);
            btnFirmaCliente.Click += (s, e) => FirmarCliente(btnFirmaCliente, btnQuitarFirmaCliente);
            btnQuitarFirmaCliente.Click += (s, e) => QuitarFirmaCliente(btnFirmaCliente, btnQuitarFirmaCliente);
            dialogTextoFirmar.FindViewById(Resource.Id.btnEnviarFirmas).Click += (s, e) => PreCerrarConFirmas();
            dialogTextoFirmar.FindViewById(Resource.Id.btnCancelarFirmas).Click += OnResetearValoresFirmar;
            dialogTextoFirmar.Show();
        }

        /// <summary>With both signatures: the revision's rows of each zone are pre-closed with them (what
        /// DataService.GetAllData sends) and each zone is sent, then the planned revision, pre-closed, goes with
        /// the general changes; the screen closes (OnMostrarTextoFirmar).</summary>
        private void PreCerrarConFirmas()
        {
            if (firma_tecnico == null || firma_cliente == null)
            {
                Consola.MostrarMensaje("Para precerrar la revision firman el técnico y el cliente", "Telrator");
                return;
            }
            string fechaRevision = Negocio.DateTimeExtensions.ToFullDateString(DateTime.Now);
            foreach (Zona oZona in oListZonasFinal)
            {
                Global.CargarDataSetRevision(oRevision, oZona);
                var oFilas = oRevisionNE.GetDataTable().AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && oRevision.Codigo.Equals(r["Codigo"])).ToList();
                if (oFilas.Count == 0)
                    continue;
                foreach (DataRow drRevision in oFilas)
                {
                    Datos.Global.GenerarIDSincroModificacion(drRevision, false);
                    drRevision.SetField<byte>("PreCerrado", 1);
                    drRevision.SetField("Firma", firma_tecnico);
                    drRevision.SetField("FirmaCliente", firma_cliente);
                    drRevision.SetField("IdObjTecnico", DataProvider.IdObjTecnico);
                    drRevision.SetField("FechaRevision", fechaRevision);
                }
                // The zone's sync saves its changes first, which needs saving allowed.
                Data.DataService.PermitirGuardar = true;
                oAdapter.SincronizarZonaProceso(oZona, false, false, false, false, false, false, false);
            }
            oRevision.PreCerrado = 1;
            oRevision.FechaRevision = DateTime.Now;
            oRevisionPlanificadaNE.Guardar(ref oRevision, false, false);
            GuardarGeneral(false);
            dialogTextoFirmar.Dismiss();
            OnMostrarTextoFirmar(null, null);
        }
    }
}

/*
 * Handles a client or centre picked in the search dialog and fills the form's combos to match.
 * Picking a client loads that client's active centres into the centre combo, closes the dialog and
 * calls Global.QuitarFijacionRotacion. Picking a centre reloads the centre list and selects the
 * client from the row when none is set. It then fixes screen rotation and downloads the centre's
 * equipment types in the background behind a progress bar. Both handlers read and replace
 * oCliente, oCentro and the combo lists shared with the rest of the class.
 */
using System.Data;
using System;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using static Android.Views.View;
using Activity = Android.App.Activity;
using BaseNegocio;
using Datos;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasRecogidaEntrega
    {
        CentroNE oCentroNE = new CentroNE();
        public delegate void SelectItemComboHandler(object sender, SelectItemComboEventArgs e);

        #region tareas_asíncronas

        private async void SelectCliente(object sender, SelectItemEventArgs ev)
        {
            try
            {
                // ev.Parameter must be a DataRow from the search results; any other type throws,
                // and the exception is only written to the console.
                DataRow oRow = (DataRow)ev.Parameter;
                var idclie = oRow.Field<string>("IdObjeto").ToString();
                oCliente = oClienteNE.GetByID(idclie);
                var oListClientes = await oClienteNE.GetAllAsync("", "RazonSocial ASC");
                oListCliente = oListClientes;
                CargarComboLista("Cliente", cmbCliente, oListCliente, "RazonSocial",
                    IDPrincipal != 0);
                // The combo item is found by matching the row's IdObjeto string against the
                // IdObjeto field of oListCliente.
                SeleccionarItemCombo(cmbCliente, oRow.Field<string>("IdObjeto").ToString(), oListCliente,
                    "IdObjeto");
                // The filter is built by string concatenation with the client's IdObjeto in
                // quotes, so only that client's active centres are listed, ordered by Descripcion.
                oListCentro = oCentroNE.GetAll(
                    "IdObjCliente='" + oCliente.IdObjeto.ToString() + "' AND activo=1",
                    "Descripcion ASC", true); 
                CargarComboLista("Centro", cmbCentro, oListCentro, "Descripcion",
                    IDPrincipal != 0);
                
                // The dialog is closed only after both combos are loaded, and the field is
                // cleared.
                dialogBuscar.Dismiss();
                dialogBuscar = null;
                Global.QuitarFijacionRotacion(oActivity);
            }
            catch (Exception ex)
            {
                Consola.WriteLine(ex.Message);
            }
        }

        private async void SelectCentro(object sender, SelectItemEventArgs ev)
        {
            try
            {
                DataRow oRow = (DataRow)ev.Parameter;
                // Centre rows hold IdObjeto as an int, unlike client rows where it is read as a
                // string, so it is converted to text for GetByID.
                oCentro = oCentroNE.GetByID(
                    Convert.ToInt32(oRow.Field<int>("IdObjeto")).ToString());

                // With no client chosen, every active centre is listed and false is passed as the
                // third argument instead of true.
                if (oCliente == null) oListCentro = oCentroNE.GetAll("activo=1", "Descripcion ASC", false);
                else oListCentro = oCentroNE.GetAll("IdObjCliente='" + oCliente.IdObjeto.ToString() + "' AND activo=1", "Descripcion ASC", true);

                CargarComboLista("Centro", cmbCentro, oListCentro, "Descripcion",
                    IDPrincipal != 0);

                // With no client set yet, the client combo is selected from the centre row's
                // IdObjCliente.
                if (oCliente == null)
                    SeleccionarItemCombo(cmbCliente, oRow.Field<string>("IdObjCliente").ToString(),
                        oListCliente, "IdObjeto");

                SeleccionarItemCombo(cmbCentro, Convert.ToInt32(oRow.Field<int>("IdObjeto")).ToString(), oListCentro,
                    "IdObjeto");  

                SincroTimerGPS.Activado = false;
                IniciarTarea();
                var LoadDataGridTiposEquipamientoZoneTask = new DescargaTiposEquipamientoCentro { oFicha = this };
                // Clearing dtTipoEquipamientoZonaServer makes Descargar start with no earlier
                // server table.
                LoadDataGridTiposEquipamientoZoneTask.dtTipoEquipamientoZonaServer = null; 
                Global.FijarRotacion(oActivity);

                UIHelper.CrearProgressBar("Telrator", "Obteniendo datos de tipos de equipamiento del centro. Por favor espere...",
                        0, false, false, "Ocultar", false);

                // StartNew with a Func<Task> returns a Task<Task>, which is what Continuar
                // receives; both steps use tokenTask.
                await Task.Factory.StartNew(new Func<Task>(LoadDataGridTiposEquipamientoZoneTask.Descargar), tokenTask)
                    .ContinueWith(new Action<Task<Task>>(LoadDataGridTiposEquipamientoZoneTask.Continuar), tokenTask);
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}

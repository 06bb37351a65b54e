/*
 * Lists the expenses linked to one job and adds new ones. OnCreate reads the job code, job kind,
 * columns and titles from the Intent and fills a read-only list through GastoActividadNE. The add
 * dialog builds a new expense row with a generated code, stores it locally and through
 * DataProvider, then reloads the list with the same filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The expenses of a job, opened from Trabajos and DetalleRevision (request 2005): the GastoActividad rows of the
    /// job IdObjDocumentoVinculado of kind TipoTrabajo (every expense when none is given), in the columns its
    /// opener passes (Columnas, ColumnasAlias); the add icon records a new one (type, amount, description).
    /// </summary>
    [Activity(Label = "Gastos")]
    public class GastosActividad : Activity
    {
        GastoActividadNE oGastoActividadNE;
        GeneralListViewAdapter<DataRow> oAdapter;
        string strCodigoDocumento;
        int intTipoTrabajo;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Consola.SetContext(this);
            SetContentView(Resource.Layout.GastosActividad);
            // TituloBarra is used first and Titulo second. When both are missing, the title is
            // null.
            Title = Intent.GetStringExtra("TituloBarra") ?? Intent.GetStringExtra("Titulo");
            // Stored as "" when missing. That empty code is both the list filter and the
            // CodigoDocumentoVinculado given to new expenses.
            strCodigoDocumento = Intent.GetStringExtra("IdObjDocumentoVinculado") ?? "";
            // Defaults to 0 and is also saved as IdObjTipoDocumentoVinculado on new rows.
            intTipoTrabajo = Intent.GetIntExtra("TipoTrabajo", 0);
            oGastoActividadNE = new GastoActividadNE();
            IList<string> oColumnas = Intent.GetStringArrayListExtra("Columnas");
            oAdapter = new GeneralListViewAdapter<DataRow>(this, this, oColumnas, Intent.GetStringExtra("Filtro"), "", Intent.GetStringExtra("Titulo"),
                oGastoActividadNE.GetGastosTrabajo(strCodigoDocumento, intTipoTrabajo), false, Intent.GetStringArrayListExtra("ColumnasAlias")) { Editable = false };
            // The header gets one cell per column name, so the opener must pass Columnas, because
            // its Count is read here.
            oAdapter.CreateFixedHeader(oColumnas.Count, Window.DecorView, Resource.Id.llCabeceraListado);
            FindViewById<ListView>(Resource.Id.lstListado).Adapter = oAdapter;
            FindViewById(Resource.Id.imgAgregarGasto).Click += AgregarGasto;
        }

        /// <summary>The new expense dialog: its type, amount and description; Aceptar saves it for the job
        /// (GastoActividadNE: its code, then the row) and sends it, and the list shows it.</summary>
        void AgregarGasto(object sender, EventArgs e)
        {
            // Types are sorted by description, and the spinner lists them in that same order. That
            // is why a spinner position can index oTipos directly when the expense is saved.
            List<TipoGastoActividad> oTipos = new TipoGastoActividadNE().GetAll("", "descripcion ASC");
            Dialog dialogAgregarGasto = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
            dialogAgregarGasto.SetTitle("Agregar gasto");
            dialogAgregarGasto.SetContentView(Resource.Layout.NuevoGasto);
            Spinner spDlgGastos = (Spinner)dialogAgregarGasto.FindViewById(Resource.Id.spDlgGastos);
            spDlgGastos.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, oTipos.Select(t => t.Descripcion).ToList());
            ((Button)dialogAgregarGasto.FindViewById(Resource.Id.btnAceptarGasto)).Click += (s, a) =>
            {
                TextView txtImporteGasto = (TextView)dialogAgregarGasto.FindViewById(Resource.Id.txtDlgImporteGasto);
                TextView txtDescripcionGasto = (TextView)dialogAgregarGasto.FindViewById(Resource.Id.txtObservacionesIntervencion);
                // Commas are turned into dots before the invariant parse: "12,50" becomes 12.5.
                // "1.234,5" becomes "1.234.5", which fails, so the message appears and the dialog
                // stays open. The Count check comes first because an empty spinner has no valid
                // position to index.
                if (oTipos.Count == 0 || !double.TryParse(txtImporteGasto.Text.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double dblImporte))
                {
                    Consola.MostrarMensaje("Seleccione el tipo de gasto e introduzca su importe", "Telrator");
                    return;
                }
                TipoGastoActividad oTipo = oTipos[spDlgGastos.SelectedItemPosition];
                DataRow drGasto = oGastoActividadNE.NewRow();
                // One new id is used for IdObjeto, IdCliente and IdServer alike.
                int intNuevoId = drGasto.Table.NewId();
                drGasto.SetField("IdObjeto", intNuevoId);
                drGasto.SetField("IdCliente", intNuevoId);
                drGasto.SetField("IdServer", intNuevoId);
                // Gets the type id and the current time. The row is passed by ref, so the code is
                // set before the remaining fields are filled.
                oGastoActividadNE.GenerarCodigoSiguiente(ref drGasto, oTipo.IdObjeto, DateTime.Now);
                drGasto.SetField("FechaRegistro", DateTime.Now);
                drGasto.SetField("FechaGasto", DateTime.Now);
                // The expense is always recorded for the technician held by DataProvider, not one
                // chosen in the dialog.
                drGasto.SetField("IdObjTecnico", DataProvider.IdObjTecnico);
                drGasto.SetField("IdObjTipoGastoActividad", oTipo.IdObjeto);
                drGasto.SetField("TipoGasto", oTipo.Descripcion);
                drGasto.SetField("Importe", dblImporte);
                drGasto.SetField("Descripcion", txtDescripcionGasto.Text);
                drGasto.SetField("CodigoDocumentoVinculado", strCodigoDocumento);
                drGasto.SetField("IdObjTipoDocumentoVinculado", intTipoTrabajo);
                oGastoActividadNE.AddRow(drGasto);
                // The row is added and local changes are saved before DataProvider.GuardarGeneral
                // sends them.
                Global.GuardarCambiosLocalesGeneralDirecto(false);
                double porc = 0;
                string mensaje = "", mensajePrivolor = "";
                DataProvider.GuardarGeneral(ref porc, ref mensaje, ref mensajePrivolor);
                // The list is reloaded with the same code and kind, so the new expense appears
                // only if it matches that filter.
                oAdapter.ActualizarListaItems(oGastoActividadNE.GetGastosTrabajo(strCodigoDocumento, intTipoTrabajo));
                // Only reached after a successful save, so a validation error leaves the dialog
                // open for correction.
                dialogAgregarGasto.Dismiss();
            };
            ((Button)dialogAgregarGasto.FindViewById(Resource.Id.btnCancelarGasto)).Click += (s, a) => dialogAgregarGasto.Dismiss();
            dialogAgregarGasto.Show();
        }
    }
}

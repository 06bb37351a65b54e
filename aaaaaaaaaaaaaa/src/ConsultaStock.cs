using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Stock of the technician's warehouse (StockMovilNE.GetConsultaStock) in the columns the caller
    /// sends (Columnas, ColumnasAlias), narrowed by Filtro, and by IdArticulo and the reservations of
    /// CodigoTrabajo when given.
    /// </summary>
    [Activity(Label = "Existencias")]
    public class ConsultaStock : Activity
    {
        /// <summary>The menu the screen was opened from (0: the jobs list).</summary>
        public static int menu;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Title = Intent.GetStringExtra("TituloBarra");
            IList<string> oColumnas = Intent.GetStringArrayListExtra("Columnas");
            List<DataRow> oStock = new StockMovilNE().GetConsultaStock(Intent.GetStringExtra("Filtro") ?? "", false, false, true,
                Intent.GetStringExtra("CodigoTrabajo") ?? "", Intent.GetStringExtra("IdArticulo") ?? "");
            var oAdapter = new GeneralListViewAdapter<DataRow>(this, this, oColumnas, "", "", "", oStock, false, Intent.GetStringArrayListExtra("ColumnasAlias"));
            oAdapter.Editable = false;

            var oPantalla = new LinearLayout(this) { Orientation = Orientation.Vertical };
            oPantalla.AddView(new TextView(this) { Text = Intent.GetStringExtra("Titulo") });
            oPantalla.AddView(new LinearLayout(this) { Id = Resource.Id.fixed_header });
            oPantalla.AddView(new ListView(this) { Adapter = oAdapter });
            SetContentView(oPantalla);
            oAdapter.CreateFixedHeader(oColumnas.Count, oPantalla, Resource.Id.fixed_header);
        }

        /// <summary>
        /// Shows the lots of a stock row (StockMovil id): those taken by the document
        /// (pIdDocumento, pTipoDocumento) when pDocumento, else those in the warehouse.
        /// </summary>
        public static void VerNroSerieLotes(Activity pActivity, int pIdStock, bool pLotes, bool pSeries, Dialog pDialogoOrigen, bool pDocumento = false, int pIdDocumento = 0, int pTipoDocumento = 0)
        {
            string strCodigoArticulo = new StockMovilNE().GetStock(pIdStock).Field<string>("CodigoArticulo");
            List<DataRow> oLotes = pDocumento
                ? new LoteNsDocumentoMaterialNE().GetLotesDocumento(strCodigoArticulo, pIdDocumento, pTipoDocumento)
                : new StockMovilNE().GetLotes(strCodigoArticulo);

            var dialog = new TelratorDialog(pActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
            dialog.SetTitle("Lotes / Nº de serie");
            dialog.SetCancelable(true);
            dialog.NoCerrarDialogoAnterior = true;
            var oLista = new LinearLayout(pActivity) { Orientation = Orientation.Vertical };
            foreach (DataRow oLote in oLotes)
                oLista.AddView(new TextView(pActivity) { Text = oLote.Field<string>("CodigoLote") + ": " + oLote["Cantidad"] });
            dialog.SetContentView(oLista);
            dialog.Show();
        }
    }
}

using Android.App;
using Android.Views;
using Android.Widget;

namespace aaaaaaaaaaaaaa.Adapters
{
    /// <summary>
    /// Binds one equipment row of AdaptadorCargaEquipamientoRecogidaEntrega: the row view drawn by
    /// the adapter (with its completed check), which selects the row when tapped and then runs the
    /// adapter's StrongClickHandler, and raises the adapter's ItemLongClick when long-pressed.
    /// </summary>
    public class DataRowViewHolderCheckAlmacen
    {
        View oView;
        Activity oActivity;
        GeneralListViewAdapter<System.Data.DataRow> oAdaptador;

        public DataRowViewHolderCheckAlmacen(View pView, Activity pActivity, GeneralListViewAdapter<System.Data.DataRow> pAdaptador)
        {
            oView = pView;
            oActivity = pActivity;
            oAdaptador = pAdaptador;
        }

        public View Enlazar(int pPosicion, ViewGroup pPadre)
        {
            oView = oAdaptador.GetView(pPosicion, null, pPadre);
            oView.Click += (s, e) =>
            {
                oAdaptador.SetSelectedItem(pPosicion, false);
                (oAdaptador as AdaptadorCargaEquipamientoRecogidaEntrega)?.StrongClickHandler?.Invoke();
            };
            oView.LongClick += (s, e) => (oAdaptador as AdaptadorCargaEquipamientoRecogidaEntrega)?.ItemLongClick?.Invoke(oView, new AdapterView.ItemLongClickEventArgs(true, null, oView, pPosicion, oAdaptador.GetItemId(pPosicion)));
            return oView;
        }
    }
}

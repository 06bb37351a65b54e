using System;
using System.Collections.Generic;
using System.Data;
using Android.App;
using Android.Views;
using Android.Widget;

namespace aaaaaaaaaaaaaa.Adapters
{
    /// <summary>
    /// The equipment of a pickup or delivery, shown in a plain LinearLayout (inside a horizontal
    /// scroll) rather than a ListView: one row view per equipment, drawn as the grid adapter draws
    /// it, drawn again whenever the list changes. Tapping a row selects it; a long press raises
    /// ItemLongClick, as a list's row does.
    /// </summary>
    public class AdaptadorCargaEquipamientoRecogidaEntrega : GeneralListViewAdapter<DataRow>
    {
        public Action StrongClickHandler;
        public EventHandler<AdapterView.ItemLongClickEventArgs> ItemLongClick;
        LinearLayout oLista;
        DataRowViewHolderCheckAlmacen oHolder;

        public AdaptadorCargaEquipamientoRecogidaEntrega(Activity pActivity, List<DataRow> pItems, List<string> pColumnas, List<string> pColumnasAlias, bool pEditable, bool pSeleccionMultiple)
            : base(pActivity, pActivity, pColumnas, "", "", "", pItems, pSeleccionMultiple, pColumnasAlias)
        {
            Editable = pEditable;
        }

        public void PrepareBindViewHolderAlmacen(LinearLayout pLista, ref View pView, DataRowViewHolderCheckAlmacen pHolder)
        {
            oLista = pLista;
            oHolder = pHolder;
            Dibujar();
        }

        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
            if (oLista != null) Dibujar();
        }

        void Dibujar()
        {
            oLista.RemoveAllViews();
            for (int i = 0; i < Count; i++)
                oLista.AddView(oHolder.Enlazar(i, oLista));
        }
    }
}

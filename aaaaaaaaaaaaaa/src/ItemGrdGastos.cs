/*
 * Holds three TextView references together as one grid item's views.
 */
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace aaaaaaaaaaaaaa{
    public class ItemGrdGastos{
        public TextView tvGasto;
        public TextView tvImporte;
        public TextView tvUd;
    }
}

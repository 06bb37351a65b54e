/*
 * Shows corrections in a spinner using two parallel arrays. The closed spinner shows the
 * description from the first array, and the open drop-down shows the entry at the same position in
 * the second. Both kinds of row are built by the same helper.
 */
using Android.App;
using Android.Views;
using Android.Widget;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The corrections of a spinner, one row each showing its description. Item ids start at 1:
    /// the callers map an id back to their list as id - 1.
    /// </summary>
    public class DescripcionesCorreccionesSpinnerAdapter : BaseAdapter
    {
        readonly Activity _activity;
        readonly Entidades.Correccion[] _correcciones;
        /// <summary>
        /// Indexed by the same positions as _correcciones, while Count reads only _correcciones, so
        /// this array must be at least as long.
        /// </summary>
        readonly Entidades.Correccion[] _desplegable;

        public DescripcionesCorreccionesSpinnerAdapter(Activity pActivity, Entidades.Correccion[] pCorrecciones, Entidades.Correccion[] pDesplegable)
        {
            _activity = pActivity;
            _correcciones = pCorrecciones;
            _desplegable = pDesplegable;
        }

        public override int Count
        {
            get { return _correcciones.Length; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position + 1;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return Fila(_correcciones[position], convertView);
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return Fila(_desplegable[position], convertView);
        }

        View Fila(Entidades.Correccion pCorreccion, View convertView)
        {
            // A recycled view is reused only when it is a TextView. Otherwise the platform's
            // simple spinner item is inflated, whose root is a TextView, with no parent attached.
            TextView fila = convertView as TextView ?? (TextView)_activity.LayoutInflater.Inflate(Android.Resource.Layout.SimpleSpinnerItem, null);
            fila.Text = pCorreccion.Descripcion;
            return fila;
        }
    }
}

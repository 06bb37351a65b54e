/*
 * Holds the action and hours TextViews of one grid entry.
 */
using Android.Widget;

namespace aaaaaaaaaaaaaa
{
    public class ItemGrdAcciones
    {
        #region "Variables"
        
        public TextView tvAccion, tvHoras;
        #endregion
    }
}

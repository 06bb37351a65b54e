/*
 * Holds the TextViews of one grid row and its position; PintarFila recolours them through
 * GetItems.
 */
using Android.Widget;
using System.Collections.Generic;

namespace aaaaaaaaaaaaaa
{
    public class ItemGrd
    {
        #region "Metodos"

        public void AddItems(int pPosition, params TextView[] pLista)
        {
            // Repeated calls append more views rather than replacing them, while position keeps
            // the last value.
            position = pPosition;
            foreach (var view in pLista)
            {
                ListTextView.Add(view);
            }
        }

        public List<TextView> GetItems()
        {
            try
            {
                // Returns the list itself, so callers see later additions.
                return ListTextView;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion
        #region "Variables"

        List<TextView> ListTextView = new List<TextView>();
        int position;
        #endregion
    }
}

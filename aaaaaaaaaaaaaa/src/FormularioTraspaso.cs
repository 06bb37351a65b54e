using System.Collections.Generic;
using Android.Content;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The list adapter the equipment lists are shown with.</summary>
    public static class FormularioTraspaso
    {
        /// <summary>A list of pItems showing the columns pColumnas under the headers pColumnasAlias.</summary>
        public static GeneralListViewAdapter<T> GetListViewAdapter<T>(Context pContext, List<string> pColumnas, List<string> pColumnasAlias, T[] pItems)
        {
            return new GeneralListViewAdapter<T>(pContext, null, pColumnas, "", "", "", new List<T>(pItems), false, pColumnasAlias);
        }
    }
}

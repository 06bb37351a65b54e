/*
 * Builds multi-key orderings for DataRow LINQ queries: Create starts a SortComparer with one key
 * and wraps the source in a SortedEnumerable, and AddSort appends further keys. SortComparer
 * applies keys in the order added, so the first key decides and later keys only break ties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;

namespace System.Data.System.Data
{
    public sealed class OrderedEnumerableRowCollection<TRow> :
                                        EnumerableRowCollection<TRow>
    {

        internal static OrderedEnumerableRowCollection<TRow> Create<TRow, TKey>(
                                                                IEnumerable<TRow> source,
                                                                Func<TRow,TKey> keySelector,
                                                                IComparer<TKey> comparer,
                                                                bool descending)
        {
            SortComparer<TRow> cmp = new SortComparer<TRow>();
            cmp.AddSort(keySelector, comparer, descending);

            return new OrderedEnumerableRowCollection<TRow>(
                new SortedEnumerable<TRow>(source, cmp));
        }


        internal static OrderedEnumerableRowCollection<TRow> AddSort<TRow, TKey>(
                                                    OrderedEnumerableRowCollection<TRow> source,
                                                    Func<TRow,TKey> keySelector,
                                                    IComparer<TKey> comparer, bool descending)
        {
            // Appends the key to the Sorter of the already wrapped sequence and returns the same
            // instance, so the collection passed in is changed in place rather than copied.
            source.source.Sorter.AddSort(keySelector, comparer, descending);
            return source;
        }

        private OrderedEnumerableRowCollection(
            SortedEnumerable<TRow> source) :
            base(source)
        {
            this.source = source;
        }

        private SortedEnumerable<TRow> source;
    }

    internal class SortComparer<TRow> : IComparer<TRow>
    {
        public SortComparer()
        {

        }
         
        public void AddSort(Comparison<TRow> comparer)
        {
            comparers.Add(comparer);
        }
        
        public void AddSort<TKey>(Func<TRow,TKey> keySelector,
                                IComparer<TKey> comparer, bool descending)
        {
            
            if(keySelector == null)
                throw new ArgumentNullException("keySelector");

            if(comparer == null)
                comparer = Comparer<TKey>.Default;

            // Keys are computed on every comparison. Descending negates the result, so a key
            // comparison of 1 becomes -1 and that pair reverses.
            comparers.Add(
                delegate(TRow r1, TRow r2) {
                    int r = comparer.Compare(keySelector(r1), keySelector(r2));
                    return descending ? -r : r;
                }
            );
 
        }

        #region IComparer<TRow> Members

        /// <summary>
        /// Returns the first non-zero result across the comparisons; e.g. with keys (year, name),
        /// rows of equal year fall back to ordering by name. If every key ties, or no key was
        /// added, the rows compare equal.
        /// </summary>
        public int Compare(TRow r1, TRow r2)
        {
            foreach(var cmp in comparers)
            {
                int r = cmp(r1, r2);
                if(r != 0)
                    return r;
            }

            return 0;
        }
        #endregion
        
        private List<Comparison<TRow>> comparers =
                                new List<Comparison<TRow>>();
    }
}

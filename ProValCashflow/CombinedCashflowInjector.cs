/*
 * Extension methods that keep a cashflow's line collections (CombinedCashflowItemSettings) in step
 * with a list of IDs. New lines are appended, or found by ID and overwritten. SyncDelete drops
 * lines whose ID is not listed, and SyncSort reorders the rest to match the list. Since SyncSort
 * does nothing unless the counts match, delete and add lines before sorting. The Reset methods
 * clear values, editability or both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ProValCashflow
{
    public static class CombinedCashflowInjector
    {
        static public CombinedCashflowItemSettings<decimal> AddNew(this ObservableCollection<CombinedCashflowItemSettings<decimal>> collection, CombinedCashflow cashflow, IManualSpreadingItem item, decimal value, bool isEditable )
        {
            var result = new CombinedCashflowItemSettings<decimal>(cashflow, item) { Value = value, IsEditable = isEditable };
            collection.Add(result);
            return result;
        }

        /// <summary>
        /// Returns null for a null collection. A line that already has the ID keeps its position
        /// and its item; only its value and editability are overwritten. Otherwise a new line with
        /// the given item is appended at the end.
        /// </summary>
        static public CombinedCashflowItemSettings<T> UpdateOrAdd<T>(this ObservableCollection<CombinedCashflowItemSettings<T>> collection, CombinedCashflow cashflow, IManualSpreadingItem item, Guid id, T value, bool isEditable)
        {
            if (collection == null)
            {
                return null;
            }
            CombinedCashflowItemSettings<T> result = collection.FirstOrDefault(i => i.ID == id);
            if (result == null)
            {
                result = new CombinedCashflowItemSettings<T>(cashflow, item) { ID = id };
                collection.Add(result);
            }
            result.Value = value;
            result.IsEditable = isEditable;
            return result;
        }

        /// <summary>
        /// Matches on ID alone; the Value of the line is not compared.
        /// </summary>
        static public bool Contains<T>(this ObservableCollection<CombinedCashflowItemSettings<T>> collection, System.Guid id) where T : System.IEquatable<T>
        {
            return collection.Any(i => i.ID.Equals(id));
        }

        /// <summary>
        /// Collects the lines first and removes them afterwards, because removing from the
        /// collection while enumerating it would throw. sortedIDs is searched linearly, so its
        /// order does not matter here.
        /// </summary>
        static public void SyncDelete<T>(this ObservableCollection<CombinedCashflowItemSettings<T>> collection, System.Collections.Generic.List<System.Guid> sortedIDs)
        {
            System.Collections.Generic.List<CombinedCashflowItemSettings<T>> itemsToDelete = new System.Collections.Generic.List<CombinedCashflowItemSettings<T>>();
            foreach (var item in collection)
            {
                if (!sortedIDs.Contains(item.ID))
                {
                    itemsToDelete.Add(item);
                }
            }
            foreach (var item in itemsToDelete)
            {
                collection.Remove(item);
            }
        }

        /// <summary>
        /// Pass i moves the line with sortedIDs[i] to position i, and positions before i are
        /// already final. Example: [B,A,C] with IDs [A,B,C]: at i=0, A is found at 1 and Move(1,0)
        /// gives [A,B,C]; passes 1 and 2 find their lines in place. An ID that is not found leaves
        /// its position as it is.
        /// </summary>
        static public void SyncSort<T>(this ObservableCollection<CombinedCashflowItemSettings<T>> collection, System.Collections.Generic.List<System.Guid> sortedIDs)
        {
            if (collection.Count != sortedIDs.Count)
            {
                return;
            }

            for (int i = 0; i < sortedIDs.Count; i++)
            {
                System.Guid id = sortedIDs[i];
                for (int j = 0; j < collection.Count; j++)
                {
                    if (collection[j].ID == id)
                    {
                        if (i == j)
                        {
                            break;
                        }
                        collection.Move(j, i);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Sets every line's value to the given one (the default of T if none is given) and leaves
        /// editability untouched.
        /// </summary>
        static public void Reset<T>(this ObservableCollection<CombinedCashflowItemSettings<T>> collection, T value = default(T))
        {
            foreach (CombinedCashflowItemSettings<T> item in collection)
            {
                item.Value = value;
            }
        }

        /// <summary>
        /// The array form clears values and sets editability together; ResetValues and
        /// ResetIsEditable each do one half.
        /// </summary>
        static public void Reset(this CombinedCashflowItemSettings<decimal>[] collection, bool isEditable = false)
        {
            for (int i = 0; i < collection.Length; i++)
            {
                collection[i].Value = Decimal.Zero;
                collection[i].IsEditable = isEditable;
            }
        }

        static public void ResetValues(this CombinedCashflowItemSettings<decimal>[] collection)
        {
            for (int i = 0; i < collection.Length; i++)
            {
                collection[i].Value = Decimal.Zero;
            }
        }

        static public void ResetIsEditable(this CombinedCashflowItemSettings<decimal>[] collection, bool isEditable = false)
        {
            for (int i = 0; i < collection.Length; i++)
            {
                collection[i].IsEditable = isEditable;
            }
        }
         
    }

}

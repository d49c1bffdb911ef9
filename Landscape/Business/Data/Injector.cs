/*
 * Sorts an observable collection in place by sorting a copy and moving each item to its sorted
 * index; for example, [c,a,b] becomes [a,c,b] and then [a,b,c].
 */
using System.Collections.ObjectModel;

namespace Landscape.Business.Data {
    public static class Injector {
        public static void Sort<T>(this ObservableCollection<T> collection, System.Comparison<T> comparison) {
            var sortableList = new System.Collections.Generic.List<T>(collection);
            sortableList.Sort(comparison);

            for (int i = 0; i < sortableList.Count; i++) {
                collection.Move(collection.IndexOf(sortableList[i]), i);
            }
        }
    }
}

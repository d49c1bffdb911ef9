/*
 * Keeps the subsidy sources, in their stored order, for the subsidies page. Each create or delete
 * is written at once through SubmitChanges on the page's context, and the bound list and the
 * restart flag are updated only after the submit returns.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
    /// <summary>
    /// The subsidy sources of the subsidies property page, changed in a transaction of its own context.
    /// </summary>
    public class SubsidiesManager : PropertyPageBase
    {
        ObservableCollection<SubsidySource> _SubsidySources;

        /// <summary>Set when subsidy sources were added or deleted: the program must be restarted to use them.</summary>
        public bool _SubsidySourcesHaveChanged = false;

        public enum Props
        {
            SubsidySources = 39488911
        }

        public SubsidiesManager()
        {
            // Sorted by ssOrder so the list matches the order in which new sources are appended.
            SubsidySources = new ObservableCollection<SubsidySource>(Context.SubsidySources.OrderBy(ss => ss.ssOrder));
        }

        [PropIDAttribute((int)Props.SubsidySources)]
        public ObservableCollection<SubsidySource> SubsidySources
        {
            get { return _SubsidySources; }
            set
            {
                if (_SubsidySources == value) return;
                _SubsidySources = value;
                OnChange((int)Props.SubsidySources, value);
            }
        }

        public SubsidySource CreateSubsidySource(string name)
        {
            var source = SubsidySource.Create(name);
            // A new source goes after the last one: it takes one more than the highest order, or 0
            // when the list is empty. For example, orders 0, 2 and 5 give 6.
            source.ssOrder = SubsidySources.Select(ss => ss.ssOrder + 1).DefaultIfEmpty(0).Max();
            Context.InsertOnSubmit(source);
            SubmitChanges();
            SubsidySources.Add(source);
            _SubsidySourcesHaveChanged = true;
            return source;
        }

        public void DeleteSource(SubsidySource source)
        {
            // Null is ignored, and the restart flag stays unchanged.
            if (source == null) return;
            source.DeleteOnSubmit(Context);
            SubmitChanges();
            SubsidySources.Remove(source);
            _SubsidySourcesHaveChanged = true;
        }
    }
}

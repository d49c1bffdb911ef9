/*
 * Loads every detail of one life cycle cost from the data context and keeps them in a flat,
 * thread-safe list laid out as a pre-order walk of the parent/child tree, so each detail is
 * followed directly by its whole subtree and siblings are sorted by lccdOrder. AddDetail keeps
 * that layout: top-level details go to the end, and sub-details go after the last row of their
 * parent's subtree. LifeCycleCostData wraps one detail and sends requests for a new sub-detail
 * back to the manager that holds it.
 */
using System.Collections.Generic;
using System.Linq;
using Landscape.Data;
using LandscapeHelper;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Business.Data
{
    /// <summary>
    /// The details of a life cycle cost (dbo.LifeCycleCostDetails), each followed by its sub-details, for the life cycle costs page.
    /// </summary>
    public class LifeCycleCostManager : ThreadSafeCollection<LifeCycleCostData>
    {
        public LifeCycleCostManager(LandscapeDBDataContext context, LifeCycleCost lifeCycleCost, ILightBindingSource parent, int myID)
            : base(parent, myID)
        {
            Context = context;
            LifeCycleCost = lifeCycleCost;
            // With no life cycle cost the list stays empty, and AddDetail later returns null.
            if (lifeCycleCost == null) return;

            // One query fetches all details of this cost, and the tree is then built in memory, so
            // the recursion below runs no further queries.
            var details = Context.LifeCycleCostDetails.Where(d => d.lccdLifeCycleCostID == lifeCycleCost.lccID).ToList();
            AddDetails(details, null);
        }

        /// <summary>
        /// Recursive pre-order walk that starts with parentID null for the top level. Example: A
        /// (order 1) with child A1, and B (order 2), gives A, A1, B. A detail whose parent id
        /// matches no loaded detail is never reached and never added.
        /// </summary>
        void AddDetails(List<LifeCycleCostDetail> details, System.Guid? parentID)
        {
            foreach (var detail in details.Where(d => d.lccdParentID == parentID).OrderBy(d => d.lccdOrder))
            {
                Add(new LifeCycleCostData(this, detail));
                AddDetails(details, detail.lccdID);
            }
        }

        [PropID((int)Props.Context)]
        public LandscapeDBDataContext Context
        {
            // OnChange is raised only when a different reference is assigned.
            get { return _Context; } set { if (_Context == value) return; _Context = value; OnChange((int)Props.Context, value); }
        }
        private LandscapeDBDataContext _Context;

        [PropID((int)Props.LifeCycleCost)]
        public LifeCycleCost LifeCycleCost
        {
            get { return _LifeCycleCost; } set { if (_LifeCycleCost == value) return; _LifeCycleCost = value; OnChange((int)Props.LifeCycleCost, value); }
        }
        private LifeCycleCost _LifeCycleCost;

        /// <summary>Adds a new top-level detail to the life cycle cost.</summary>
        public LifeCycleCostData AddDetail()
        {
            return AddDetail(null);
        }

        internal LifeCycleCostData AddDetail(LifeCycleCostDetail parent)
        {
            // Without a life cycle cost nothing is created and callers, including AddChanged, get
            // null.
            if (LifeCycleCost == null) return null;
            var detail = LifeCycleCostDetail.Create(LifeCycleCost, SelleRia.International.LocalisedWithComment("New Item", "Default name for a new life cycle cost item"), parent, Context);
            var data = new LifeCycleCostData(this, detail);
            if (parent == null)
                Add(data);
            else
            {
                // the last sub-detail of the parent: after the parent and the sub-details already under it
                var under = new HashSet<System.Guid?> { parent.lccdID };
                // First throws if the parent is not in this list. The loop then skips the parent's
                // whole subtree: a row belongs to it if its parent id is the parent or any row
                // already collected. Example: for P, C1, G1, X, where C1 is under P and G1 under
                // C1, index starts at 1, C1 and G1 are collected, X stops the scan, and the new
                // row goes in at 3.
                int index = IndexOf(this.First(d => d.Detail == parent)) + 1;
                while (index < Count && under.Contains(this[index].Detail.lccdParentID))
                    under.Add(this[index++].Detail.lccdID);
                Insert(index, data);
            }
            return data;
        }

        /// <summary>
        /// Numeric ids used by PropID and OnChange to identify each property.
        /// </summary>
        public enum Props
        {
            Context = 873574845,
            LifeCycleCost = 873574846,
        }
    }

    /// <summary>
    /// A detail of a life cycle cost.
    /// </summary>
    public class LifeCycleCostData : LightBindingSource
    {
        public LifeCycleCostData(LifeCycleCostManager manager, LifeCycleCostDetail detail)
        {
            Manager = manager;
            Detail = detail;
        }

        public LifeCycleCostManager Manager { get; }

        public LifeCycleCostDetail Detail { get; }

        /// <summary>Adds a new sub-detail (a change to this item) under the detail.</summary>
        public LifeCycleCostData AddChanged()
        {
            // The manager decides the position, so the new row lands at the end of this detail's
            // subtree.
            return Manager.AddDetail(Detail);
        }
    }
}

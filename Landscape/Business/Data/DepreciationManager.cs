/*
 * Holds the DepreciationData items for one depreciation set and can keep the set's default, or
 * build, component balanced against the others. The constructor loads the set's components from
 * the context, adding the default one first and the rest by ascending percent. Each change to the
 * collection refreshes HasChildren and calls AdjustDefaultPercent, which, when the global setting
 * is on, sets the default component's percent to 1 minus the sum of the others, creating it if
 * needed. AddDetail creates and saves a new component row before adding it.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Landscape.Data;
using LandscapeHelper;
using SelleRia;

namespace Landscape.Business.Data
{
    public class DepreciationManager
        : Landscape.Helper.ThreadedCollections.old.ThreadSafeCollection<DepreciationData>
    {
        /// <summary>
        /// The CollectionChanged handler is attached before any item is added, so each Add in this
        /// constructor already updates HasChildren and runs AdjustDefaultPercent.
        /// </summary>
        public DepreciationManager(
            LandscapeDBDataContext context,
            DepreciationSet ds,
            ILightBindingSource parent,
            int myID
        )
            : base(parent, myID)
        {
            // track changes to collection
            base.CollectionChanged +=
                new NotifyCollectionChangedEventHandler(
                    DepreciationManager_CollectionChanged
                );

            Context = context;
            Depreciation = ds;

            List<DepreciationComponent> components = null;
            DepreciationComponent defaultDC = null;

            // With no set, no components are loaded and the collection starts empty.
            if (ds != null)
            {
                // retrieve set of depreciation components
                components = Context.DepreciationComponents.Where(dc => dc.dcDepreciationSet == ds.dsID).ToList();

                // find the default/build component
                defaultDC = components.FirstOrDefault(d => d.IsDefault);
            }

            // if we found a defaut, add it
            if (defaultDC != null)
                Add(new DepreciationData(this, defaultDC, this));

            // The default component goes in first so it leads the list; when enforcement is on,
            // that first add sets its percent to 1, since no other components are present yet, and
            // later adds bring it down to the balance. Non-default components follow in ascending
            // percent; if none is marked default and enforcement is on, the first of these adds
            // makes AdjustDefaultPercent build one from the set's BuildComponent.
            if (components != null)
            {
                // add rest of components
                foreach (var dc in components
                    .Where(d => d.DepreciationSet == ds && !d.IsDefault)
                    .OrderBy(d => d.dcPercent))
                    Add(new DepreciationData(this, dc, this));
            }
        }

        [Landscape.Helper.ThreadedCollections.old.PropID(873575846)]
        public LandscapeDBDataContext Context
        {
            get
            {
                return _Context;
            }

            set
            {
                if (_Context == value)
                    return;
                _Context = value;
                OnChange((int)Landscape.Business.Data.DepreciationManager.Props.Context, value);
            }
        }
        private LandscapeDBDataContext _Context;

        [Landscape.Helper.ThreadedCollections.old.PropID(873575847)]
        public DepreciationSet Depreciation
        {
            get
            {
                return _Depreciation;
            }

            set
            {
                if (_Depreciation == value)
                    return;
                _Depreciation = value;
                OnChange((int)Landscape.Business.Data.DepreciationManager.Props.Depreciation, value);
            }
        }

        private DepreciationSet _Depreciation;
        private bool _HasChildren;

        [Landscape.Helper.ThreadedCollections.old.PropID(873575845)]
        public bool HasChildren
        {
            get
            {
                return _HasChildren;
            }

            set
            {
                if (_HasChildren == value)
                    return;
                _HasChildren = value;
                OnChange(
                    (int)Landscape.Business.Data.DepreciationManager.Props.HasChildren,
                    value
                );
            }
        }

        [Landscape.Helper.ThreadedCollections.old.DependsOn(873574944, 873574951)]
        void DeleteChanged()
        {
            // delete all scheduled for deletion
            List<DepreciationData> delete = new List<DepreciationData>();
            // Matching items are collected first and removed in a second pass, because removing
            // from the collection while enumerating it would break the loop. Items without a
            // Component stay in the collection.
            foreach (DepreciationData dd in this)
            {
                if (dd.Delete)
                    delete.Add(dd);
            }

            foreach (DepreciationData d in delete)
            {
                if (d.Component != null)
                {
                    this.Context.DeleteOnSubmit(d.Component);
                    this.Remove(d);
                }
            }
        }

        /// <summary>
        /// Create and add a new depreciation detail
        /// </summary>
        /// <returns></returns>
        public DepreciationData AddDetail()
        {
            // The row is submitted through Connection.SubmitChanges before it is wrapped, so the
            // new component is stored by the time it joins the collection; the Add then triggers a
            // rebalance.
            DepreciationComponent dc = DepreciationComponent.Create(Depreciation, International.LocalisedWithComment("New Component", "Default name for a new depreciation componenent"), 0, 100, Context);
            Connection.SubmitChanges(Context, true);
            DepreciationData dd = new DepreciationData(this, dc, this);
            Add(dd);

            return dd;
        }

        void DepreciationManager_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.Count > 0)
                HasChildren = true;
            else
                HasChildren = false;
            AdjustDefaultPercent();
        }

        /// <summary>
        /// Cached in a static field on first read, so every manager shares the value and a later
        /// change to the global setting is not seen for the rest of the process.
        /// </summary>
        static bool? _enforceBuildComponent;
        /// <summary>
        /// Should the build depreciation component be the balance percentage left once all other components are determined?
        /// </summary>
        public static bool EnforceBuildComponent
        {
            get
            {
                if (!_enforceBuildComponent.HasValue)
                    _enforceBuildComponent = Connection.GetGlobal("Enforce Build depreciation component", false, true);
                return _enforceBuildComponent.Value;
            }
        }

        /// <summary>
        /// Adjust the build compoinent % to equal 100 - other-components-percentages,
        /// if the global config is set to enforce that
        /// </summary>
        public void AdjustDefaultPercent()
        {
            if (EnforceBuildComponent)
            {
                // Percentages are fractions of 1: with other components at 0.25 and 0.15 the
                // default becomes 1 - 0.4 = 0.6. A sum above 1 gives the default a negative value.
                double otherPerc = this.Where(dc => !dc.IsDefault).Sum(dc => dc.Percent);
                DepreciationData buildComponent = this.Where(dc => dc.IsDefault).GetFirst();
                if (buildComponent == null)
                {
                    // With no default present, one is built from the set's BuildComponent and
                    // marked ShowDelete false, unlike items from the constructor; adding it raises
                    // CollectionChanged, which calls this method again before the percent below is
                    // set.
                    buildComponent = new DepreciationData(this, this.Depreciation.BuildComponent, this.Parent);
                    buildComponent.ShowDelete = false;
                    this.Add(buildComponent);
                }

                if (buildComponent != null)
                    buildComponent.Percent = (1.0d - otherPerc);
            }
        }

        /// <summary>
        /// Numbers passed to OnChange and matching the PropID attributes above.
        /// </summary>
        public enum Props
        {
            MySelf = 873575844,
            HasChildren = 873575845,
            Context = 873575846,
            Depreciation = 873575847,
        }
    }
}

/*
 * Collection of Inflation wrappers over every inflation row in a given context. The constructor
 * loads and wraps all rows; AddNew creates a row for the current year and the default region,
 * saves it and wraps it; Save submits the manager's context, which each Inflation also calls after
 * queuing its own delete.
 */
using System;
using System.Linq;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;
using LandscapeHelper;

namespace Landscape.Business.Data
{
    public class InflationManager
        : ThreadSafeCollection<Inflation>
    {
        /// <summary>
        /// Passes 0 as the collection's own ID, the same number as Props.MySelf.
        /// </summary>
        public InflationManager(ILightBindingSource parent, LandscapeDBDataContext ctx)
            : base(parent, 0)
        {
            Context = ctx;

            // Rows are sorted by region name and then OrderBy is applied again on iYearEnd, so
            // iYearEnd is the last sort key applied to the sequence.
            foreach (Landscape.Data.Inflation dd in ctx.Inflations
                .OrderBy(i => i.Region.rName)
                .OrderBy(i => i.iYearEnd))
                this.AddNew(dd);
        }

        private LandscapeDBDataContext _Context;

        [Landscape.Helper.ThreadedCollections.old.PropID(1)]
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
                OnChange(
                    (int)Landscape.Business.Data.InflationManager.Props.Context,
                    value
                );
            }
        }
        private Inflation _CurrentInflation;

        [Landscape.Helper.ThreadedCollections.old.PropID(2)]
        public Inflation CurrentInflation
        {
            get
            {
                return _CurrentInflation;
            }

            set
            {
                if (_CurrentInflation == value)
                    return;
                _CurrentInflation = value;
                OnChange(
                    (int)Landscape.Business.Data.InflationManager.Props.CurrentInflation,
                    value
                );
            }
        }

        public Inflation AddNew()
        {
            // Creates the row with 0, this year cast to short and Connection.DefaultRegion, then
            // saves it before wrapping, so the returned wrapper points at a stored row.
            Landscape.Data.Inflation infl = Landscape.Data.Inflation.Create(0, (short)DateTime.Today.Year, Landscape.Data.Connection.DefaultRegion, Context);
            Save();
            return this.AddNew(infl);
        }

        /// <summary>
        /// Wraps an existing row and adds it, which raises the collection's change notifications;
        /// nothing is saved here.
        /// </summary>
        public Inflation AddNew(Landscape.Data.Inflation data)
        {
            Inflation inf = new Inflation(this, data);
            Add(inf);
            return inf;
        }

        public void Save()
        {
            Connection.SubmitChanges(Context, false);
        }

        public enum Props
        {
            MySelf = 0,
            Context = 1,
            CurrentInflation = 2,
        }
    }
}

/*
 * Binding wrapper for one depreciation component row, held in a DepreciationManager collection.
 * Name, Percent and Life are copied from the row on construction, and each later change to them is
 * written back to the row by the matching Save method, with a percent change also asking the
 * manager to rebalance the default component. Every property raises OnChange with its Props
 * number, which matches its PropID attribute, and DependsOn attributes tie handler methods to
 * those numbers. AddChanged, tagged with the Add number, asks the manager for a new component, and
 * changing Delete removes this item and queues its row for deletion.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Landscape.Data;
using LandscapeHelper;
using SelleRia;

namespace Landscape.Business.Data
{
    public class DepreciationData
        : Landscape.Helper.ThreadedCollections.old.LightBindingSource
    {
        public DepreciationData(
            DepreciationManager manager,
            DepreciationComponent dc,
            ILightBindingSource parent
            )
        {
            // Component is set first so the Save methods run by the setters below see the row; the
            // values come from that same row, so nothing is written back.
            Component = dc;
            ShowDelete = true;

            // initialise values from data (if we already have an id)
            if (dc != null)
            {
                IsDefault = dc.IsDefault;
                // A missing percent is treated as 0.
                Percent = dc.dcPercent ?? 0;
                Name = dc.dcName;
                Life = dc.dcLife;
            }
            // Manager is assigned last, so SavePercent cannot call AdjustDefaultPercent while the
            // values are being loaded.
            Manager = manager;
        }

        private bool _Add;

        [Landscape.Helper.ThreadedCollections.old.PropID(873574950)]
        public bool Add
        {
            get
            {
                return _Add;
            }

            set
            {
                if (_Add == value)
                    return;
                _Add = value;
                OnChange(
                    (int)Landscape.Business.Data.DepreciationData.Props.Add,
                    value
                );
            }
        }

        private DepreciationManager _Manager;

        [Landscape.Helper.ThreadedCollections.old.PropID(873574945)]
        public DepreciationManager Manager
        {
            get
            {
                return _Manager;
            }

            set
            {
                if (_Manager == value)
                    return;
                _Manager = value;
                OnChange(
                    (int)Landscape.Business.Data.DepreciationData.Props.Manager,
                    value
                );
            }
        }

        private DepreciationComponent _Component;

        [Landscape.Helper.ThreadedCollections.old.PropID(873574947)]
        public DepreciationComponent Component
        {
            get
            {
                return _Component;
            }

            set
            {
                if (_Component == value)
                    return;
                _Component = value;
                OnChange(
                    (int)Landscape.Business.Data.DepreciationData.Props.Component,
                    value
                );
            }
        }
        private string _Name;

        [Landscape.Helper.ThreadedCollections.old.PropID(873574946)]
        public string Name
        {
            get
            {
                return _Name;
            }

            set
            {
                if (_Name == value)
                    return;
                _Name = value;
                OnChange(
                    (int)Landscape.Business.Data.DepreciationData.Props.Name,
                    value
                );

                // Each actual change to Name is copied straight to the row; SaveName skips the
                // write when there is no component or the row already holds it.
                SaveName();
            }
        }

        private double _Percent;

        [Landscape.Helper.ThreadedCollections.old.PropID(873574948)]
        public double Percent
        {
            get
            {
                return _Percent;
            }

            set
            {
                if (_Percent == value)
                    return;

                _Percent = value;
                OnChange(
                    (int)Landscape.Business.Data.DepreciationData.Props.Percent,
                    value
                );

                // Writes the percent to the row and, when it differed, lets the manager rebalance
                // the default component. If this is the default component, that rebalance sets
                // Percent again: editing it to 0.5 with others at 0.3 gives 0.7, which writes 0.7
                // and reruns the rebalance; that run finds 0.7 unchanged and stops at the equality
                // guard.
                SavePercent();
            }
        }

        private int _Life;

        [Landscape.Helper.ThreadedCollections.old.PropID(873574949)]
        public int Life
        {
            get
            {
                return _Life;
            }

            set
            {
                if (_Life == value)
                    return;

                _Life = value;
                OnChange(
                    (int)Landscape.Business.Data.DepreciationData.Props.Life,
                    value
                );

                // Life is copied to the row by SaveLife when it differs from the stored value.
                SaveLife();
            }
        }

        private bool _IsDefault = false;

        [Landscape.Helper.ThreadedCollections.old.PropID(873574952)]
        public bool IsDefault
        {
            get
            {
                return _IsDefault;
            }

            set
            {
                if (_IsDefault == value)
                    return;
                _IsDefault = value;
                OnChange(
                    (int)Landscape.Business.Data.DepreciationData.Props.IsDefault,
                    value
                );
            }
        }
        private bool _ShowDelete;

        [Landscape.Helper.ThreadedCollections.old.PropID(873574953)]
        public bool ShowDelete
        {
            get
            {
                return _ShowDelete;
            }

            set
            {
                if (_ShowDelete == value)
                    return;
                _ShowDelete = value;
                OnChange(
                    (int)Landscape.Business.Data.DepreciationData.Props.ShowDelete,
                    value
                );
            }
        }

        private bool _Delete;

        [Landscape.Helper.ThreadedCollections.old.PropID(873574951)]
        public bool Delete
        {
            get
            {
                return _Delete;
            }

            set
            {
                if (_Delete == value)
                    return;
                // Any change to Delete, to either value, removes this item from its ParentElement
                // list and queues its component row for deletion on the shared Connection.Context,
                // so the row goes when that context next submits.
                _Delete = value;
                OnChange(
                    (int)Landscape.Business.Data.DepreciationData.Props.Delete,
                    value
                );

                (this.ParentElement as IList<DepreciationData>).Remove(this);
                Connection.Context.DeleteOnSubmit(this.Component);
            }
        }

        /// <summary>
        /// Reloads Name, Percent and Life from Component; each assignment goes through its setter,
        /// so a changed value raises OnChange and runs its Save method, which finds the row already
        /// matching.
        /// </summary>
        [Landscape.Helper.ThreadedCollections.old.DependsOn(873574947)]
        void Load()
        {
            Name = Component.dcName;
            Percent = Component.dcPercent ?? 0;
            Life = Component.dcLife;
        }

        [Landscape.Helper.ThreadedCollections.old.DependsOn(873574946)]
        void SaveName()
        {
            if (Component != null &&
                Component.dcName != Name)
            {
                Component.dcName = Name;
            }
        }

        [Landscape.Helper.ThreadedCollections.old.DependsOn(873574948)]
        void SavePercent()
        {
            if (Component != null &&
                !System.Converter.IsEquivalentTo(Component.dcPercent, (double?)Percent))
            {
                Component.dcPercent = Percent;
                if (Manager != null)
                    Manager.AdjustDefaultPercent();
            }
        }

        [Landscape.Helper.ThreadedCollections.old.DependsOn(873574949)]
        void SaveLife()
        {
            if (Component != null &&
                !System.Converter.IsEquivalentTo(Component.dcLife, Life))
            {
                Component.dcLife = Life;
            }
        }

        [Landscape.Helper.ThreadedCollections.old.DependsOn(873574944, 873574951)]
        void DeleteChanged()
        {
        }

        /// <summary>
        /// Asks the manager to create, save and add a fresh component, so Manager must be set by
        /// the time this runs.
        /// </summary>
        [Landscape.Helper.ThreadedCollections.old.DependsOn((int)Props.Add)]
        public void AddChanged()
        {
            Manager.AddDetail();
        }

        void DepreciationData_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Numbers passed to OnChange and named in the PropID and DependsOn attributes; MySelf has
        /// no property of its own but is named, together with Delete, by DeleteChanged's DependsOn.
        /// </summary>
        public enum Props
        {
            MySelf = 873574944,
            Manager = 873574945,
            Name = 873574946,
            Component = 873574947,
            Percent = 873574948,
            Life = 873574949,
            Add = 873574950,
            Delete = 873574951,
            IsDefault = 873574952,
            ShowDelete = 873574953,
        }
    }
}

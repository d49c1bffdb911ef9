/*
 * Binding wrapper pairing one inflation row with the InflationManager collection that holds it.
 * Data and Manager raise OnChange with their Props numbers, and DeleteTriggerChanged, tagged with
 * the DeleteTrigger number, deletes the row and drops the wrapper when DeleteTrigger turns true.
 */
using System.Collections.Generic;
using Landscape.Data;
using LandscapeHelper;

namespace Landscape.Business.Data
{
    public class Inflation
        : Landscape.Helper.ThreadedCollections.old.LightBindingSource
    {
        public Inflation(InflationManager manager, Landscape.Data.Inflation data)
        {
            this.Data = data;
            this.Manager = manager;
        }

        private InflationManager _Manager;

        [Landscape.Helper.ThreadedCollections.old.PropID(1)]
        public InflationManager Manager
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
                    (int)Landscape.Business.Data.Inflation.Props.Manager,
                    value
                );
            }
        }

        private Landscape.Data.Inflation _Data;

        [Landscape.Helper.ThreadedCollections.old.PropID(0)]
        public Landscape.Data.Inflation Data
        {
            get
            {
                return _Data;
            }

            set
            {
                if (_Data == value)
                    return;
                _Data = value;
                OnChange(
                    (int)Landscape.Business.Data.Inflation.Props.Data,
                    value
                );
            }
        }

        private bool _DeleteTrigger;

        [Landscape.Helper.ThreadedCollections.old.PropID(2)]
        public bool DeleteTrigger
        {
            get
            {
                return _DeleteTrigger;
            }

            set
            {
                if (_DeleteTrigger == value)
                    return;
                _DeleteTrigger = value;
                OnChange(
                    (int)Landscape.Business.Data.Inflation.Props.DeleteTrigger,
                    value
                );
            }
        }

        [Landscape.Helper.ThreadedCollections.old.DependsOn((int)Props.DeleteTrigger)]
        public void DeleteTriggerChanged()
        {
            // Only a change to true acts; setting it back to false does nothing. The steps run in
            // order: queue the delete on the shared Connection.Context, submit through the
            // manager's Save, then remove this wrapper from the manager's collection.
            if (DeleteTrigger)
            {
                Connection.Context.DeleteOnSubmit(this.Data);
                this.Manager.Save();
                this.Manager.Remove(this);
            }
        }

        /// <summary>
        /// Numbers used with OnChange, matching the PropID attributes on Data, Manager and
        /// DeleteTrigger.
        /// </summary>
        public enum Props
        {
            Data = 0,
            Manager = 1,
            DeleteTrigger = 2,
        }
    }
}

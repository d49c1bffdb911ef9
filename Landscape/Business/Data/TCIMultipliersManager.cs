/*
 * Loads multiplier groups and their multiplier rows into an observable collection kept sorted by
 * group Order, and writes them back as one SQL batch. Loading merges a group's database rows that
 * share a name and build category into one data row, where each row fills one cost group column
 * with its multiplier and ID. Any change to a group's Order re-sorts the collection and renumbers
 * every group in steps of 10. Removed groups are held until Save emits their deletes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Data;
using Landscape.Data;

namespace Landscape.Business.Data {
    public class TCIMultipliersManager : ObservableCollection<TCIMultiplierGroupsData> {
        /// <summary>
        /// Set while renumbering, so that Order changes made by the renumbering itself do not start
        /// another pass.
        /// </summary>
        bool sorting;
        /// <summary>
        /// Groups removed since the last Save; their delete SQL goes first in the next batch.
        /// </summary>
        List<TCIMultiplierGroupsData> _deletedItems = new List<TCIMultiplierGroupsData>();

        /// <summary>The build types (tmBuildCategory) of the rows loaded: those of each group split by build type.</summary>
        public string[] BuildTypes { get; private set; }

        public TCIMultipliersManager() {
            Initialise();
        }

        private void Initialise() {
            Dictionary<string, Dictionary<string, TCIMultiplierData>> catDictionary = new Dictionary<string, Dictionary<string, TCIMultiplierData>>();

            DataTable tGroup = Connection.GetDataTable(@"Select mgID, mgName, mgMultiselect, mgOrder from MultiplierGroups order by mgOrder;");
            DataTable tData = Connection.GetDataTable(@"Select tmID, tmGroup, tmName, tmBuildCategory, tmCostGroup, tmMultiplier, tmLineNumber, tmOrder from TCIMultipliers order by tmOrder,tmLineNumber;");
            // The distinct non-empty build categories of every loaded row, whatever its group,
            // sorted with the default string comparer.
            BuildTypes = tData.Rows.Cast<DataRow>().Select(r => r[3] as string).Where(b => !string.IsNullOrEmpty(b)).Distinct().OrderBy(b => b).ToArray();

            foreach (DataRow group in tGroup.Rows) {
                // The name lookup is rebuilt for each group, so rows with the same name in
                // different groups never merge.
                catDictionary.Clear();
                // Groups are created through AddNew, so each one gets the Order handler; its Order
                // is only assigned afterwards.
                var gr = this.AddNew("New Category");
                gr.ID = (Guid)group.ItemArray[0];
                gr.Name = (string)group.ItemArray[1];
                gr.Multiselect = (bool)group.ItemArray[2];
                gr.Order = (int)group.ItemArray[3];
                // Every data row is scanned once per group. The casts below need non-null ID,
                // group, name, multiplier and both order columns, and a null in any of them
                // throws.
                foreach (DataRow item in tData.Rows) {
                    if ((Guid)item.ItemArray[1] == gr.ID) {
                        string buildCategory = item.ItemArray[3] is DBNull ? "" : (string)item.ItemArray[3];
                        // This is set again for each matching row, so the group's final value
                        // comes from its last matching row in tmOrder, tmLineNumber order.
                        gr.SplitByBuildType = !string.IsNullOrEmpty(buildCategory);

                        TCIMultiplierGroupsDataChildren dataChild = null;
                        // A split row joins the child whose BuildType equals its category. If no
                        // child matches, or DataSingle is null, the row is skipped.
                        if (gr.SplitByBuildType) {
                            dataChild = gr.DataCollection.FirstOrDefault(i => i.BuildType == buildCategory);
                        }
                        else {
                            dataChild = gr.DataSingle;
                        }

                        if (dataChild != null) {
                            if (!catDictionary.ContainsKey(buildCategory)) {
                                catDictionary.Add(buildCategory, new Dictionary<string, TCIMultiplierData>());
                            }

                            var ID = (Guid)item.ItemArray[0];
                            var chargeCode = (string)item.ItemArray[2];
                            var costGroup = TCIMultiplier.GetCostGroupFromLetter(item.ItemArray[4] is DBNull ? (char?)null : ((string)item.ItemArray[4])[0]);
                            // Here order comes from tmLineNumber and rowOrder from tmOrder, by
                            // column position in the query.
                            var multi = (double)item.ItemArray[5];
                            var order = (int)item.ItemArray[6];
                            var rowOrder = (int)item.ItemArray[7];

                            TCIMultiplierData dRow = null;

                            // A repeated name in the same build category reuses the existing data
                            // row. For example, two rows named X whose cost groups map to A1 and
                            // B2 fill A1 and B2 of one data row.
                            if (catDictionary[buildCategory].ContainsKey(chargeCode)) {
                                dRow = catDictionary[buildCategory][chargeCode];
                            }
                            else {
                                dRow = dataChild.AddNew(chargeCode, order, rowOrder);
                                // add to the dictionary of charge codes for the relevant build category
                                catDictionary[buildCategory].Add(chargeCode, dRow);

                            }

                            // A bare letter fills its 1 column, so A and A1 both set A1. Any value
                            // not listed, null included, goes to All, and a later row for the same
                            // column overwrites an earlier one.
                            switch (costGroup) {
                                case "A":
                                case "A1": {
                                        dRow.A1 = multi;
                                        dRow.ID_A1 = ID;
                                        break;
                                    }
                                case "A2": {
                                        dRow.A2 = multi;
                                        dRow.ID_A2 = ID;
                                        break;
                                    }
                                case "A3": {
                                        dRow.A3 = multi;
                                        dRow.ID_A3 = ID;
                                        break;
                                    }
                                case "B":
                                case "B1": {
                                        dRow.B1 = multi;
                                        dRow.ID_B1 = ID;
                                        break;
                                    }
                                case "B2": {
                                        dRow.B2 = multi;
                                        dRow.ID_B2 = ID;
                                        break;
                                    }
                                case "B3": {
                                        dRow.B3 = multi;
                                        dRow.ID_B3 = ID;
                                        break;
                                    }
                                case "C":
                                case "C1": {
                                        dRow.C1 = multi;
                                        dRow.ID_C1 = ID;
                                        break;
                                    }
                                case "C2": {
                                        dRow.C2 = multi;
                                        dRow.ID_C2 = ID;
                                        break;
                                    }
                                case "C3": {
                                        dRow.C3 = multi;
                                        dRow.ID_C3 = ID;
                                        break;
                                    }
                                case "D":
                                case "D1": {
                                        dRow.D1 = multi;
                                        dRow.ID_D1 = ID;
                                        break;
                                    }
                                case "D2": {
                                        dRow.D2 = multi;
                                        dRow.ID_D2 = ID;
                                        break;
                                    }
                                case "D3": {
                                        dRow.D3 = multi;
                                        dRow.ID_D3 = ID;
                                        break;
                                    }
                                case "E":
                                case "E1": {
                                        dRow.E1 = multi;
                                        dRow.ID_E1 = ID;
                                        break;
                                    }
                                case "E2": {
                                        dRow.E2 = multi;
                                        dRow.ID_E2 = ID;
                                        break;
                                    }
                                case "E3": {
                                        dRow.E3 = multi;
                                        dRow.ID_E3 = ID;
                                        break;
                                    }
                                case "F":
                                case "F1": {
                                        dRow.F1 = multi;
                                        dRow.ID_F1 = ID;
                                        break;
                                    }
                                case "F2": {
                                        dRow.F2 = multi;
                                        dRow.ID_F2 = ID;
                                        break;
                                    }
                                case "F3": {
                                        dRow.F3 = multi;
                                        dRow.ID_F3 = ID;
                                        break;
                                    }
                                default: {
                                        dRow.All = multi;
                                        dRow.ID_All = ID;
                                    }
                                    break;
                            }

                        }

                    }
                }

            }

            refresh();

        }

        /// <summary>
        /// Emits deletes for removed groups first, then an update-or-insert for each current group
        /// followed by whatever that group's own Save returns, and runs the whole batch in one
        /// call. The deleted list is cleared only after the call returns, so a failing batch keeps
        /// it.
        /// </summary>
        public void Save() {

            StringBuilder sb = new StringBuilder();

            foreach (var i in _deletedItems) {
                sb.AppendLine(i.ToSql_Delete());
            }

            foreach (var g in this) {
                sb.AppendLine(g.ToSql_UpdateOrInsert());
                sb.AppendLine(g.Save());
            }

            Connection.ExecuteNonQuery(sb.ToString());
            _deletedItems.Clear();
        }


        public TCIMultiplierGroupsData AddNew(string name = "New Category") {
            var newReplace = new TCIMultiplierGroupsData(this) { Name = name };
            this.Add(newReplace);
            newReplace.PropertyChanged += Tci_PropertyChanged;
            refresh();
            return newReplace;
        }

        /// <summary>
        /// Acts only on Order changes: it sorts, then renumbers all groups 10, 20, 30 and so on in
        /// sorted order, so Orders 5, 30, 12 become 10, 30, 20. If setting Order raises this event
        /// again, the flag makes those nested calls return at once, and finally clears the flag
        /// even if a setter throws.
        /// </summary>
        private void Tci_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(TCIMultiplierGroupsData.Order)) {
                if (sorting) return;

                refresh();

                // resequence
                try {
                    sorting = true;
                    int count = 10;
                    // ToList snapshots the sorted sequence, so assigning Order inside the loop
                    // cannot change the order being walked.
                    foreach (var i in this.OrderBy((TCIMultiplierGroupsData data) => data.Order).ToList()) {
                        i.Order = count;
                        count += 10;
                    }
                }
                finally {
                    sorting = false;
                }
            }
        }

        /// <summary>
        /// The group leaves the collection at once but is deleted from the database only at the
        /// next Save.
        /// </summary>
        public void Delete(TCIMultiplierGroupsData item) {
            this.Remove(item);
            _deletedItems.Add(item);
            refresh();
        }

        /// <summary>
        /// Every current group is queued for deletion before the collection is cleared.
        /// </summary>
        public void DeleteAll() {
            foreach (var item in this) {
                _deletedItems.Add(item);
            }
            this.Clear();
            refresh();
        }

        /// <summary>
        /// Resolves to the Injector.Sort extension, so groups are rearranged by Move operations;
        /// List.Sort is not stable, so groups with equal Order may change places.
        /// </summary>
        private void refresh() {
            this.Sort((TCIMultiplierGroupsData a, TCIMultiplierGroupsData b) => { return a.Order.CompareTo(b.Order); });
        }
    }
}

/*
 * Opens an appraisal or consolidation in a ProVal window and turns it into a loaded business
 * object bound to the window title. Load first checks that every child of a consolidation still
 * has stored XML. It may promote a leftover snapshot to be the working copy, then replaces old
 * snapshots with a fresh one under SnapshotId. It batches the database updates in a per-thread
 * StringBuilder and runs them in one call before loading through LoadProValConsolidation or
 * LoadProValAppraisal. AppraisalId, SnapshotId, TreeNode and Appraisal are shared state that Load
 * sets for overriding windows.
 */
using Landscape.Plugin;
using Landscape.ProVal;
using ProValLS.BusinessRules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BL = DRABETRO.BL.Core;
using DB = Landscape.Data;
using Landscape.Data;
using DBHelper = Landscape.Data.Helper;
using System.Reflection;
using System.Windows.Data;


namespace ProValPlugin
{
    /// <summary>
    /// Base window that derived ProVal windows extend; the IProValWindow members are virtual and
    /// mostly no-ops here.
    /// </summary>
    public class ProValWindowBase : UserControl, IProValWindow
    {
        /// <summary>
        /// ThreadStatic fields get no per-thread initializer, so the property below creates the
        /// builder lazily on first use in each thread.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder _threadSafeStringBuilder;

        private static StringBuilder threadSafeStringBuilder
        {
            get
            {
                if (_threadSafeStringBuilder == null)
                {
                    _threadSafeStringBuilder = new StringBuilder();
                }
                return _threadSafeStringBuilder;
            }
        }

        /// <summary>
        /// Id of the appraisal actually opened; Load changes it when a snapshot is promoted.
        /// </summary>
        protected Guid AppraisalId;

        /// <summary>
        /// Id given to the snapshot created on load, and deleted again if the load fails.
        /// </summary>
        public Guid SnapshotId = Guid.NewGuid();

        /// <summary>
        /// Loads the ProVal Consolidation
        /// </summary>
        protected IProVal LoadProValConsolidation(DB.Appraisal appraisal, List<DB.ConsolidatedAppraisal> appraisals, Guid appID)
        {
            // Drops deleted children and passes the rest to the consolidation loader as editable
            // appraisals.
            var childAppraisals = appraisals.Where(app => !app.Appraisal.aDeleted).Select(app => (Interfaces.IEditableAppraisal)app.Appraisal).ToList();
            var consol = cConsolidation.Load(appraisal, childAppraisals, appID);
            consol.Tracker.AddNew(DateTime.Now, DB.Connection.CurrentUser.uName);
            // A blank or whitespace-only name is replaced with the default "Consolidation".
            if (string.IsNullOrWhiteSpace(consol.ConsolidationName.GetValue()))
            {
                consol.ConsolidationName.SetValue(@"Consolidation");
            }
            return consol;
        }

        /// <summary>
        /// Loads the ProVal Appraisal
        /// </summary>
        protected IProVal LoadProValAppraisal(Interfaces.IEditableAppraisal appraisal, Guid appID)
        {
            var readOnly = false;

            // Read-only checks run only when a calculator user name is set; otherwise the
            // appraisal opens editable.
            if (BL.CalculatorBase.CurrentUsername != null)
            {
                // A null answer from IsReadOnly counts as not read-only.
                readOnly = DB.Connection.CurrentUser.IsReadOnly(appraisal.aID).GetValueOrDefault();

                var p = appraisal.ParentIProject;

                // Walks up the parent projects and stops at the first one that is read-only for
                // the user, since one such ancestor is enough.
                while (!readOnly && p != null)
                {
                    readOnly |= DB.Connection.CurrentUser.IsReadOnly(p.pID).GetValueOrDefault();
                    p = p.ParentProject;
                }
            }

            var newAppraisal = cBusinessAppraisal.Load(appraisal, appID, true, readOnly);

            // Each valid unit is cast to CalculatorBase and fully recalculated; a unit of another
            // type would throw InvalidCastException.
            foreach (var unit in newAppraisal.ValidUnits)
            {
                ((BL.CalculatorBase)unit).RecalcAll(false);
            }
            // Records who opened the appraisal and when.
            newAppraisal.Tracker.AddNew(DateTime.Now, DB.Connection.CurrentUser.uName);
            return newAppraisal;
        }

        /// <summary>
        /// Loads the appraisal.
        /// </summary>
        public virtual IHaveAppraisal Load(Interfaces.IEditableAppraisal appraisal, bool loadSectionsOnStartup, TreeNode node, bool continueWhereLastLeftOff)
        {
            DB.Connection.Context.ConsolidatedAppraisals.SynchNow();
            // Children are consolidation links that point at this appraisal, excluding snapshot
            // copies and deleted appraisals.
            var childAppraisals = DB.Connection.Context.ConsolidatedAppraisals.Filter(ca => ca.caDestinationConsolidationID == appraisal.aID && !ca.Appraisal.aSnapshotOfAppraisalID.HasValue && !ca.Appraisal.aDeleted).ToList();

            if (appraisal.IsConsolidation)
            {
                List<string> appraisalCouldNotBeFoundList = new List<string>();
                // A child with no stored XML is collected by name so the user sees every one that
                // needs upgrading at once.
                foreach (var ca in childAppraisals)
                {
                    string xml = DB.Appraisal.GetAppraisalXml(ca.Appraisal.aID, false);
                    if (string.IsNullOrEmpty(xml))
                        appraisalCouldNotBeFoundList.Add(ca.Appraisal.aName);
                }
                if(appraisalCouldNotBeFoundList.Count > 0)
                {
                    // With children A and B the list reads "- A\r\n- B" after the heading line.
                    string text = string.Format("The following appraisals need to be upgraded first:\r\n- {0}", string.Join("\r\n- ", appraisalCouldNotBeFoundList.ToArray()));
                    LandscapeHelper.International.MessageBox.Show(text, "DRABETRO ProVal LS", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // Thrown before the main try block, so it reaches the caller instead of being
                    // turned into a null result.
                    throw new ApplicationException(text);
                }
            }

            // Timer test appraisals get a TimeReport window, stored on the appraisal so timings
            // can be reported to it.
            if (appraisal.IsTimerTestAppraisal && appraisal is DB.Appraisal)
            {
                var a = new TimeReport(appraisal.Name);
                a.Show();
                a.BringIntoView();

                (appraisal as DB.Appraisal).TimerWindow = a;
            }

            Mouse.OverrideCursor = Cursors.Wait;
            TreeNode = node as ProValTreeNode;
            IProVal val = null;
            try
            {
                // SQL collects every update statement for this load; it is cleared first because
                // the builder is reused by later calls on the same thread.
                var SQL = threadSafeStringBuilder;

                SQL.Clear();
                AppraisalId = appraisal.aID;

                // A live snapshot left from an earlier session is promoted unless the caller asked
                // to continue where it left off.
                if (DB.Connection.Context.Appraisals
                        .Any(a => a.aSnapshotOfAppraisalID == AppraisalId && !a.aDeleted)
                    && !continueWhereLastLeftOff)
                {
                    var snapshot = DB.Connection.Context.Appraisals.SingleEntity(a => a.aSnapshotOfAppraisalID == AppraisalId && !a.aDeleted);

                    // The snapshot becomes a standalone appraisal under the original name, while
                    // the original is marked deleted and inactive.
                    snapshot.aSnapshotOfAppraisalID = null;
                    snapshot.aName = appraisal.Name;

                    appraisal.aDeleted = true;
                    appraisal.aIsActive = false;

                    appraisal.ScriptUpdate(SQL);

                    DB.Connection.Context.DeleteAllSnapshotsByAppraisalID(AppraisalId);

                    // From here on the promoted snapshot is the appraisal being opened, and the
                    // tree node is repointed to it.
                    appraisal = snapshot;
                    AppraisalId = appraisal.aID;

                    if (TreeNode != null)
                    {
                        TreeNode.Tag = appraisal;
                        TreeNode.Appraisal = appraisal;
                        TreeNode.ID = appraisal.aID;
                    }
                }

                //386: Remove any existing Snapshots.
                DB.Connection.Context.DeleteAllSnapshotsByAppraisalID(AppraisalId);

                // Create a new Snapshot
                try
                {
                    // A failed snapshot is logged and the load goes on without it.
                    DB.Connection.Context.CreateSnapshot(AppraisalId, SnapshotId);
                    DB.Connection.Context.Appraisals.SynchNow();
                }
                catch (Exception ex)
                {
                    Converter.WriteToLog(() => ex.ToString());
                    // we will continue
                    LandscapeHelper.DebugOnlyBase.Break();
                }


                // Only appraisals not opened read-only lose their snapshot link.
                if (!appraisal.OpenInReadOnlyMode)
                {
                    appraisal.aSnapshotOfAppraisalID = null;
                }
                appraisal.aDeleted = false;
                appraisal.aIsActive = true;

                appraisal.ScriptUpdate(SQL);

                // Runs the batched updates in one call, including the original's deletion when a
                // snapshot was promoted.
                DB.Connection.ExecuteNonQuery(SQL.ToString(), false);

                try
                {
                    if (appraisal.IsConsolidation)
                        val = LoadProValConsolidation(appraisal as DB.Appraisal, childAppraisals, AppraisalId);
                    else
                    {
                        val = LoadProValAppraisal(appraisal, AppraisalId);
                        // Only plain appraisals are stored in Appraisal; consolidations leave it
                        // unchanged.
                        Appraisal = val as cBusinessAppraisal;
                    }

                    // Appraisals created from a template start with empty warning and error lists.
                    if (appraisal.IsCreatedFromTemplate)
                    {
                        val.WarningsCollection.Clear();
                        val.ErrorsCollection.Clear();
                    }
                }
                catch (ProValVersionTooOldException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    Converter.WriteToLog(() => ex.ToString());
                    LandscapeHelper.DebugOnlyBase.Break(ex);

                    // Rethrow a more meaningful exception for the users.
                    throw new ApplicationException("Error loading appraisal");
                }

                // Binds the title one way to Appraisal.Name of the loaded object.
                this.SetBinding(Landscape.ProVal.ProValWindow.TitleProperty, new Binding("Appraisal.Name")
                {
                    Source = val,
                    Mode = BindingMode.OneWay
                });
                var v = System.Reflection.Assembly.GetExecutingAssembly().FullName.Split(',')[1];
                val.VersionDescr.SetValue(v.Substring(v.IndexOf('=') + 1));

                // The base setter does nothing, so this only takes effect in windows that override
                // CurrentAppraisal.
                CurrentAppraisal = val;

                var lstPostMouseDownColors = new List<Brush>();

                lstPostMouseDownColors.Add(new LinearGradientBrush((Color)ColorConverter.ConvertFromString("#FFC0C0C0"), (Color)ColorConverter.ConvertFromString("#FFF8F8F8"), new Point(0.5, 0), new Point(0.5, 1)));
                lstPostMouseDownColors.Add(new LinearGradientBrush((Color)ColorConverter.ConvertFromString("#FFF8F8F8"), (Color)ColorConverter.ConvertFromString("#FFC0C0C0"), new Point(0.5, 0), new Point(0.5, 1)));
                lstPostMouseDownColors.Add(new LinearGradientBrush((Color)ColorConverter.ConvertFromString("#FFC0C0C0"), (Color)ColorConverter.ConvertFromString("#FFE8E8E8"), new Point(0.5, 0), new Point(0.5, 1)));


                // This binding to Appraisal.aName replaces the one set above, because SetBinding
                // on the same property overrides the earlier binding.
                this.SetBinding(ProValWindow.TitleProperty,
               new Binding()
               {
                   Path = new PropertyPath("Appraisal.aName"),
                   Source = val,
                   Mode = BindingMode.OneWay
               });

                // v now holds just the version number, and the same value is written to
                // VersionDescr again.
                v = v.Substring(v.IndexOf('=') + 1);
                val.VersionDescr.SetValue(v);

                CurrentAppraisal = val;

                return val;
            }
            catch (ProValVersionTooOldException ex)
            {
                Converter.WriteToLog(() => ex.ToString());
                LandscapeHelper.International.MessageBox.Show(
                    string.Format("ProVal LS version is too old. Current version is '{0}' and minimum required version is '{1}'.", ex.CurrentVersion, ex.MinimumVersion),
                    "DRABETRO ProVal LS", MessageBoxButton.OK, MessageBoxImage.Stop);
                LandscapeHelper.DebugOnlyBase.Break();
                return null;
            }
            catch (Exception ex)
            {
                LandscapeHelper.DebugOnly.Break(new DBHelper.AppraisalException(appraisal, ex, "An error occurred loading the appraisal"));
                if (SnapshotId != Guid.Empty)
                    DB.Connection.Context.DeleteAppraisal(SnapshotId, Guid.Empty);

                return null;
            }

        }

        #region IProValWindow Members
        public virtual Landscape.ProVal.ProValTreeNode TreeNode
        {
            get;
            set;
        }

        public virtual ProValLS.BusinessRules.IHaveAppraisal CurrentAppraisal
        {
            get
            {
                // Returns Appraisal, which stays unset after loading a consolidation unless a
                // derived window overrides this.
                return Appraisal;
            }
            set
            {
                // Overridden where necessary
            }
        }

        /// <summary>
        /// Returning true lets the tab close; overrides can return false to keep it open.
        /// </summary>
        public virtual bool CloseTab(MibeTo.ICloseButton close)
        {
            return true;
        }

        /// <summary>
        /// No key handling in the base window.
        /// </summary>
        public virtual void KeyDownCombination(Landscape.Plugin.KeyDownCombinations combination)
        {
            // Overridden where necessary
        }

        /// <summary>
        /// No section map in the base window.
        /// </summary>
        public virtual void ExpandSectionMap()
        {
            // Overridden where necessary
        }
        #endregion

        /// <summary>
        /// Gets or sets the current appraisal
        /// </summary>
        public virtual cBusinessAppraisal Appraisal
        {
            // Set by Load only for non-consolidation appraisals, as a cBusinessAppraisal.
            get;
            set;
        }
    }
}

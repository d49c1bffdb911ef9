/*
 * Shows one tenure's default settings as a leaf node that takes no drops and has no children. Its
 * data is the appraisal that cUnitType.TenureAppraisalIDs maps from the tenure ID. DeleteAll
 * deletes that appraisal, and Saving writes the edited header text to both its name and its first
 * unit type's dwelling description. Lock and Unlock manage SourceControl rows keyed by the node
 * ID, which comes from the tenure ID. The add, remove, copy and link handlers only write log
 * entries.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using Landscape.Data;
using Landscape.Business.Data;
using Landscape.Plugin;
using ProValLS.BusinessRules;
using LandscapeHelper;
using MibeTo;

namespace Landscape.ProVal
{
    /// <summary>
    /// DefaultTenureTreeNode represents the default for a single tenure.
    /// It holds the seeding information for that tenure.
    /// </summary>
    public class DefaultTenureTreeNode : ProValTreeNode, IDefault, IProValTenure
    {
        #region Constructors

        public DefaultTenureTreeNode(string name, TreeNode parent, cPreviewUnitType tenure, IPlugin plugin)
            : base(parent, name, tenure.ID.GetValue(),
                   plugin, (parent as TreeNode).ParentTree)
        {
            // Text is set directly because, unlike the consolidation node, no binding keeps it up
            // to date.
            this.Text = name;
            this.Tenure = tenure;
            this.Tag = tenure;

            if (this.NodeImage == null)
            {
                this.SetImage(Images.ImageTypes.UnitType);
            }

            // don't need the dummy child.
            Items.Remove(null);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Supplies the node ID, the display text (DwellingDescription) and the key into
        /// TenureAppraisalIDs; ToString and every log message read it.
        /// </summary>
        public cPreviewUnitType Tenure { get; set; }

        #endregion

        #region Overrides

        /// <summary>
        /// Populate the tree node
        /// </summary>
        /// <param name="loadChildren">refresh children?</param>
        public override void Populate(bool loadChildren)
        {
        }

        /// <summary>
        /// Is item below this one a valid drop target?
        /// </summary>
        /// <param name="node">item being dragged</param>
        /// <returns></returns>
        public override bool IsValidDropTarget(DRABETROTreeViewItem node)
        {
            // Nothing can be dropped onto a tenure default.
            return false;
        }

        public override void AddItem(DRABETROTreeViewItem node)
        {
            // Only logs; Parent.ToString() names the parent node in the message.
            Converter.WriteToLog(() => { return string.Format("DefaultTenure '{0}' has been added to '{1}' project by '{2}'",
                   Tenure.DwellingDescription.GetValue(), Parent.ToString(), Connection.CurrentUser.uName); });
        }
  
        public override bool RemoveItem(DRABETROTreeViewItem nodeToRemove, DRABETROTreeViewItem newParent)
        {
            Converter.WriteToLog(() => { return string.Format("DefaultTenure '{0}' has been removed from '{1}' project by '{2}'",
                   Tenure.DwellingDescription.GetValue(), Parent.ToString(), Connection.CurrentUser.uName); });

            return true;
        }
        public override void CopyItem(DRABETROTreeViewItem node)
        {
            Converter.WriteToLog(() => { return string.Format("DefaultTenure '{0}' has been copied to '{1}' project by '{2}'",
                   Tenure.DwellingDescription.GetValue(), Parent.ToString(), Connection.CurrentUser.uName); });
        }
        public override void LinkItem(DRABETROTreeViewItem node)
        {
            Converter.WriteToLog(() => { return string.Format("DefaultTenure '{0}' has been linked to '{1}' project by '{2}'",
                   Tenure.DwellingDescription.GetValue(), Parent.ToString(), Connection.CurrentUser.uName); });
        }


        public override void Populate(List<cUnitType> list)
        {
        }

        /// <summary>
        /// Uses the Property image rather than the UnitType image that the constructor sets. The
        /// lock overlay takes precedence over the link overlay, and with neither flag both overlays
        /// are cleared.
        /// </summary>
        public override void SetImage()
        {
            base.SetImage(Images.ImageTypes.Property);

            if (Node_IsLock)
            {
                NodeStateImage = Images.VisualBrushes.CreateBorder(Images.ImageTypes.Lock, false);
                NodeStateImageSelected = Images.VisualBrushes.CreateBorder(Images.ImageTypes.Lock, true);
            }
            else if (Node_IsLink)
            {
                NodeStateImage = Images.VisualBrushes.CreateBorder(Images.ImageTypes.Link, false);
                NodeStateImageSelected = Images.VisualBrushes.CreateBorder(Images.ImageTypes.Link, true);
            }
            else
            {
                NodeStateImage = null;
                NodeStateImageSelected = null;
            }
        }

        /// <summary>
        /// A read-only node only reports to the status bar and returns false. Otherwise the delete
        /// is logged with no project ID, the appraisal mapped from the tenure ID is deleted, the
        /// change is submitted and true is returned.
        /// </summary>
        public override bool DeleteAll()
        {
            if (Node_IsReadOnly)
            {
                ErrorPanel ep = new ErrorPanel()
                {
                    Header = SelleRia.International.LocalisedWithComment("This default is read only.", "Status bar"),
                    Content = new TextBlock() { Text = Tag.ToString() }
                };
                base.Plugin.Container.AddStatus(ep);

                return false;
            }

            Connection.Log(null, ActionType.Delete, Tenure.DwellingDescription.GetValue(),
                string.Format("{0} deleted {1}", Connection.CurrentUser.uLogOnName,
                Tenure.DwellingDescription.GetValue()));

            Appraisals.DeleteAppraisal(Connection.Context, cUnitType.TenureAppraisalIDs[Tenure.ID]);

            // force submit.
            Connection.SubmitChanges(Connection.Context, false);

            return true;
        }

        /// <summary>
        /// Uses the node ID, which came from the tenure, as the data ID of the lock row. A row is
        /// created only when that ID is not locked and the user holds no row for it. Once
        /// permission passes, the node is always marked locked.
        /// </summary>
        public override void Lock()
        {
            if (!Landscape.Plugin.Permissions.CanLock(this, Connection.CurrentUser.uID))
            {
                return;
            }

            if (!Connection.Context.IsLocked(base.ID))
            {
                if (Connection.Context.SourceControls.SingleEntity(s => s.scUserID == Connection.CurrentUser.uID
                    && s.scDataID == ID) == null)
                {
                    SourceControl.Create(Connection.CurrentUser, base.ID, DateTime.Now, true, Connection.Context);
                    Connection.SubmitChanges(Connection.Context, false);
                }
            }

            Node_IsLock = true;

            Converter.WriteToLog(() => { return string.Format("DefaultTenure '{0}' has been locked in '{1}' project by '{2}'",
               Tenure.DwellingDescription.GetValue(), Parent.ToString(), Connection.CurrentUser.uName); });
        }
        /// <summary>
        /// Deletes the user's own rows always, and other users' rows only with CanUnlockOther. If
        /// any other user's row is kept, the node stays marked locked. The submit runs even when
        /// nothing was queued.
        /// </summary>
        public override void Unlock()
        {
            if (!Landscape.Plugin.Permissions.CanLock(this, Connection.CurrentUser.uID))
            {
                return;
            }

            bool allUnlocked = true;

            foreach (SourceControl src in Connection.Context.SourceControls.Filter(s => s.scDataID == ID))
            {
                if (src.scUserID != Connection.CurrentUser.uID)
                {
                    if (!Landscape.Plugin.Permissions.CanUnlockOther(Connection.CurrentUser.uID))
                    {
                        allUnlocked = false;
                    }
                    else
                    {
                        Connection.Context.DeleteOnSubmit(src);
                    }
                }
                else
                {
                    Connection.Context.DeleteOnSubmit(src);
                }
            }

            Connection.SubmitChanges(Connection.Context, false);

            if (allUnlocked)
            {
                Node_IsLock = false;
            }

            Converter.WriteToLog(() => { return string.Format("DefaultTenure '{0}' has been unlocked in '{1}' project by '{2}'",
               Tenure.DwellingDescription.GetValue(), Parent.ToString(), Connection.CurrentUser.uName); });
        }

        /// <summary>
        /// Uses the edited header text as the new name. It sets aName on the mapped appraisal, then
        /// loads that appraisal's business data, sets the first unit type's DwellingDescription and
        /// saves it. ToString therefore returns the new text. The using block disposes the loaded
        /// data once Save is done, and the final submit sends the aName change.
        /// </summary>
        internal override void Saving()
        {
            string text = (Header as TreeNodeHeader).HeaderText;

            Guid appID = cUnitType.TenureAppraisalIDs[Tenure.ID];

            Appraisal app = Connection.Context.Appraisals.FirstOrDefault(entity => entity.aID == appID);

            app.aName = text;

            using (cBusinessAppraisal ba = cBusinessAppraisal.Load(app, appID, false, false))
            {
                 ba.UnitTypes[0].DwellingDescription.SetValue(text);
                 ba.Save();
            }

            Connection.SubmitChanges(Connection.Context, false);
        }

        /// <summary>
        /// Shows the tenure's dwelling description, or the base text when no tenure is set.
        /// </summary>
        public override string ToString()
        {
            if (Tenure != null)
            {
                return Tenure.DwellingDescription.GetValue();
            }

            return base.ToString();
        }

        #endregion
    }
}

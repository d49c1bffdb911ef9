/*
 * Shows one tenure of an appraisal as a leaf node in the plugin tree, with its text bound two-way
 * to the tenure's DwellingDescription. It never has children, is not a drop target and refuses
 * deletion. Its add, remove, copy, link, lock and unlock overrides only write audit lines naming
 * the tenure, the appraisal and the current user. Its icon is the tenure icon, with a lock or link
 * overlay.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Images;
using LandscapeHelper;
using Landscape.Data;
using Landscape.Plugin;
using ProValPlugin;
using International = LandscapeHelper.International;
using LandscapeHelper.APIs.ExcelWorkBook;
using ProValLS.BusinessRules;

namespace Landscape.ProVal
{
    public class TenureTreeNode : ProValTreeNode, IProValTenure
    {
        /// <summary>
        /// The parent is cast to MibeTo.DRABETROTreeViewItem for its ParentTree, and the initial
        /// text and id are read through GetValue on the tenure's fields.
        /// </summary>
        public TenureTreeNode(TreeNode parent, cPreviewUnitType tenure, IPlugin plugin)
            : base(parent, tenure.DwellingDescription.GetValue(), tenure.ID.GetValue(), plugin, ((MibeTo.DRABETROTreeViewItem)parent).ParentTree)
        {
            SetBinding(TextProperty, ProValPlugin.BindingHelper.CreateBinding("DwellingDescription", tenure, BindingMode.TwoWay));
            this.Tenure = tenure;
            Tag = tenure;
            if (NodeImage == null)
                SetImage(ImageTypes.Tenure16);
        }
        /// <summary>
        /// Set after the binding is created; ToString and every log line read the description from
        /// it.
        /// </summary>
        public cPreviewUnitType Tenure { get; set; }
        public override void Populate(bool loadChildren)
        {
            // no child nodes
        }
        public override bool IsValidDropTarget(MibeTo.DRABETROTreeViewItem node)
        {
            return false;
        }
        public override void AddItem(MibeTo.DRABETROTreeViewItem node)
        {
            Converter.WriteToLog(() => $"Tenure '{Tenure.DwellingDescription.GetValue()}' has been linked to '{Appraisal.Name}' appraisal by '{Connection.CurrentUser.uName}'");
        }

        public override bool RemoveItem(MibeTo.DRABETROTreeViewItem nodeToRemove, MibeTo.DRABETROTreeViewItem newParent)
        {
            Converter.WriteToLog(() => $"Tenure '{Tenure.DwellingDescription.GetValue()}' has been removed from '{Appraisal.Name}' appraisal by '{Connection.CurrentUser.uName}'");
            return true;
        }

        public override void CopyItem(MibeTo.DRABETROTreeViewItem node)
        {
            Converter.WriteToLog(() => $"Tenure '{Tenure.DwellingDescription.GetValue()}' has been copied to '{Appraisal.Name}' appraisal by '{Connection.CurrentUser.uName}'");
        }

        public override void LinkItem(MibeTo.DRABETROTreeViewItem node)
        {
            Converter.WriteToLog(() => $"Tenure '{Tenure.DwellingDescription.GetValue()}' has been linked to '{Appraisal.Name}' appraisal by '{Connection.CurrentUser.uName}'");
        }
        /// <summary>
        /// Follows the same overlay rule as the appraisal node: a lock takes precedence over a
        /// link, and when neither applies, both overlay brushes are cleared.
        /// </summary>
        public override void SetImage()
        {
            SetImage(ImageTypes.Tenure16);
            if (Node_IsLock)
            {
                NodeStateImage = VisualBrushes.CreateBorder(ImageTypes.Lock16, false);
                NodeStateImageSelected = VisualBrushes.CreateBorder(ImageTypes.Lock16, true);
            }
            else
            if (Node_IsLink)
            {
                NodeStateImage = VisualBrushes.CreateBorder(ImageTypes.Link16, false);
                NodeStateImageSelected = VisualBrushes.CreateBorder(ImageTypes.Link16, true);
            }
            else
            {
                NodeStateImage = null;
                NodeStateImageSelected = null;
            }
        }
        /// <summary>
        /// Always returns false, so a delete request never removes a tenure.
        /// </summary>
        public override bool DeleteAll()
        {
            // Tenures can not be deleted
            DebugOnlyBase.Break();
            return false;
        }
        /// <summary>
        /// Locking and unlocking a tenure change no state; each only writes a log line.
        /// </summary>
        public override void Lock()
        {
            Converter.WriteToLog(() => $"Tenure '{Tenure.DwellingDescription.GetValue()}' has been locked in '{Appraisal.Name}' appraisal by '{Connection.CurrentUser.uName}'");
        }
        public override void Unlock()
        {
            Converter.WriteToLog(() => $"Tenure '{Tenure.DwellingDescription.GetValue()}' has been unlocked in '{Appraisal.Name}' appraisal by '{Connection.CurrentUser.uName}'");
        }
        /// <summary>
        /// Falls back to the base text when the tenure or its description is null.
        /// </summary>
        public override string ToString()
        {
            if (Tenure != null && Tenure.DwellingDescription != null)
                return Tenure.DwellingDescription.GetValue();
            else
                return base.ToString();
        }
    }
}

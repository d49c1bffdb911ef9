using System;
using Landscape.Data;
using LandscapeData = Landscape.Data;
using MibeTo;
using System.Windows.Controls;
using LandscapeBusinessData = Landscape.Business.Data;
using ThreadedCollections = Landscape.Helper.ThreadedCollections;
using System.Windows;

namespace Landscape
{
    /// <summary>
    /// An option of a list: the byte ID it stands for and the text shown for it.
    /// </summary>
    public class OptionDisplay
    {
        public OptionDisplay(byte id, string display)
        {
            this.ID = id;
            this.Display = display;
        }

        public byte ID { get; set; }
        public string Display { get; set; }
    }

    /// <summary>
    /// A tree node for one appraisal section. A null section gives the "Sections" top node.
    /// </summary>
    public class SectionTreeNode : DRABETROTreeViewItem
    {
        public SectionTreeNode(DRABETROTreeViewItem parent, LandscapeData.AppraisalSection section, DRABETROTreeView tree)
            : base(tree)
        {
            this.AllowDragAndDrop = true;
            this.AllowDrop = true;

            // A null section keeps this header and gets no placeholder item, so it never shows as
            // expandable.
            var header = "Sections";

            if (section != null)
            {
                header = section.LocalisedName;

                // We add an empty item temporarily so that the node displays
                // as expandable - if we didn't do this then it wouldn't appear
                // as expandable even if it has child nodes (because the child
                // nodes aren't populated at this point)
                // When we populate we remove the empty item
                Items.Add(null);
            }

            Header = new TextBlock
                {
                    Text = header,
                };

            this.Section = section;

            // Tag holds the same section as Section.
            Tag = section;
        }

        public LandscapeData.AppraisalSection Section { get; set; }

        /// <summary>
        /// Populates the tree node with its child elements and subfolders
        /// </summary>
        public override void Populate(bool loadChildren)
        {
            // Each call rebuilds the children from the context, so repeated calls do not duplicate
            // nodes.
            try
            {
                // Empty the dummy item
                Items.Clear();

                if (Section != null)
                {
                    // Get all sections with a parent section id of this section
                    var sections = LandscapeData.Connection.Context.AppraisalSections.Filter(s => s.asParentID == Section.asID);

                    foreach (var section in sections)
                    {
                        CreateSection(section, this);
                    }

                    IsNodeLoaded = true;
                }
                else
                {
                    Converter.WriteToLog(() => "Section is null.");
                }
            }
            catch (Exception)
            {
                LandscapeHelper.DebugOnlyBase.Break();

                this.Reset();
            }
        }

        private void CreateSection(LandscapeData.AppraisalSection section, DRABETROTreeViewItem node)
        {
            // The child node joins the same tree as its parent.
            var n = new SectionTreeNode(node, section, node.ParentTree);

            node.Items.Add(n);
        }

        /// <summary>
        /// Nothing can be dropped onto a section node, and the drag-and-drop members below change
        /// nothing.
        /// </summary>
        public override bool IsValidDropTarget(DRABETROTreeViewItem node)
        {
            return false;
        }

        public override void AddItem(DRABETROTreeViewItem node)
        {
        }

        /// <summary>
        /// Reports success without changing anything.
        /// </summary>
        public override bool RemoveItem(DRABETROTreeViewItem nodeToRemove, DRABETROTreeViewItem newParent)
        {
            return true;
        }

        public override void CopyItem(DRABETROTreeViewItem node)
        {
        }

        public override void LinkItem(DRABETROTreeViewItem node)
        {
        }

        public override bool DeleteAll()
        {
            return false;
        }
    }
}

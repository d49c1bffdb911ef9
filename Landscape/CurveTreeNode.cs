/*
 * Shows one curve as a leaf item in a tree view. The constructor builds a header text block whose
 * text follows the curve's name and whose colour follows the node's selection state, and it keeps
 * the curve, its manager and the parent item on the node. Populating only clears the children, and
 * the drag-and-drop overrides accept no drops and move nothing.
 */
namespace Landscape
{
    using Landscape.Business.Data;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using MibeTo;
    using LandscapeHelper;
    using Landscape.Data;
    using MibeTo.Converters;

    /// <summary>
    /// CurveTreeNode.cs
    /// </summary>
    public class CurveTreeNode : DRABETROTreeViewItem
    {
        /// <summary>
        /// Initializes a new instance of the CurveTreeNode class.
        /// </summary>
        public CurveTreeNode(DRABETROTreeViewItem parent, Curve curve, CurvesManager manager, DRABETROTreeView tree)
            : base(tree)
        {
            this.Manager = manager;
            this.ParentItem = parent;
            
            TextBlock t = new TextBlock
            {
                Margin = new Thickness(5, 0, 0, 0)
            };
            // Foreground is bound to this node's own IsSelected, so the converter recolours the
            // name each time the node is selected or deselected.
            t.SetBinding(TextBlock.ForegroundProperty, new Binding
            {
                Path = new PropertyPath("IsSelected"),
                Source = this,
                Mode = BindingMode.OneWay,
                Converter = new ForegroundConverter()
            });
            // One-way binding: a change to the curve's name shows in the tree, but the text block
            // never writes back to the curve.
            t.SetBinding(TextBlock.TextProperty, new Binding
            {
                Path = new PropertyPath("cName"),
                Source = curve,
                Mode = BindingMode.OneWay
            });
            this.Header = t;

            this.Curve = curve;
            // Tag also holds the curve, so code that only sees the base tree item can still reach
            // it through Tag.
            this.Tag = curve;
        }


        #region Properties
        public Curve Curve
        {
            get;
            set;
        }

        public CurvesManager Manager
        {
            get;
            set;
        }

        public DRABETROTreeViewItem ParentItem
        {
            get;
            set;
        }
        #endregion

        public override void Populate(bool loadChildren)
        {
            try
            {
                // A curve node has no children, so populating just empties the item list and marks
                // the node as loaded.
                this.Items.Clear();
                this.IsNodeLoaded = true;
            }
            catch (Exception)
            {
                // On failure the node is reset rather than left half-populated.
                DebugOnlyBase.Break();
                this.Reset();
            }
        }

       private void CreateCurve(Curve curve, DRABETROTreeViewItem node)
       {
           CurveTreeNode curveNodeItem = new CurveTreeNode(node, curve, this.Manager, node.ParentTree);
           node.Items.Add(curveNodeItem);
       }

       #region DragDrop Interface Implemets: 
       public override bool IsValidDropTarget(DRABETROTreeViewItem node)
       {
           // Curve nodes never accept a drop. RemoveItem and DeleteAll below report success
           // without changing anything.
           return false;
       }

       public override void AddItem(DRABETROTreeViewItem node)
       {
    
       }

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
           return true;
       }
       #endregion DragDrop Interface Implemets

       /// <summary>
       /// Overrides the tree item's ToString method to provide something better than the type name in the treeview.
       /// </summary>
       public override string ToString()
       {
           return this.Curve.ToString();
       }
    }
}

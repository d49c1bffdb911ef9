/*
 * Edits cost spreading curves: a tree lists the stored curves, and selecting one loads its points
 * into a curve editing control. Each point is wrapped with its ID and entity, so the control's
 * add, delete and move events can be mapped back to the manager that owns the curve and point
 * rows. Add and delete rebuild the control from the manager's list, while a move writes straight
 * into the point entity. Close calls CommitChanges on the manager. The Manager and CurrentNode
 * dependency properties forward their changes through the PropertyChanged event.
 */
namespace Landscape
{
    using Landscape.Business.Data;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Xml.Linq;
    using MibeTo;
    using SelleRia;
    using LandscapeHelper;
    using Landscape.Data;
    using Landscape.Plugin;
    using System.Windows.Documents;

    /// <summary>
    /// PPCurves.xaml.cs
    /// </summary>
    public partial class PPCurves : UserControl, IClose
    {
        #region Dependancy Properties

        /// <summary>
        /// The change callback forwards Manager changes to PropertyChanged. Initialise sets this
        /// property in the constructor.
        /// </summary>
        public static readonly DependencyProperty ManagerProperty =
            DependencyProperty.Register(
                "Manager",
                typeof(CurvesManager),
                typeof(PPCurves),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnManagerChanged));

        public static readonly DependencyProperty CurrentNodeProperty =
            DependencyProperty.Register(
            "CurrentNode",
            typeof(CurveTreeNode),
            typeof(PPCurves),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnCurrentNodeChanged));

        #endregion  Dependancy Properties

        /// <summary>
        /// Initializes a new instance of the PPCurves class.
        /// </summary>
        public PPCurves()
            : base()
        {
            // InitializeComponent must run first: Initialise fills tvCurves, which exists only
            // after the XAML content is loaded.
            this.InitializeComponent();

            this.Initialise();

            this.curveControl.PathStroke = Brushes.Green;
            this.curveControl.PathStrokeThickness = 2;
            this.curveControl.EllipseFill = Brushes.White;
            this.curveControl.EllipseStroke = Brushes.Red;
            this.curveControl.EllipseStrokeThickness = 3;
            this.curveControl.XAxisDivisions = 4;
            this.curveControl.YAxisDivisions = 4;
            this.curveControl.ShowGridLines = true;
            this.curveControl.MaxNumberPoints = 3;

            this.curveControl.CollectionChanged += this.curveControl_CollectionChanged;
            this.curveControl.AddNewPointEvent += this.curveControl_AddNewPointEvent;
            this.curveControl.DeletePointEvent += this.curveControl_DeletePointEvent;
            this.curveControl.PointChangedEvent += this.curveControl_PointChangedEvent;
            this.curveControl.SizeChanged += this.curveControl_SizeChanged;
        }

        private void tvCurves_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The cast yields null for any item that is not a CurveTreeNode, and CurrentNode is
            // cleared in that case before the method returns.
            this.CurrentNode = e.NewValue as CurveTreeNode;
            // Casting to object makes this a plain reference check, bypassing any overloaded == on
            // the node type.
            if ((object)this.CurrentNode == null)
            {
                return;
            }

            var cpList = this.Manager.getListPointsByCurve(this.CurrentNode.Curve);
            var l = new List<PointHelper>();
            foreach (var cp in cpList)
            {
                // Each PointHelper carries the point's ID, its entity and its stored coordinates,
                // so the control's events can report IDs back to the manager.
                l.Add(new PointHelper(cp.cpID, cp, new Point(cp.cpXCoordinate, cp.cpYCoordinate)));
            }

            // A curve with no stored points is seeded with two points, (0,0) and (1,0), created
            // through the manager, so the control never starts empty.
            if (l.Count <= 0)
            {
                var cpDef1 = this.Manager.CreateCurvePoint(this.CurrentNode.Curve, new Point(0, 0));
                l.Add(new PointHelper(cpDef1.cpID, cpDef1, new Point(cpDef1.cpXCoordinate, cpDef1.cpYCoordinate)));

                var cpDef2 = this.Manager.CreateCurvePoint(this.CurrentNode.Curve, new Point(1, 0));
                l.Add(new PointHelper(cpDef2.cpID, cpDef2, new Point(cpDef2.cpXCoordinate, cpDef2.cpYCoordinate)));
            }

            // Only user-defined curves can be edited; other curves are shown read-only.
            this.curveControl.IsReadOnly = !this.CurrentNode.Curve.cUserDefined;
            this.curveControl.Initialise(l);
        }

        private void curveControl_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var o in e.NewItems)
                {
                    if (o is BezierPoint)
                    {
                        BezierPoint csObj = (BezierPoint)o;
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (var o in e.OldItems)
                {
                    if (o is BezierPoint)
                    {
                        BezierPoint csObj = (BezierPoint)o;
                    }
                }
            }
        }

        private void curveControl_AddNewPointEvent(object sender, PointEventArgs e)
        {
            // The existing points are read before the new one is created, and the new point is
            // then appended at the end of the list passed to Initialise.
            var cpList = this.Manager.getListPointsByCurve(this.CurrentNode.Curve);
            var l = new List<PointHelper>();
            foreach (var cp in cpList)
            {
                l.Add(new PointHelper(cp.cpID, cp, new Point(cp.cpXCoordinate, cp.cpYCoordinate)));
            }

            var cpDef1 = this.Manager.CreateCurvePoint(this.CurrentNode.Curve, e.Point);
            l.Add(new PointHelper(cpDef1.cpID, cpDef1, new Point(cpDef1.cpXCoordinate, cpDef1.cpYCoordinate)));
            this.curveControl.Initialise(l);
        }

        private void curveControl_DeletePointEvent(object sender, PointEventArgs e)
        {
            this.Manager.DeleteCurvePoint(e.PointID);
            var cpList = this.Manager.getListPointsByCurve(this.CurrentNode.Curve);
            var l = new List<PointHelper>();
            foreach (var cp in cpList)
            {
                // The deleted ID is skipped in the reloaded list, so the control does not show
                // that point even if the manager still returns it.
                if (e.PointID != cp.cpID)
                {
                    l.Add(new PointHelper(cp.cpID, cp, new Point(cp.cpXCoordinate, cp.cpYCoordinate)));    
                }
            }
            this.curveControl.Initialise(l);
        }

        private void curveControl_PointChangedEvent(object sender, PointEventArgs e)
        {
            // A move only updates the point entity's coordinates in place. The control is not
            // rebuilt, and the change reaches storage through the CommitChanges call in Close.
            var cp = this.Manager.GetCurvePoint(e.PointID);
            cp.cpXCoordinate = e.Point.X;
            cp.cpYCoordinate = e.Point.Y;
        }

        private void curveControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resizing rebuilds the control from the stored points; with no curve selected there
            // is nothing to draw. Unlike selection, an empty curve is not seeded here.
            if ((object)this.CurrentNode == null)
            {
                return;
            }

            var cpList = this.Manager.getListPointsByCurve(this.CurrentNode.Curve);
            var l = new List<PointHelper>();
            foreach (var cp in cpList)
            {
                l.Add(new PointHelper(cp.cpID, cp, new Point(cp.cpXCoordinate, cp.cpYCoordinate)));
            }

            this.curveControl.Initialise(l);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnAdd"));

            // The new curve gets a localised default name and is added as a root node with no
            // parent item.
            Curve c = this.Manager.CreateCurve(International.LocalisedWithComment("New Curve", "Default name for a new cost spreading curve"));
            this.tvCurves.Items.Add(new CurveTreeNode(null, c, this.Manager, this.tvCurves));
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.btnDelete clicked", this));

            if (this.CurrentNode == null)
            {
                return;
            }

            string title = International.LocalisedWithComment("Delete Curve", "Title for confirmation asking if the user wishes to delete a Curve.");
            string msg = International.LocalisedWithComment("Are you sure you want to remove this curve? This may affect appraisals that are using this curve.", "Confirmation asking if the user wishes to delete a Curve.");
            // The curve is deleted only if the user answers Yes; its node is then removed from the
            // tree's root items.
            System.Windows.Forms.DialogResult dr = LandscapeHelper.International.MessageBox.Show(msg, title, System.Windows.Forms.MessageBoxButtons.YesNo);
            if (dr == System.Windows.Forms.DialogResult.Yes)
            {
                this.Manager.DeleteCurve(this.CurrentNode.Curve);
                this.tvCurves.Items.Remove(this.CurrentNode);
            }
        }

        private void button_AcceptClick(object sender, EventArgs e)
        {
            this.Manager.DeleteCurve(this.CurrentNode.Curve);
            this.tvCurves.Items.Remove(this.CurrentNode);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnCancel"));

            Application.App.CloseCurrentTab(false);
        }

        #region Property Notification Handling
        public event DependencyPropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the dependency property's own change arguments. Both change
        /// callbacks below route through here.
        /// </summary>
        private void NotifyPropertyChanged(object o, DependencyPropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(o, e);
            }
        }

        #region Manager
        public CurvesManager Manager
        {
            get
            {
                return (CurvesManager)this.GetValue(ManagerProperty);
            }

            set
            {
                this.SetValue(ManagerProperty, value);
            }
        }

        private static void OnManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PPCurves)d).OnManagerChange(e);
        }

        public void OnManagerChange(DependencyPropertyChangedEventArgs e)
        {
            this.NotifyPropertyChanged(this, e);
        }
        #endregion

        #region CurrentNode
        public CurveTreeNode CurrentNode
        {
            get
            {
                return (CurveTreeNode)this.GetValue(CurrentNodeProperty);
            }

            set
            {
                this.SetValue(CurrentNodeProperty, value);
            }
        }

        private static void OnCurrentNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PPCurves)d).OnCurrentNodeChange(e);
        }

        public void OnCurrentNodeChange(DependencyPropertyChangedEventArgs e)
        {
            this.NotifyPropertyChanged(this, e);
        }
        #endregion

        #region INITIALISE
        private void Initialise()
        {
            // A fresh manager is created for this editor, and setting it raises the Manager change
            // callback.
            this.Manager = new CurvesManager();

            // Curves are listed alphabetically by name, and any curve whose name contains
            // "S-Curve" is left out of the tree.
            var q = this.Manager.Context.Curves.OrderBy(c => c.cName);

            if (q != null)
            {
                foreach (var f in q)
                {
                    if (!f.cName.Contains("S-Curve"))
                    {
                        this.tvCurves.Items.Add(new CurveTreeNode(null, f, this.Manager, this.tvCurves));
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// closing 
        /// </summary>
        public void Close()
        {
            // Commits the manager's pending curve and point changes, then tells the user that a
            // restart is needed.
            this.Manager.CommitChanges();
            LandscapeHelper.International.MessageBox.Show("ProVal LS must be re-started for the changes to take effect.");
        }
        #endregion Property Notification Handling
    }
}

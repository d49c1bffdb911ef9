/*
 * A cash-flow user control whose body width is recalculated from its own width, both header grids'
 * widths and a constant offset, and pushed into the cLightCashflowInfo model it is bound to.
 * Whenever the data context becomes such a model, the hidden-columns flag is bound one-way from
 * it. A left click walks up the visual tree from the clicked element until it finds a column or
 * item model, then raises CashflowItemChanged with that model's help text.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using ProValCashflow;
using MibeTo.Converters;
using MibeTo;
using System.Windows.Data;
using DRABETRO.BL.Core;
using System.Collections.Concurrent;
using LandscapeHelper;

namespace MibeTo
{
    /// <summary>
    /// Interaction logic for cLightCashflow.xaml
    /// </summary>
    public partial class cLightCashflow : UserControl
    {
        /// <summary>
        /// Default offset of 55, passed to MinusConverter2 as the fourth input of the body-width
        /// MultiBinding.
        /// </summary>
        public static readonly DependencyProperty ConstantOffsetProperty = DependencyProperty.Register("ConstantOffset", typeof(double), typeof(cLightCashflow), new UIPropertyMetadata(55.0));
        /// <summary>
        /// Holds 200 until the MultiBinding supplies a value; every later change is forwarded to
        /// the model by OnBodyWidthChanged.
        /// </summary>
        public static readonly DependencyProperty BodyWidthProperty = DependencyProperty.Register("BodyWidth", typeof(double), typeof(cLightCashflow), new FrameworkPropertyMetadata((double)200, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnBodyWidthChanged)));
        public static readonly DependencyProperty AreThereHiddenColumnsProperty = DependencyProperty.Register("AreThereHiddenColumns", typeof(bool), typeof(cLightCashflow), new UIPropertyMetadata(false));

        public event ItemChanged CashflowItemChanged;

        private void NotifyItemChanged(string helpText)
        {
            if (CashflowItemChanged != null)
                CashflowItemChanged(this, new ItemChangedEventArgs(helpText));
        }

        public cLightCashflow()
        {
            InitializeComponent();

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(LightCashflow_DataContextChanged);

            // Inputs are added in a fixed order (control width, left header width, right header
            // width, offset), and MinusConverter2 receives them in that order, so reordering
            // changes the result.
            MultiBinding mb = new MultiBinding();
            mb.Converter = new MinusConverter2();
            mb.Mode = BindingMode.OneWay;
            mb.Bindings.Add(new Binding { Path = new PropertyPath("ActualWidth"), Source = this, Mode = BindingMode.OneWay });
            mb.Bindings.Add(new Binding { Path = new PropertyPath("ActualWidth"), Source = LeftHeadersGrid, Mode = BindingMode.OneWay });
            mb.Bindings.Add(new Binding { Path = new PropertyPath("ActualWidth"), Source = RightHeadersGrid, Mode = BindingMode.OneWay });
            mb.Bindings.Add(new Binding { Path = new PropertyPath("ConstantOffset"), Source = this, Mode = BindingMode.OneWay });

            // Runs after InitializeComponent because LeftHeadersGrid and RightHeadersGrid are
            // created by it and would be null before.
            SetBinding(BodyWidthProperty, mb);
        }


        public double ConstantOffset
        {
            get { return (double)GetValue(ConstantOffsetProperty); }
            set { SetValue(ConstantOffsetProperty, value); }
        }

        public double BodyWidth
        {
            get { return (double)GetValue(BodyWidthProperty); }
            set { SetValue(BodyWidthProperty, value); }
        }

        private static void OnBodyWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((cLightCashflow)d).OnBodyWidthChange();
        }

        public void OnBodyWidthChange()
        {
            // Does nothing when there is no cLightCashflowInfo model or its BodyWidth is null, so
            // a width computed at that moment is not stored anywhere.
            cLightCashflowInfo model = DataContext as cLightCashflowInfo;
            if (model == null)
                return;

            if (model.BodyWidth != null)
                model.BodyWidth.SetValue(BodyWidth);
        }


        public bool AreThereHiddenColumns
        {
            get { return (bool)GetValue(AreThereHiddenColumnsProperty); }
            set { SetValue(AreThereHiddenColumnsProperty, value); }
        }


        void LightCashflow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            cLightCashflowInfo s = DataContext as cLightCashflowInfo;
            // Any other data context leaves the previous AreThereHiddenColumns binding in place.
            if (s == null)
                return;


            // Reads the flag through a nested Value.Value path on the model; the binding is
            // one-way, so setting the property on the control never writes back.
            SetBinding(AreThereHiddenColumnsProperty, new Binding { Path = new PropertyPath("AreThereHiddenColumns.Value.Value"), Source = s, Mode = BindingMode.OneWay });
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The event is raised on every click, with null help text when no column or item model
            // is found.
            NotifyItemChanged(GetHelpText(e.OriginalSource));
        }

        private string GetHelpText(object source)
        {
            // Stopping at this control keeps the search from climbing above it into the
            // surrounding window.
            if (source is cLightCashflow)
            {
                return null;
            }

            var fe = source as FrameworkElement;
            if (fe == null)
                return null;

            if (fe.DataContext is cLightCashflowColumnInfo)
            {
                return (fe.DataContext as cLightCashflowColumnInfo).HelpText.GetValue();
            }

            if (fe.DataContext is cLightCashflowItemInfo)
            {
                return (fe.DataContext as cLightCashflowItemInfo).HelpText.GetValue();
            }


            // Recurses on the visual parent; the first ancestor carrying a column or item model
            // wins, and recursion ends at this control or at a parent that is not a
            // FrameworkElement.
            return GetHelpText(VisualTreeHelperEx.GetParent(fe));
        }


    }
}

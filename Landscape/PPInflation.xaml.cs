/*
 * Lets the user edit inflation settings through an InflationManager built on the shared
 * Connection.Context, while FutureRate holds the assumed future inflation as a plain rate rather
 * than the stored multiplier. The constructor converts the stored multiplier into FutureRate, and
 * the add button asks the manager for a new entry. Close, called through IClose, converts the rate
 * back, saves the manager and warns that a restart is needed.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using MibeTo;
using LandscapeHelper;
using Landscape.Data;
using Landscape.Business.Data;
using Landscape.Plugin;
using System.Windows.Media.Animation;

namespace Landscape
{
    /// <summary>
    /// Code behind for the PPInflation.xaml
    /// </summary>
    public partial class PPInflation : UserControl, IClose
    {
        #region Public properties

        public static readonly DependencyProperty ManagerProperty = DependencyProperty.Register("Manager",
                                                                                                typeof(
                                                                                                    InflationManager),
                                                                                                typeof(PPInflation),
                                                                                                new UIPropertyMetadata(null));

        /// <summary>
        /// The 0.03 metadata default is replaced in the constructor by the value derived from
        /// Inflation.AssumedFutureInflation.
        /// </summary>
        public static readonly DependencyProperty FutureRateProperty = DependencyProperty.Register("FutureRate",
                                                                                                typeof(decimal),
                                                                                                typeof(PPInflation),
                                                                                                new PropertyMetadata(0.03m));

        public InflationManager Manager
        {
            get { return (InflationManager)GetValue(ManagerProperty); }
            set { SetValue(ManagerProperty, value); }
        }

        public decimal FutureRate
        {
            get { return (decimal)GetValue(FutureRateProperty); }
            set { SetValue(FutureRateProperty, value); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public PPInflation()
        {
            InitializeComponent();

            // The manager shares the application-wide context. The line after the comments turns
            // the stored double multiplier into a decimal rate, e.g. 1.03 becomes 1.03m - 1.0m =
            // 0.03m.
            Manager = new InflationManager(null, Connection.Context);

            //This is a double but I want a decimal
            //Convert it to a % - Add x1 % - then minus 1 to turn it into the rate
            FutureRate = (decimal)Landscape.Data.Inflation.AssumedFutureInflation - 1.0m;
        }

        #endregion

        #region Events

        /// <summary>
        /// Hammy button that closes
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The message is passed as a lambda, so the string is only formatted if the logger
            // invokes it.
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnCancel"));

            Application.App.CloseCurrentTab(false);
        }

        /// <summary>
        /// Add new date
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnAdd"));

            // New entries are created by the manager. They are persisted only when Close calls
            // Save.
            Manager.AddNew();
        }


        #endregion

        #region IClose Members

        public void Close()
        {
            // Reverses the constructor's conversion: a FutureRate of 0.03 is stored back as 0.03 +
            // 1.0 = 1.03. The static value is set before Save, and the message that follows says
            // the change applies only after a restart.
            Landscape.Data.Inflation.AssumedFutureInflation = (double)FutureRate + 1.0;
            Manager.Save();
            LandscapeHelper.International.MessageBox.Show("ProVal LS must be re-started for the changes to take effect.");
        }

        #endregion
    }
}

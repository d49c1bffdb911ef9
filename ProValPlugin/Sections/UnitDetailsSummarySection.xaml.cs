/*
 * A WPF section whose XAML is built in the constructor and which is then set up through
 * InitialiseSection. That method runs the base setup, writes fixed currency, percentage and number
 * format strings into dependency properties, and forces the GrossResFloorArea control read-only
 * when the business object is a cConsolidation. The format properties are null until
 * InitialiseSection runs, and because they are dependency properties WPF bindings can read them.
 */
using ProValLS.BusinessRules;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ProValPlugin.Sections
{
    public partial class UnitDetailsSummarySection : CustomSection
    {
        #region Dependency Properties

        public static readonly DependencyProperty CurrencyFormatProperty = DependencyProperty.Register(nameof(CurrencyFormat), typeof(string), typeof(UnitDetailsSummarySection), new UIPropertyMetadata());

        public string CurrencyFormat
        {
            get { return (string)GetValue(CurrencyFormatProperty); }
            set { SetValue(CurrencyFormatProperty, value); }
        }

        public static readonly DependencyProperty PercentageFormatProperty = DependencyProperty.Register(nameof(PercentageFormat), typeof(string), typeof(UnitDetailsSummarySection), new UIPropertyMetadata());

        public string PercentageFormat
        {
            get { return (string)GetValue(PercentageFormatProperty); }
            set { SetValue(PercentageFormatProperty, value); }
        }

        public static readonly DependencyProperty NumberFormatProperty = DependencyProperty.Register(nameof(NumberFormat), typeof(string), typeof(UnitDetailsSummarySection), new UIPropertyMetadata());

        public string NumberFormat
        {
            get { return (string)GetValue(NumberFormatProperty); }
            set { SetValue(NumberFormatProperty, value); }
        }


        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(nameof(Format), typeof(string), typeof(UnitDetailsSummarySection), new UIPropertyMetadata());

        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        /// <summary>
        /// Defaults to false; unlike the format properties, InitialiseSection gives it no value.
        /// </summary>
        public static readonly DependencyProperty IsGrossFloorAreaReadOnlyProperty = DependencyProperty.Register(
            nameof(IsGrossFloorAreaReadOnly), typeof (bool), typeof (UnitDetailsSummarySection), new UIPropertyMetadata(false));

        public bool IsGrossFloorAreaReadOnly
        {
            get { return (bool)GetValue(IsGrossFloorAreaReadOnlyProperty); }
            set { SetValue(IsGrossFloorAreaReadOnlyProperty, value); }
        }

        #endregion

        private const string SECTIONID = "5eee8b96-db16-4184-a062-9525763d6fed";

        /// <summary>
        /// Parses the constant into a new Guid on each read.
        /// </summary>
        public static Guid SectionID
        {
            get { return new Guid(SECTIONID); }
        }

        public override void InitialiseSection(IProVal proVal, Landscape.Data.AppraisalSection section)
        {
            base.InitialiseSection(proVal, section);

            // "c0" is the culture's currency format with no decimals, so 1234.4 shows as 1,234
            // with the currency symbol. The percent format multiplies by 100, so 0.125 shows as
            // 12.50 %. The number format shows 1234.5 as 1,234.50.
            CurrencyFormat = "c0";
            PercentageFormat = "#,0.00 %";
            NumberFormat = "#,0.00";

            // The type test uses the proVal passed in and runs after the base call; any other
            // IProVal leaves GrossResFloorArea untouched here.
            if (proVal is cConsolidation)
            {
                GrossResFloorArea.ForceReadOnly = true;
                GrossResFloorArea.IsReadOnly = true;
            }
        }

        public UnitDetailsSummarySection()
        {
            InitializeComponent();
        }

    }
}

/*
 * A WPF control for editing a list of year bands with rates, which keeps a one-line Synopsis
 * summary in step with that list. Setting LoanRates hooks the collection's change event. Each
 * collection change then hooks the year and value of every entry, and each of those edits
 * refreshes the Synopsis. UpdateLoanRates runs when the list box loads and after a year edit. It
 * renumbers the bands so each starts right after the previous one ends, clamps them to
 * Helper.MAX_LTCF_YEARS, then refreshes the summary and rebinds the list.
 */
using ProValLS.BusinessRules;
using SelleRia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

#nullable enable

namespace ProValPlugin.Sections
{

    public partial class APR : UserControl
    {
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(APR), new PropertyMetadata(false));
        public static readonly DependencyProperty LoanRatesProperty =
            DependencyProperty.Register
                ("LoanRates", typeof(ToYears), typeof(APR),
                 new FrameworkPropertyMetadata(null,
                 FrameworkPropertyMetadataOptions.None,
                 new PropertyChangedCallback(OnLoanRatesChanged)));  
        /// <summary>
        /// Until UpdateDescription first runs, the summary shows a localised default text.
        /// </summary>
        public static readonly DependencyProperty SynopsisProperty = DependencyProperty.Register("Synopsis", typeof(string), typeof(APR), new UIPropertyMetadata(SelleRia.International.LocalisedWithComment("Synopsis", "Summary")));

        public APR()
        {
            InitializeComponent();
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public ToYears? LoanRates
        {
            get { return (ToYears)GetValue(LoanRatesProperty); }
            set { SetValue(LoanRatesProperty, value); }
        }

        private static void OnLoanRatesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((APR)d).OnLoanRatesChange(e);
        }

        public void OnLoanRatesChange(DependencyPropertyChangedEventArgs e)
        {
            if (LoanRates != null)
            {
                // Only changes to the collection's contents reach the summary from here; setting
                // the property by itself does not refresh it.
                LoanRates.CollectionChanged += LoanRates_CollectionChanged;
            }
        }

        private void UpdateListBoxBinding()
        {
            // Clearing ItemsSource before binding again makes the list box re-read the collection,
            // so the renumbered years appear.
            lbLoanRates.ItemsSource = null;
            lbLoanRates.SetBinding(ItemsControl.ItemsSourceProperty, "LoanRates");
        }

        private void LoanRates_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (LoanRates == null) return;

            // Hooks both the year and the value of every entry, so editing either one refreshes
            // the Synopsis.
            foreach (ToYear l in LoanRates)
            {
                l.Year.Value!.PropertyChanged += lr_PropertyChanged;
                l.Value.Value!.PropertyChanged += lr_PropertyChanged;
            }

            UpdateDescription();
        }

        void lr_PropertyChanged(object? sender, PropertyChangedEventArgs? e)
        {
            UpdateDescription();
        }

        public string Synopsis
        {
            get { return (string)GetValue(SynopsisProperty); }
            set { SetValue(SynopsisProperty, value); }
        }

        public void UpdateLoanRates()
        {
            ToYear? prev = null;
            for (byte i = 0; i < LoanRates!.Count(); i++)
            {
                ToYear l = LoanRates[i];

                if (i == 0)
                {
                    // The first band always starts at year 1.
                    l.FromYear.SetValue(1);
                }
                else
                {
                    // Each later band starts one year after the previous band ends. For example,
                    // if a band ends at year 5, the next one starts at 6.
                    l.FromYear.SetValue((short)(prev!.Year.GetValue() + 1));
                }

                // A band that would start past the maximum is removed and the loop stops, so only
                // that one band is dropped on this pass.
                if (l.FromYear.GetValue() > Helper.MAX_LTCF_YEARS)
                {
                    LoanRates.RemoveAt(i);
                    break;
                }

                // A band's end is raised to at least its start. For example, a band starting at 6
                // with an end of 3 becomes 6 to 6.
                if (l.Year.GetValue() < l.FromYear.GetValue())
                {
                    l.Year.SetValue(l.FromYear.GetValue());
                }

                if (l.Year.GetValue() > Helper.MAX_LTCF_YEARS)
                {
                    l.Year.SetValue((short)Helper.MAX_LTCF_YEARS);
                }

                prev = l;
            }

            UpdateDescription();
            UpdateListBoxBinding();
        }

        private void ToYear_ValueChanged(object sender, MibeTo.ValueChangedEventArgs e)
        {
            // When the edited year was 100, the bands are renumbered first. The band at the
            // maximum year then takes the rate found for the year given by the new value, and the
            // bands are renumbered once more below.
            if (Converter.ConvertToDecimal(e.OldValue) == 100)
            {
                UpdateLoanRates();
                LoanRates!.SetValueForYear((short)Helper.MAX_LTCF_YEARS, LoanRates.GetValueForYear((int)Converter.ConvertToDecimal(e.NewValue).GetValueOrDefault()));
            }

            UpdateLoanRates();
        }

        private void UpdateDescription()
        {
            // An empty list shows "Not Set". One band shows its rate, so 0.05 gives "5.00%".
            // Several bands show the first and last rates, for example "5.00%...7.50%".
            if (LoanRates!.Count == 0)
            {
                Synopsis = "Not Set";
            }
            else if (LoanRates.Count == 1)
            {
                Synopsis = string.Format("{0:0.00%}", LoanRates.First().Value.GetValue());
            }
            else
            {
                Synopsis = string.Format("{0:0.00%}...{1:0.00%}", LoanRates.First().Value.GetValue(), LoanRates.Last().Value.GetValue());
            }
        }

        private void Value_ValueChanged(object sender, MibeTo.ValueChangedEventArgs e)
        {
            UpdateDescription();
        }

        private void ListBox_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateLoanRates();
        }
    }
}

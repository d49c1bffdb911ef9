/*
 * Code-behind for the loans view. The constructor fills two bindable lists with the display names
 * of the repayment methods and shows or hides the add-loan-source button based on a connection
 * setting; in the designer it binds a one-loan sample list instead. InitialiseSection binds
 * DataContext to the business appraisal's Loans and, for an appraisal opened read-only, marks each
 * loan read-only. The handlers add or delete loans, and on Ctrl+Enter they find the focused
 * element's loan and field name and pass both to CopyLoanProperty. The header row scrolls
 * horizontally with the list, and Dispose clears the static command and the bound properties
 * before the base disposal.
 */
using ProValLS.BusinessRules;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Landscape.Data;
using LandscapeHelper;
using MibeTo;
using DRABETRO.BL.Core;
using System.Windows.Controls.Primitives;
using LandscapeHelper.Localization;
using ProValPlugin.Sections;

namespace ProValPlugin
{
    /// <summary>
    /// Interaction logic for LoansSection.xaml
    /// </summary>
    public partial class LoansSection : CustomSection
    {
        const string SECTIONID = "2E4F8B3B-85FD-49BD-903F-1DAEA65E70A7";

        private static LanguageConverter languageConverter = new LanguageConverter(null, null, null);

        public LoansSection()
        {
            // InitializeComponent must run first because Initialise sets the visibility of
            // PART_AddNewLoanSource, which the XAML creates.
            InitializeComponent();

            Initialise();

            // The sample list holds a single green-coloured loan so that the designer can render
            // the loan template.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                cLoans l = new cLoans(null, 0);
                l.Add(new cLoan(null, 0) { Colour = new Bindable<System.Windows.Media.Brush>(null, 0) { Value = Brushes.Green } });
                DataContext = l;
            }

        }

        public override bool DisableScrollBar()
        {
            return true;
        }

        public ObservableCollection<string> LoanRepaymentMethods
        {
            get { return (ObservableCollection<string>)GetValue(LoanRepaymentMethodsProperty); }
            set { SetValue(LoanRepaymentMethodsProperty, value); }
        }
        public static readonly DependencyProperty LoanRepaymentMethodsProperty =
            DependencyProperty.Register("LoanRepaymentMethods", typeof(ObservableCollection<string>), typeof(LoansSection), new UIPropertyMetadata(null));

        public ObservableCollection<string> MinRepaymentMethods
        {
            get { return (ObservableCollection<string>)GetValue(MinRepaymentMethodsProperty); }
            set { SetValue(MinRepaymentMethodsProperty, value); }
        }
        public static readonly DependencyProperty MinRepaymentMethodsProperty =
            DependencyProperty.Register("MinRepaymentMethods", typeof(ObservableCollection<string>), typeof(LoansSection), new UIPropertyMetadata(null));

        private void Initialise()
        {
            try
            {
                EnumToFriendlyNameConverter valueConverter = new EnumToFriendlyNameConverter();

                LoanRepaymentMethods = new ObservableCollection<string>();
                // NotSupported is never listed, and Maturity is listed only when
                // Connection.ShowMaturityLoan is set. The Contains check means that two enum
                // members with the same display text give a single entry.
                foreach (LoanRepaymentMethod val in Enum.GetValues(typeof(LoanRepaymentMethod)))
                {
                    if (val == LoanRepaymentMethod.NotSupported)
                        continue;
                    if (val == LoanRepaymentMethod.Maturity && !Landscape.Data.Connection.ShowMaturityLoan)
                        continue;

                    var conv = valueConverter.Convert(val, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture) as string;
                    if (!LoanRepaymentMethods.Contains(conv))
                        LoanRepaymentMethods.Add(conv);
                }

                MinRepaymentMethods = new ObservableCollection<string>();
                // Unlike the loan list, this one adds every enum value with no filtering and no
                // duplicate check.
                foreach (var val in Enum.GetValues(typeof(Interfaces.MinRepaymentMethods)))
                {
                    MinRepaymentMethods.Add(valueConverter.Convert(val, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture) as string);
                }

                if (Landscape.Data.Connection.CustomisableLoans)
                    PART_AddNewLoanSource.Visibility = Visibility.Visible;
                else
                    PART_AddNewLoanSource.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(() => ex.ToString());
                DebugOnlyBase.Break();
            }
        }

        //Next to this function the DataContext should be set, to create an initial template for each loan!!!
        public override void InitialiseSection(IProVal proVal, AppraisalSection section)
        {
            base.InitialiseSection(proVal, section);

            // InitialiseSection needs a cBusinessAppraisal; the DataContext binding and read-only
            // marking both read its Loans.
            var appraisal = proVal as cBusinessAppraisal;
            if (appraisal == null)
            {
                SomethingWentWrong();
            }
            DataContext = appraisal.Loans;
            // This only ever sets IsReadOnly to true; loans are never switched back here.
            if (appraisal.Appraisal.OpenInReadOnlyMode)
            {
                foreach (cLoan loan in appraisal.Loans)
                {
                    loan.IsReadOnly.SetValue(true);
                }
            }
        }

        public static Guid SectionID
        {
            get
            {
                // A new Guid is parsed on each access, and every one of them compares equal.
                return new Guid(SECTIONID);
            }
        }

        #region Event Handlers

        private void btnAddNewLoanSource_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => "btnAddNewLoanSource clicked");
            // The host comes from ProVal, set during InitialiseSection; a host that is not a
            // business appraisal hits a debug break, and a null Loans list is ignored.
            var appraisal = ProVal as cBusinessAppraisal;
            if (appraisal == null)
            {
                DebugOnlyBase.Break();
                return;
            }
            if (appraisal.Loans != null)
                appraisal.Loans.AddNewLoan();
        }
        
        private void CustomSection_KeyDown(object sender, KeyEventArgs e)
        {
            // On Ctrl+Enter, both the loan and the field name are taken from the element that
            // raised the key event, and nothing is copied when no enclosing loan is found.
            if (KeyboardEx.IsCtrlKeyDown && e.Key == Key.Enter)
            {
                var loan = GetLoan(e.OriginalSource as FrameworkElement);
                if (loan != null)
                {
                    var name = GetProperty(e.OriginalSource as FrameworkElement);
                    Appraisal.Loans.CopyLoanProperty(loan, name);
                }
            }
        }

        private string GetProperty(FrameworkElement child)
        {
            if (child == null)
                return null;

            // A ComboBox gives its own name without "PART_", so "PART_Term" becomes "Term"; an
            // unnamed ComboBox gives an empty string.
            if (child is ComboBox)
                return child.Name.Replace("PART_", string.Empty);

            // Other elements use the nearest DRABETROCombo ancestor; an empty name maps to
            // "LoanRates", and no combo at all gives null.
            var combo = GetParent<DRABETROCombo>(child);
            if (combo != null)
            {
                var name = combo.Name.Replace("PART_", string.Empty);
                if (!string.IsNullOrEmpty(name))
                    return name;
                else
                    return "LoanRates";
            }

            return null;
        }

        private cLoan GetLoan(FrameworkElement child)
        {
            if (child == null)
                return null;

            // A list item holds either the loan itself or a calculator whose ParentElement's
            // ParentElement is the loan.
            ListBoxItem li = GetParent<ListBoxItem>(child);
            if(li != null)
            {
                if (li.Content is cLoan)
                    return li.Content as cLoan;
                else
                    return (li.Content as ICalculator).ParentElement.ParentElement as cLoan;
            }

            return null;
        }

        /// <summary>
        /// Find first element of a specified type in the visual tree.
        /// </summary>
        /// <typeparam name="T">Type of the element.</typeparam>
        /// <param name="child">Child element.</param>
        /// <returns>Parent element of specified type.</returns>
        private T GetParent<T>(object child)
        {
            // The element itself is returned when it is already a T. Otherwise the walk follows
            // the logical Parent first and falls back to TemplatedParent only when Parent is null.
            // A parent that is not a FrameworkElement ends the walk with default(T).
            if (child is T)
                return (T)child;

            FrameworkElement elem = child as FrameworkElement;
            if (elem == null) return default(T);
            if (elem.Parent != null)
            {
                return GetParent<T>(elem.Parent as FrameworkElement);
            }
            else
            {
                if (elem.TemplatedParent != null)
                {
                    return GetParent<T>(elem.TemplatedParent as FrameworkElement);
                }
                return default(T);
            }
        }
        /// <summary>
        /// This command is static, so it is shared by every LoansSection, and disposing any one
        /// instance sets it to null for all of them.
        /// </summary>
        public static RoutedCommand DeleteCommand = new RoutedCommand();
        public static readonly DependencyProperty SelectedLoanProperty =
            DependencyProperty.Register("SelectedLoan", typeof(cLoan), typeof(LoansSection), new UIPropertyMetadata(null));
        public cLoan SelectedLoan
        {
            get { return (cLoan)GetValue(SelectedLoanProperty); }
            set { SetValue(SelectedLoanProperty, value); }
        }

        /// <summary>
        /// Both menu handlers only write a log line.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => "MenuItem clicked");
        }

        private void miClear_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => "miClear clicked");
        }
        #endregion

        private void LB2_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Keeps the separate header scroller at the list's horizontal offset so that the
            // columns stay aligned with their headers.
            HeadersScroll.ScrollToHorizontalOffset(e.HorizontalOffset);
        }

        private void btnDeleteLoan_Click(object sender, RoutedEventArgs e)
        {
            // Deletes the loan stored in the clicked button's Tag, and does nothing unless
            // DataContext is a cLoans and the sender is a Button.
            if(DataContext is cLoans && sender is Button)
            {
                (DataContext as cLoans).DeleteLoan((sender as Button).Tag as cLoan);
            }
            
        }

        #region IDisposable Support
        public override void Dispose()
        {
            DeleteCommand = null;
            LoanRepaymentMethods = null;
            SelectedLoan = null;

            base.Dispose();
        }
        #endregion
    }
}

/*
 * Builds a WPF long-term cashflow grid for an appraisal section and binds each year's figures into
 * it. The InitialiseSection override takes the appraisal's LTCF base and wraps it in a
 * cDRABETROLongTermCashflowInfo that becomes the DataContext of the cashflow control. It then
 * walks the section's child sequences recursively, with InitialiseSectionQuestions and the private
 * InitialiseSection overload calling each other. Subsections become totalling group rows, and
 * questions become rows with one cell per cashflow year, each cell bound one-way from that year's
 * light proxy. The LTCF is recalculated before the rows are built and the grid data after, so the
 * column loops see current years and the totals include every row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using DRABETRO.UI.Controls;
using AppGlobal;
using ProValLS;
using Landscape.Data;
using ProValLS.BusinessRules;
using Landscape;
using LandscapeHelper;
using DRABETRO.BL.Core;
using ProValCashflow;

namespace ProValPlugin.Sections
{
    /// <summary>
    /// Interaction logic for TCIPoints.xaml
    /// </summary>
    public partial class TCIPoints : CustomSection
    {
        /// <summary>
        /// With ThreadStatic, only the thread that runs the static initialiser sees its value, and
        /// every other thread starts with null, so the getter below creates the builder lazily on
        /// each thread.
        /// </summary>
        [ThreadStatic]
        private static System.Text.StringBuilder _threadSafeStringBuilder = null;

        private static System.Text.StringBuilder threadSafeStringBuilder
        {
            get
            {
                if (_threadSafeStringBuilder == null)
                {
                    _threadSafeStringBuilder = new System.Text.StringBuilder();
                }
                return _threadSafeStringBuilder;
            }
        }

        private const string SECTIONID = "FAFCD51A-245C-4A35-8513-5B2EF684848C";

        public TCIPoints()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A new Guid is parsed from the constant on each read, so callers should compare by value,
        /// not by reference.
        /// </summary>
        public static Guid SectionID
        {
            get { return new Guid(SECTIONID); }
        }

        public override void InitialiseSection(IProVal proVal, AppraisalSection section)
        {
            base.InitialiseSection(proVal, section);

            // The cast below relies on this type, because GetLTCFBase and the cashflow start and
            // end properties are only reached through cAppraisalSharedProperies.
            if (proVal is cAppraisalSharedProperies == false)
            {
                SomethingWentWrong();
            }

            // the rows of the section's questions, a column per year of the appraisal's long-term cashflow (as LTCFSection builds them)
            var appraisal = proVal as cAppraisalSharedProperies;
            var ltcf = appraisal.GetLTCFBase();
            ltcf.Appraisal = appraisal;
            var data = new cDRABETROLongTermCashflowInfo(ltcf, 400000);
            data.HeaderVisible.SetValue(true);
            // Sets up a one-way link between the appraisal's long-term cashflow start and end and
            // the grid's StartDate and EndDate, and copies the current values now.
            appraisal.LongTermCashflowStart.Value.BindOneWayAndSetValue(() => data.StartDate.Value.Value);
            appraisal.LongTermCashflowEnd.Value.BindOneWayAndSetValue(() => data.EndDate.Value.Value);
            // AfterDeserialize runs before the object becomes the DataContext and before any rows
            // are added.
            data.AfterDeserialize();
            cashflow.DataContext = data;
            // Recalculating first brings ltcf.InternalItems up to date, and the column loops
            // iterate that collection, one entry per year.
            ltcf.Recalculate();
            InitialiseSectionQuestions(proVal, section, null, ltcf, data, 0);
            data.Recalculate();
        }

        private static bool showChildCashflows = false;

        /// <summary>
        /// level is the nesting depth, starting at 0, and it only drives row indentation. Each
        /// subsection found here recurses with level + 1.
        /// </summary>
        private void InitialiseSectionQuestions(IProVal proVal, AppraisalSection section, cDRABETROLongTermCashflowItemInfo parent, cLTCFBase ltcf, cDRABETROLongTermCashflowInfo data, int level)
        {
            var allShown = section.GetChildSequences(((proVal as IHaveAppraisal).Appraisal as Appraisal).AppraisalTypeForSequences, (proVal as IHaveAppraisal).Appraisal.AQSType);
            try
            {
                foreach (var item in allShown.Values)
                {
                    // An empty question ID marks a nested subsection rather than a question.
                    if (item.aqsQuestionID == Guid.Empty)
                    {
                        InitialiseSection(proVal, item.AppraisalSection, item.AppraisalQuestion, parent, ltcf, data, level);
                    }
                    else
                    {
                        InitialiseSectionQuestion(proVal, item.AppraisalQuestion, parent, ltcf, data, level);
                    }
                }
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(() => { return ex.ToString(); });
                DebugOnlyBase.Break();
            }
        }

        private static System.Windows.Thickness OneThickness = new System.Windows.Thickness(1);
        private static System.Windows.Thickness ZeroThickness = new System.Windows.Thickness(0);

        private void InitialiseSection(IProVal proVal, AppraisalSection section, AppraisalQuestion question, cDRABETROLongTermCashflowItemInfo parent, cLTCFBase ltcf, cDRABETROLongTermCashflowInfo data, int level)
        {
            // Top-level rows belong to data and nested rows belong to the parent's Children. The
            // same choice is made again when the row is attached below.
            var icalc = parent == null ? data : parent.Children;
            var row = new cDRABETROLongTermCashflowItemInfo(icalc, (int)cDRABETROLongTermCashflowItemInfo.PropertyIDs.Instance);
            row.HeaderValue.SetValue(section.LocalisedName);
            row.HeaderVisible.SetValue(data.HeaderVisible.GetValue());
            row.IsVisible.SetValue(true);
            row.TotalizeChildren = true;
            if (cLightCashflowInfo.ShowBorders)
                row.BorderThickness = OneThickness;
            else
                row.BorderThickness = ZeroThickness;
            // Sections indent 3 units less per level, for example 20 at level 0 and 14 at level 2.
            row.InitialDummyWidth.SetValue(20 - (3 * level));
            row.HeaderWidth.SetValue(data.LeftColumnHeaders[0].Width.GetValue());
            // A "Loan Details" section neither totals its children nor shows its own content, but
            // its row and child rows are still built.
            if (section.asName.Contains("Loan Details"))
            {
                row.TotalizeChildren = false;
                row.IsContentVisible.SetValue(false);
            }
            // The counter caps the columns at the number of main column headers. With 25 years and
            // 20 headers, only 20 columns are added.
            int counter = 0;
            foreach (var cc in ltcf.InternalItems)
            {
                if (data.MainColumnHeaders.Count <= counter) break;
                var c = new cDRABETROLongTermCashflowColumnInfo(row, (int)cDRABETROLongTermCashflowColumnInfo.PropertyIDs.Instance);
                c.Width.SetValue(data.MainColumnHeaders[counter].Width.GetValue());
                row.Add(c);
                counter ++;
            }
            if (parent == null)
                data.Add(row);
            else
                parent.Children.Add(row);

            InitialiseSectionQuestions(proVal, section, row, ltcf, data, level + 1);
        }


        /// <summary>
        /// Only assigned when the LTCF is a cSchemeLTCF and the question is the loan repayments
        /// one.
        /// </summary>
        private cDRABETROLongTermCashflowItemInfo LoanRepaymentsItem { get; set; }


        private delegate void LoanRepaymentsRebuilder();
        private int DRABETROLongTermCashflowItem_LoanRepaymentTotalPropertyID { get; set; }


        private delegate void StartDateUpdater(DateTime d);


        private void InitialiseSectionQuestion(IProVal proVal, AppraisalQuestion question, cDRABETROLongTermCashflowItemInfo parent, cLTCFBase ltcf, cDRABETROLongTermCashflowInfo data, int level)
        {
            try
            {
                // The year list is brought to the right length before any cells are made. If there
                // are no years, the question adds no row at all.
                ltcf.EnsureCashflowHasCorrectNumberOfYears();
                if (ltcf.InternalItems.Count == 0) return;
                if (question.aqFqName == "DRABETROLongTermCashflowItem.LoanRepayments") return;
                var icalc = parent == null ? data : parent.Children;
                var row = new cDRABETROLongTermCashflowItemInfo(icalc, (int)cDRABETROLongTermCashflowItemInfo.PropertyIDs.Instance);
                row.HeaderValue.SetValue(question.LocalisedQuestion);
                row.HeaderVisible.SetValue(data.HeaderVisible.GetValue());
                row.IsVisible.SetValue(true);
                // Questions indent 1 unit per level, compared with 3 for sections.
                row.InitialDummyWidth.SetValue(20 - (1 * level));

                bool isLoan = question.aqFqName == "DRABETROLongTermCashflowItem.LoanRepayments";
                if (isLoan && ltcf is cSchemeLTCF)
                    LoanRepaymentsItem = row;
                // This check comes before the row is attached, so PRA rows never reach the grid
                // unless the "Show Depreciation Sections" global is true.
                if (question.aqFqName == "DRABETROLongTermCashflowItem.PRA" && Connection.GetGlobal("Show Depreciation Sections", false, true) == false)
                    return;

                if (parent == null)
                    data.Add(row);
                else
                    parent.Children.Add(row);

                int counter = 0;
                foreach (var cc in ltcf.InternalItems)
                {

                    if (data.MainColumnHeaders == null || data.MainColumnHeaders.Count <= counter) break;
                    // Each year's item supplies its own proxy for the question, and the Value
                    // property is read by reflection because the proxy's type is not known here.
                    var answerx = (cc as cLTCFItemBase).GetLightProxy(question);
                    var cell = new cDRABETROLongTermCashflowColumnInfo(row, (int)cDRABETROLongTermCashflowColumnInfo.PropertyIDs.Instance);
                    if (answerx != null)
                    {
                        var propInfo = answerx.GetType().GetProperty("Value");
                        // Skipping here adds no cell for this year and leaves counter unchanged,
                        // so the next year's cell takes this header's width.
                        if (propInfo == null) continue;
                        object bindingSourceObject = propInfo.GetValue(answerx, null);
                        // Only Bindable<decimal> values are bound. Any other type, or a null
                        // proxy, leaves the cell present but unbound.
                        if (bindingSourceObject is Bindable<decimal>)
                        {
                            (bindingSourceObject as Bindable<decimal>).BindOneWayAndGetValue(() => cell.Value.Value.Value);
                        }
                    }
                    cell.Width.SetValue(data.MainColumnHeaders[counter].Width.GetValue());
                    row.Add(cell);
                    counter++;
                }
                if (isLoan)
                    RebuildLoanRepayments();
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(() => { return ex.ToString(); });
                DebugOnlyBase.Break();
            }
        }

        private static List<string> _headers = new List<string>();


        private void RebuildLoanRepayments()
        {
        }

        /// <summary>
        /// Searches only the item's direct children, comparing loan IDs by value. It returns the
        /// first match, or null when no child carries that loan.
        /// </summary>
        private cDRABETROLongTermCashflowItemInfo GetLoanItemInfo(cDRABETROLongTermCashflowItemInfo item, cLoan loan)
        {
            foreach (cDRABETROLongTermCashflowItemInfo child in item.Children)
            {
                if (child.__Loan != null && child.__Loan.ID.GetValue() == loan.ID.GetValue()) return child;
            }
            return null;
        }


        public void Refresh()
        {
        }

        public override bool ShowMissingQuestions()
        {
            return false;
        }

        public override bool ShowMissingSections()
        {
            return false;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// No cleanup of its own; disposal is left entirely to the base section.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

    }
}

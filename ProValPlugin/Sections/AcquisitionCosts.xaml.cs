/*
 * Connects four answer panels to appraisal questions found by their aqFqName and re-raises the
 * panels' combo changes through the section's own DRABETROComboChanged event. The wiring is not
 * done in the constructor. It runs when ListGrid receives a new value: its change callback calls
 * initCombos, which passes each panel and its question to SetPropertiesAnswerPanel. There each
 * panel gets the question as Storage, a control type, one-way format and text bindings, and a
 * two-way value binding into ProVal. Dispose releases the four panels before the base section.
 */
using System;
using System.Windows;
using System.Windows.Data;
using MibeTo;
using Landscape.Data;
using ProValLS.BusinessRules;

namespace ProValPlugin.Sections
{
    /// <summary>
    /// Interaction logic for AcquisitionCosts.xaml
    /// </summary>
    public partial class AcquisitionCosts : CustomSection
    {
        const string SECTIONID = "7f2006ab-ad49-43f5-a02b-668ff999b4a0";
        public static Guid SectionID
        {
            // Parses the constant on every read, so each call returns a new but equal Guid.
            get { return new Guid(SECTIONID); }
        }

        public event DRABETROComboChanged DRABETROComboChanged;
        private void NotifyDRABETROComboChanged(object sender, EventArgs e)
        {
            // Re-raises a panel's combo change with the panel as sender; with no subscribers the
            // null check makes this a no-op.
            if (DRABETROComboChanged != null) DRABETROComboChanged(sender, e);
        }
        
        public AcquisitionCosts()
        {
            InitializeComponent();
        }

        private void initCombos()
        {
            // Two names come from nameof on cAppraisalSharedProperies, so they follow a property
            // rename; the other two are literals that must match aqFqName exactly.
            SetPropertiesAnswerPanel(TotalAcqCost, Connection.Context.AppraisalQuestions.SingleEntity(qq => qq.aqFqName == "TotalAcqCost"));
            SetPropertiesAnswerPanel(LandDiscountMarketValue, Connection.Context.AppraisalQuestions.SingleEntity(qq => qq.aqFqName == nameof(ProValLS.BusinessRules.cAppraisalSharedProperies.LandDiscountMarketValue)));
            SetPropertiesAnswerPanel(LandDiscountValue, Connection.Context.AppraisalQuestions.SingleEntity(qq => qq.aqFqName == nameof(ProValLS.BusinessRules.cAppraisalSharedProperies.LandDiscountValue)));
            SetPropertiesAnswerPanel(LandDiscountValuePcAcqCost, Connection.Context.AppraisalQuestions.SingleEntity(qq => qq.aqFqName == "LandDiscountValuePcAcqCost"));
        }

        public override bool ShowMissingQuestions()
        {
            return true;
        }

        /// <summary>
        /// OnListGridChanged runs only when the effective value changes, so assigning the same
        /// element again does not re-run initCombos; a change to null still does.
        /// </summary>
        public static readonly DependencyProperty ListGridProperty = DependencyProperty.Register("ListGrid", typeof(FrameworkElement), typeof(AcquisitionCosts), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnListGridChanged, null));
        public FrameworkElement ListGrid
        {
            get { return (FrameworkElement)GetValue(ListGridProperty); }
            set { SetValue(ListGridProperty, value); }
        }

        private static void OnListGridChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var section = ((AcquisitionCosts) d);
            section.OnListGridChange(e);
        }

        public void OnListGridChange(DependencyPropertyChangedEventArgs e)
        {
            initCombos();
        }

        private void cb_DRABETROComboChanged(object sender, EventArgs e)
        {
            NotifyDRABETROComboChanged(sender, e);
        }

        private void SetPropertiesAnswerPanel(AnswerPanel ap, AppraisalQuestion question)
        {
            // A question that was not found leaves its panel without Storage, bindings or event
            // forwarding.
            if (question == null) return;
            ap.DRABETROComboChanged += cb_DRABETROComboChanged;
            ap.Storage = question;

            // If the question exists as input then use its control type otherwise use whatever the user has specified on the style
            if (ap.ControlType == DRABETROComboBoxTypes.AutoSelect || ap.ControlType == DRABETROComboBoxTypes.NotSet || ap.ControlType == DRABETROComboBoxTypes.DynamicList)
                ap.ControlType = DRABETROCombo.GetControlType(question.AnswerType);

            // Format and question text flow one way from the question; the value binds two-way to
            // the ProVal property whose path is the question's FqName, so edits in the panel are
            // written into the appraisal.
            ap.SetBinding(AnswerPanel.FormatProperty, BindingHelper.CreateBinding("aqFormat", question, BindingMode.OneWay));
            ap.SetBinding(AnswerPanel.QuestionTextProperty, BindingHelper.CreateBinding("LocalisedQuestion", question, BindingMode.OneWay));
            ap.SetBinding(AnswerPanel.ValueProperty, BindingHelper.CreateBinding(question.FqName, ProVal, BindingMode.TwoWay));
        }

        public override void Dispose()
        {
            TotalAcqCost.Dispose();
            LandDiscountMarketValue.Dispose();
            LandDiscountValue.Dispose();
            LandDiscountValuePcAcqCost.Dispose();
            base.Dispose();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Landscape.Data;
using LandscapeHelper;
using MibeTo;
using ProValLS.BusinessRules;

namespace ProValPlugin.Sections
{
    /// <summary>
    /// The base of the ProVal sections that have a class of their own. Section creates it for the AppraisalSection
    /// whose ID its SectionID names and hands it the appraisal (InitialiseSection); every AnswerPanel of the page
    /// whose name is the FqName of a question then shows and edits that answer of the appraisal.
    /// </summary>
    public class CustomSection : UserControl, ICustomSection, ISection
    {
        /// <summary>
        /// Every change of ProVal, including the change to null in Dispose, calls OnProValChange.
        /// </summary>
        public static readonly DependencyProperty ProValProperty = DependencyProperty.Register("ProVal", typeof(IProVal), typeof(CustomSection),
            new PropertyMetadata(null, (d, e) => ((CustomSection)d).OnProValChange()));

        private readonly List<AnswerPanel> _answers = new List<AnswerPanel>();

        public CustomSection()
        {
            Sections = new ObservableCollection<ISection>();
        }

        public event ElementChanged ElementChanged;

        /// <summary>
        /// The appraisal (or consolidation) the section shows.
        /// </summary>
        public IProVal ProVal
        {
            get { return (IProVal)GetValue(ProValProperty); }
            set { SetValue(ProValProperty, value); }
        }

        /// <summary>
        /// The appraisal or consolidation the section shows (LTCFResults shows the cumulative surplus of either).
        /// </summary>
        public cAppraisalSharedProperies Appraisal
        {
            get { return ProVal as cAppraisalSharedProperies; }
        }

        public AppraisalSection AppSection { get; private set; }

        public List<AnswerPanel> LIST_OF_APPRAISAL_ANSWERS
        {
            get { return _answers; }
        }

        /// <summary>
        /// proVal must not be null. ProVal and DataContext are set before the panels are bound, so
        /// the bindings see the appraisal.
        /// </summary>
        public virtual void InitialiseSection(IProVal proVal, AppraisalSection section)
        {
            AppSection = section;
            ProVal = proVal;
            DataContext = proVal;
            // A consolidation, a read-only section or an appraisal opened in read-only mode makes
            // every panel read-only.
            bool readOnly = (section != null && section.ReadOnly) || proVal.Appraisal.OpenInReadOnlyMode || proVal is cConsolidation;
            foreach (AnswerPanel panel in BindAnswerPanels(this, proVal, readOnly))
            {
                // A combo change in any panel is raised as ElementChanged of the section, with the
                // panel as the element.
                panel.DRABETROComboChanged += (s, e) => ElementChanged?.Invoke(this, new ElementChangedEventArgs(s));
                _answers.Add(panel);
            }
        }

        /// <summary>
        /// Binds each AnswerPanel of the page that is named after the FqName of a question (and has no question yet)
        /// to that answer of proVal; returns the panels that show a question.
        /// </summary>
        internal static List<AnswerPanel> BindAnswerPanels(DependencyObject page, IProVal proVal, bool readOnly)
        {
            var bound = new List<AnswerPanel>();
            foreach (AnswerPanel panel in FindAnswerPanels(page))
            {
                // Panels that already have a question are left as they are but are still returned.
                // Unnamed panels are skipped.
                if (panel.Storage == null && !string.IsNullOrEmpty(panel.Name))
                    BindAnswer(panel, Connection.Context.AppraisalQuestions.SingleEntity(q => q.aqFqName == panel.Name), proVal, readOnly);
                if (panel.Storage != null)
                    bound.Add(panel);
            }
            return bound;
        }

        /// <summary>
        /// Binds the panel to the answer of proVal that the question's FqName names.
        /// </summary>
        internal static void BindAnswer(AnswerPanel panel, AppraisalQuestion question, IProVal proVal, bool readOnly)
        {
            // A header equal to proVal's type name without its leading "c" means proVal itself.
            // Otherwise each dotted part is read as a property in turn, so "A.B" gives proVal.A.B.
            // A missing property or a null along the way leaves the panel showing only the
            // question, read-only.
            if (question == null)
                return;
            // "Header.Property": the property of the object that the header names ("Consolidation": the consolidation itself)
            object source = proVal;
            if ("c" + question.FqNameHeader != proVal.GetType().Name)
                foreach (string part in question.FqNameHeader.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
                    source = source == null || source.GetType().GetProperty(part) == null ? null : source.GetType().GetProperty(part).GetValue(source, null);
            var answer = source == null ? null : BindingHelper.GetAnswer(question.FqNameProperty, source);
            panel.Bind(question, proVal, source == null ? null : BindingHelper.CreateBinding(question.FqNameProperty, source, BindingMode.TwoWay),
                answer == null ? null : BindingHelper.CreateBinding("IsReadOnly", answer), readOnly);
        }

        /// <summary>
        /// Walks the logical tree depth first, so panels that exist only inside templates are not
        /// found. It does not look inside an AnswerPanel.
        /// </summary>
        private static IEnumerable<AnswerPanel> FindAnswerPanels(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is AnswerPanel)
                    yield return (AnswerPanel)child;
                else if (child is DependencyObject)
                    foreach (AnswerPanel panel in FindAnswerPanels((DependencyObject)child))
                        yield return panel;
            }
        }

        /// <summary>
        /// Whether the host shows the questions of the section that the page does not show itself.
        /// </summary>
        public virtual bool ShowMissingQuestions()
        {
            return false;
        }

        /// <summary>
        /// Whether the host shows the sub-sections of the section below the page.
        /// </summary>
        public virtual bool ShowMissingSections()
        {
            return true;
        }

        /// <summary>
        /// Whether the host leaves the scrolling to the page.
        /// </summary>
        public virtual bool DisableScrollBar()
        {
            return false;
        }

        /// <summary>
        /// Called when the section is handed another appraisal.
        /// </summary>
        public virtual void OnProValChange()
        {
        }

        /// <summary>
        /// The contents of the section as text (the answers the page shows, "question,value" a line).
        /// </summary>
        protected virtual string DumpContents()
        {
            var text = new StringBuilder();
            foreach (AnswerPanel panel in _answers)
                text.AppendLine(string.Format("{0},{1}", panel.QuestionText, panel.Value));
            return text.ToString();
        }

        /// <summary>
        /// The section was handed something it cannot show.
        /// </summary>
        protected void SomethingWentWrong()
        {
            // Always throws.
            throw new InvalidOperationException(string.Format("The section {0} cannot show {1}", GetType().Name, ProVal == null ? "nothing" : ProVal.GetType().Name));
        }

        /// <summary>
        /// Copies each shown answer from appraisal appID into this one. It skips pairs where either
        /// answer is missing or is not an AnswerLightBase, and panels whose IsReadOnly is set.
        /// </summary>
        public void SetValuesFromOtherAppraisal(Guid appID)
        {
            cBusinessAppraisal other = cBusinessAppraisal.Load(Connection.Context.Appraisals.SingleEntity(a => a.aID == appID), appID, false, true);
            foreach (AnswerPanel panel in _answers)
            {
                var from = BindingHelper.GetAnswer(panel.Storage.aqFqName, other) as DRABETRO.BL.Core.AnswerLightBase;
                var to = BindingHelper.GetAnswer(panel.Storage.aqFqName, ProVal) as DRABETRO.BL.Core.AnswerLightBase;
                if (from != null && to != null && !panel.IsReadOnly)
                    to.SetAnswer(from.GetAnswer());
            }
        }

        public bool IsDefaultView()
        {
            // The default view means no sub-sections and no list of missing questions from the
            // host.
            return Sections.Count == 0 && !ShowMissingQuestions();
        }

        #region ISection Members

        public ObservableCollection<ISection> Sections { get; set; }

        public bool? IsOnScreen { get; set; }

        /// <summary>
        /// The Section that shows this page.
        /// </summary>
        public Section Host { get; internal set; }

        public bool IsExpanded
        {
            // Without a host, the section counts as expanded and setting the value has no effect.
            get { return Host == null || Host.IsExpanded; }
            set { if (Host != null) Host.IsExpanded = value; }
        }

        public string Title
        {
            // Falls back to the class name when there is no AppraisalSection.
            get { return AppSection == null ? GetType().Name : AppSection.LocalisedName; }
        }

        public string Help
        {
            get { return AppSection == null ? null : AppSection.LocalisedComments; }
        }

        public void Show()
        {
            if (Host != null)
                Host.Show();
            else
                BringIntoView();
        }

        public void TestIsOnScreen()
        {
            DependencyObject parent = this;
            while (parent != null && !(parent is ScrollViewer))
                parent = VisualTreeHelper.GetParent(parent);
            var viewer = parent as ScrollViewer;
            // Null when there is no ScrollViewer above or the section is not visible. Otherwise
            // true as soon as any part of the section overlaps the viewer.
            IsOnScreen = viewer == null || !IsVisible ? (bool?)null
                : TransformToAncestor(viewer).TransformBounds(new Rect(RenderSize)).IntersectsWith(new Rect(viewer.RenderSize));
        }

        public string Dump()
        {
            return DumpContents();
        }

        public void Expand(bool expandChildren)
        {
            IsExpanded = true;
            if (expandChildren)
                foreach (ISection section in Sections)
                    section.Expand(true);
        }

        public void CleanUp()
        {
            Dispose();
        }

        /// <summary>
        /// ProVal is cleared last, after the panels, so OnProValChange overrides run once more with
        /// ProVal null and the panels already disposed.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (AnswerPanel panel in _answers)
                panel.Dispose();
            _answers.Clear();
            BindingOperations.ClearAllBindings(this);
            ProVal = null;
        }

        #endregion
    }
}

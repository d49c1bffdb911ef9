using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Interfaces;
using Landscape.Data;
using MibeTo;
using ProValLS.BusinessRules;
using ProValPlugin.Sections;
using Action = System.Action;
using AnswerLightBase = DRABETRO.BL.Core.AnswerLightBase;

namespace ProValPlugin
{
    /// <summary>
    /// The host of one section of the appraisal editor: an expander headed by the section's name. When it is first
    /// opened it creates the page whose SectionID is the ID of the AppraisalSection (a CustomSection gets
    /// InitialiseSection), then, as the page asks, the questions of the section that the page does not show
    /// (answers of the appraisal as AnswerPanels, answers of its dwelling types as rows of a sheet) and a Section
    /// for each sub-section.
    /// </summary>
    public class Section : Expander, ISection
    {
        /// <summary>
        /// Counters shared by every Section. NumSections counts sections constructed and
        /// NumSectionsLoaded counts those whose contents have been built.
        /// </summary>
        public static int NumSectionsLoaded;
        public static int NumSections;

        /// <summary>
        /// Filled on the first call of GetPageType and reused after that, so the assembly is
        /// scanned once.
        /// </summary>
        private static Dictionary<Guid, Type> _pages;

        private readonly AppraisalType _type;
        private readonly AQSType _aqsType;
        private readonly List<AnswerPanel> _answers = new List<AnswerPanel>();
        private FrameworkElement _page;
        private Action _unsubscribe;
        private bool _loaded;

        public Section(IProVal proVal, AppraisalSection section, AppraisalType type, AQSType aqsType)
        {
            NumSections++;
            ProVal = proVal;
            AppSection = section;
            _type = type;
            _aqsType = aqsType;
            Sections = new ObservableCollection<ISection>();
            Header = new TextBlock { Text = section.LocalisedName, FontWeight = FontWeights.Bold };
            // A section whose comments are a style sheet gets no tooltip, because the tooltip
            // would show the XSL text.
            ToolTip = string.IsNullOrEmpty(section.asComments) || IsXsl(section) ? null : section.LocalisedComments;
            // Top-level sections (no parent ID) sit flush and sub-sections are indented by 12.
            Margin = new Thickness(section.asParentID == null ? 0 : 12, 2, 0, 2);
            IsExpanded = section.asExpandByDefault;
        }

        public IProVal ProVal { get; private set; }

        public AppraisalSection AppSection { get; private set; }

        /// <summary>
        /// The page class of each section ID: the controls of the assembly with a static SectionID.
        /// </summary>
        public static Type GetPageType(Guid sectionID)
        {
            if (_pages == null)
            {
                // Built in a local and assigned only when complete. If two page classes share a
                // SectionID, the one GetTypes lists later wins.
                var pages = new Dictionary<Guid, Type>();
                foreach (Type type in typeof(Section).Assembly.GetTypes().Where(t => typeof(FrameworkElement).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    // Only a public static property named SectionID of type Guid marks a page. It
                    // is read with a null target.
                    PropertyInfo id = type.GetProperty("SectionID", BindingFlags.Public | BindingFlags.Static);
                    if (id != null && id.PropertyType == typeof(Guid))
                        pages[(Guid)id.GetValue(null, null)] = type;
                }
                _pages = pages;
            }
            Type page;
            // Null for a section with no page class. EnsureLoaded then tries the style sheet and
            // then the plain questions.
            return _pages.TryGetValue(sectionID, out page) ? page : null;
        }

        private static bool IsXsl(AppraisalSection section)
        {
            // Null comments are never a style sheet.
            return section.asComments != null && section.asComments.Contains("xsl:stylesheet");
        }

        protected override void OnExpanded()
        {
            base.OnExpanded();
            EnsureLoaded();
        }

        /// <summary>
        /// Builds the contents of the section (once).
        /// </summary>
        public void EnsureLoaded()
        {
            if (_loaded)
                return;
            // Set before anything is built, so a call made while building (Dump, expanding)
            // returns instead of building a second time.
            _loaded = true;

            // Read-only if the section, the opened appraisal or a consolidation says so.
            bool readOnly = AppSection.ReadOnly || ProVal.Appraisal.OpenInReadOnlyMode || ProVal is cConsolidation;
            var panel = new StackPanel();
            // With no page, both the questions and the sub-sections are shown.
            bool showQuestions = true, showSections = true;

            Type pageType = GetPageType(AppSection.asID);
            try
            {
                if (pageType != null)
                {
                    _page = (FrameworkElement)Activator.CreateInstance(pageType);
                    var custom = _page as CustomSection;
                    if (custom != null)
                    {
                        custom.Host = this;
                        custom.InitialiseSection(ProVal, AppSection);
                        showQuestions = custom.ShowMissingQuestions();
                        showSections = custom.ShowMissingSections();
                        // The page's own answer panels are recorded so that AddQuestions skips
                        // their questions and Dump leaves them to the page.
                        _answers.AddRange(custom.LIST_OF_APPRAISAL_ANSWERS);
                    }
                    else
                    {
                        // a page that is no CustomSection shows the appraisal it is given as its DataContext
                        _page.DataContext = ProVal;
                        // The panels found in the page are recorded so their questions are not
                        // repeated. The page shows the questions, so no list is added.
                        _answers.AddRange(CustomSection.BindAnswerPanels(_page, ProVal, readOnly));
                        showQuestions = false;
                    }
                    panel.Children.Add(_page);
                }
                else if (IsXsl(AppSection))
                {
                    // a section whose text is a style sheet shows the appraisal through it
                    var preview = new SectionXsl.SectionPreview();
                    preview.SetXsl(ProVal, AppSection.asComments);
                    _page = preview;
                    panel.Children.Add(preview);
                    showQuestions = false;
                }
            }
            catch (Exception ex)
            {
                // the section cannot show this appraisal: say so in its place and show the rest
                Converter.WriteToLog(() => ex.ToString());
                // Cleared so that the ListGrid lookup and Dump ignore the page that failed.
                _page = null;
                panel.Children.Add(new TextBlock { Text = string.Format("This section cannot be shown: {0}", ex.Message), Foreground = Brushes.Red });
            }

            // a page with a ListGrid shows the section's questions in its own place (Fees: the scheme-level grid)
            PropertyInfo listGrid = _page == null ? null : _page.GetType().GetProperty("ListGrid", typeof(FrameworkElement));
            if (showQuestions || listGrid != null)
            {
                var questions = new StackPanel();
                AddQuestions(questions, readOnly);
                if (showQuestions)
                    panel.Children.Add(questions);
                if (listGrid != null)
                    listGrid.SetValue(_page, questions, null);
            }

            if (showSections)
            {
                // Hidden sub-sections are skipped. Each child builds its own contents only when it
                // is opened or dumped.
                foreach (AppraisalSection child in AppSection.GetChildSections(_type, _aqsType).Where(s => !s.Hidden))
                {
                    var section = new Section(ProVal, child, _type, _aqsType);
                    Sections.Add(section);
                    panel.Children.Add(section);
                }
            }

            // Set last, so the expander shows the finished panel at once.
            Content = panel;
            NumSectionsLoaded++;
        }

        /// <summary>
        /// The questions of the section that the page does not show: the answers of the appraisal, each an
        /// AnswerPanel, then the answers of the dwelling types, a row of a sheet each (a column per dwelling type).
        /// </summary>
        private void AddQuestions(Panel panel, bool readOnly)
        {
            // Questions the page already shows get no second control.
            var shown = new HashSet<Guid>(_answers.Select(a => a.Storage.aqID));
            var listQuestions = new Dictionary<string, List<AppraisalQuestion>>();
            var lists = new Dictionary<string, IEnumerable>();
            foreach (AppraisalQuestion question in AppSection.GetQuestions(_type, _aqsType).Where(q => q != null && !shown.Contains(q.aqID)))
            {
                // One ItemsOf lookup per header. A null result is stored too, so a header without
                // a list is not looked up again.
                if (!lists.ContainsKey(question.FqNameHeader))
                    lists[question.FqNameHeader] = ItemsOf(question.FqNameHeader);
                // Questions whose header has a list are gathered for a sheet. The rest get an
                // AnswerPanel each, in question order.
                if (lists[question.FqNameHeader] != null)
                {
                    if (!listQuestions.ContainsKey(question.FqNameHeader))
                        listQuestions[question.FqNameHeader] = new List<AppraisalQuestion>();
                    listQuestions[question.FqNameHeader].Add(question);
                    continue;
                }
                var answer = new AnswerPanel();
                CustomSection.BindAnswer(answer, question, ProVal, readOnly);
                _answers.Add(answer);
                panel.Children.Add(answer);
            }

            // One sheet per header, placed after all the single answers.
            foreach (KeyValuePair<string, List<AppraisalQuestion>> list in listQuestions)
            {
                // the sheet follows the items (dwelling types, ...) as they are added or removed
                IEnumerable items = lists[list.Key];
                DRABETROSheet sheet = UnitSheet(list.Value, items == ProVal.UnitTypes);
                // Posted to the Dispatcher so the sheet is rebuilt after the change has finished
                // and on the UI thread.
                System.Collections.Specialized.NotifyCollectionChangedEventHandler follow = (s, e) =>
                    Dispatcher.BeginInvoke(new Action(() => ShowUnits(sheet, items, readOnly)));
                var changes = items as System.Collections.Specialized.INotifyCollectionChanged;
                if (changes != null)
                {
                    changes.CollectionChanged += follow;
                    // Chained into _unsubscribe so Dispose detaches the handler. Otherwise the
                    // list would keep calling into a discarded section.
                    _unsubscribe += () => changes.CollectionChanged -= follow;
                }
                ShowUnits(sheet, items, readOnly);
                panel.Children.Add(sheet);
            }
        }

        /// <summary>
        /// The items whose answers the questions of a header are: the dwelling types for "UnitType", otherwise the one
        /// list of the appraisal whose items are of class "c" + header (PrivateFinance: PrivateFinances; Cost: the list
        /// of costs the section's name names); null where the header names a property of the appraisal or no single list.
        /// </summary>
        private IEnumerable ItemsOf(string header)
        {
            // Dwelling types are named directly.
            if (header == "UnitType")
                return ProVal.UnitTypes;
            // A dotted header, or one that names a property of the appraisal, is answered on the
            // appraisal itself and not through a list.
            if (string.IsNullOrEmpty(header) || header.Contains(".") || ProVal.GetType().GetProperty(header) != null)
                return null;
            // Indexers are excluded. Any property that implements IEnumerable<T> with T an item
            // class of the header is a candidate.
            List<PropertyInfo> lists = ProVal.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0
                && p.PropertyType.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                    && IsItemClass(i.GetGenericArguments()[0], header))).ToList();
            if (lists.Count > 1)
            {
                // several lists of such items (Cost: the acquisition, works, fee and other costs): the one the section's name names
                List<string> words = AppSection.asName.Split(' ').Select(w => w.TrimEnd('s')).Where(w => w.Length > 2).ToList();
                Func<PropertyInfo, string, bool> names = (p, w) => p.Name.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0;
                lists = lists.Where(p => words.Any(w => names(p, w) && !lists.All(q => names(q, w)))).ToList();
            }
            // No match, or still several, gives null, so the questions fall back to single
            // AnswerPanels.
            return lists.Count == 1 ? lists[0].GetValue(ProVal, null) as IEnumerable : null;
        }

        /// <summary>
        /// The class of the items is "c" + header, or derives from "c" + header + "Base" (cFeeCost: Cost).
        /// </summary>
        private static bool IsItemClass(Type type, string header)
        {
            // The header "Cost" matches cCost, and also cFeeCost when some class in its chain is
            // named cCostBase.
            if (type.Name == "c" + header)
                return true;
            for (; type != null; type = type.BaseType)
                if (type.Name == "c" + header + "Base")
                    return true;
            return false;
        }

        /// <summary>
        /// A sheet with a row per question (for dwelling types, the grants, rents and answers that vary by year in rows of their own).
        /// </summary>
        private DRABETROSheet UnitSheet(List<AppraisalQuestion> unitQuestions, bool units)
        {
            // Only dwelling types give a column count here. Other sheets start with none, and
            // ShowUnits sets the count.
            var sheet = new DRABETROSheet { Columns = units ? ProVal.UnitTypes.Count : 0 };
            foreach (AppraisalQuestion question in unitQuestions)
            {
                // Specialised rows are used only for dwelling types. Tests run in order: grant
                // input by name, then rent by answer type, then answers varying by year.
                DRABETROSheetTreeItem row = !units ? null
                    : question.aqFqName == "UnitType.UnitGrantInput" ? new DRABETROSheetTreeItemSpecialized_Subsidy(ProVal, null)
                    : question.AnswerType == AnswerType.Rent ? new DRABETROSheetTreeItemSpecialized_Rent(ProVal)
                    : question.aqAnswerVariesByYear ? new DRABETROSheetTreeItemSpecialized_ToYearPanel(ProVal, question, null)
                    : (DRABETROSheetTreeItem)null;
                if (row != null)
                {
                    row.Section = AppSection;
                    sheet.Sheet.Children.Add(row);
                }
                else
                {
                    // A plain row is appended at the end and keeps its question for ShowUnits to
                    // bind.
                    row = sheet.Sheet.InsertRowInPosition(sheet.Rows);
                    row.Question = question;
                    row.Header.Content = question.LocalisedQuestion;
                }
            }
            return sheet;
        }

        /// <summary>
        /// A column per item (dwelling type, ...): its name at the top, its answers in the cells of the rows.
        /// </summary>
        private void ShowUnits(DRABETROSheet sheet, IEnumerable items, bool readOnly)
        {
            // Runs again on every change of the items, so the columns always match the current
            // list.
            List<object> columns = items.Cast<object>().ToList();
            sheet.Columns = columns.Count;
            for (int i = 0; i < columns.Count; i++)
            {
                object column = columns[i];
                // The header is the first of these properties that holds an AnswerLightBase.
                // Otherwise it is the item's 1-based position, e.g. "3" for the third.
                AnswerLightBase name = new[] { "ColumnName", "Header", "Name", "Item", "Description" }.Select(p => column.GetType().GetProperty(p))
                    .Select(p => p == null ? null : p.GetValue(column, null) as AnswerLightBase).FirstOrDefault(a => a != null);
                sheet.GetColumnElement(i).Content = new TextBlock { Text = name != null ? string.Format("{0}", name.GetAnswer()) : (i + 1).ToString(), TextWrapping = TextWrapping.Wrap };
            }
            foreach (DRABETROSheetTreeItem row in sheet.Sheet.Children)
            {
                if (row is DRABETROSheetTreeItemSpecialized_Base)
                {
                    // Specialised rows build their own cells.
                    row.RebuildControl();
                    continue;
                }
                var question = (AppraisalQuestion)row.Question;
                for (int i = 0; i < columns.Count; i++)
                {
                    row.RowContainer.Cells[i].ControlType = DRABETROCombo.GetControlType(question.AnswerType);
                    row.RowContainer.Cells[i].ItemsSource = question.getComboItems(ProVal) as IEnumerable;
                    row.RowContainer.Cells[i].SetFullBinding(BindingHelper.GetAnswer(question.FqNameProperty, columns[i]), readOnly);
                    // Removed before it is added, so repeated calls leave exactly one handler per
                    // cell.
                    row.RowContainer.Cells[i].ValueChanged -= AnswerPanel.RecordEdit;
                    row.RowContainer.Cells[i].ValueChanged += AnswerPanel.RecordEdit;
                }
            }
        }

        /// <summary>
        /// Adds a dwelling type like the one given (a default tenure of the tree) to the appraisal.
        /// </summary>
        public void AddUnit(cPreviewUnitType unit)
        {
            var appraisal = ProVal as cBusinessAppraisal;
            // Nothing is added for a consolidation, a read-only appraisal or when CanAddNewUnit
            // refuses.
            if (appraisal == null || appraisal.Appraisal.OpenInReadOnlyMode || !appraisal.CanAddNewUnit())
                return;
            appraisal.CreateUnitType().Copy(unit, null);
        }

        #region ISection Members

        public ObservableCollection<ISection> Sections { get; set; }

        public bool? IsOnScreen { get; set; }

        public string Title
        {
            get { return AppSection.LocalisedName; }
        }

        public string Help
        {
            get { return AppSection.LocalisedComments; }
        }

        /// <summary>
        /// Opens the section and the sections it stands in, and scrolls it into view.
        /// </summary>
        public void Show()
        {
            // Each enclosing Section along the logical parents is opened first, so this one is
            // laid out before BringIntoView.
            for (var parent = Parent as FrameworkElement; parent != null; parent = parent.Parent as FrameworkElement)
                if (parent is Section)
                    ((Section)parent).IsExpanded = true;
            IsExpanded = true;
            BringIntoView();
        }

        public void TestIsOnScreen()
        {
            DependencyObject parent = this;
            // The nearest ScrollViewer above this section in the visual tree.
            while (parent != null && !(parent is ScrollViewer))
                parent = VisualTreeHelper.GetParent(parent);
            var viewer = parent as ScrollViewer;
            // Null with no viewer or when the section is not visible. Otherwise true if its bounds
            // overlap the viewer's area, even in part.
            IsOnScreen = viewer == null || !IsVisible ? (bool?)null
                : TransformToAncestor(viewer).TransformBounds(new Rect(RenderSize)).IntersectsWith(new Rect(viewer.RenderSize));
            foreach (ISection section in Sections)
                section.TestIsOnScreen();
        }

        /// <summary>
        /// The section as text: its title, its page, its questions ("question,value") and its sub-sections.
        /// </summary>
        public string Dump()
        {
            // Builds the section if it was never opened, so a Dump of the root builds every
            // sub-section.
            EnsureLoaded();
            var text = new StringBuilder();
            text.AppendLine(Title);
            if (_page is ISection)
                text.Append(((ISection)_page).Dump());
            // Panels no longer in the tree are skipped, and a custom page's own answers are left
            // out.
            foreach (AnswerPanel answer in _answers.Where(a => a.Parent != null && !(_page is CustomSection && ((CustomSection)_page).LIST_OF_APPRAISAL_ANSWERS.Contains(a))))
                text.AppendLine(string.Format("{0},{1}", answer.QuestionText, answer.Value));
            foreach (ISection section in Sections)
                text.Append(section.Dump());
            return text.ToString();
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

        public void Dispose()
        {
            // Handlers are detached first, so a change of the items no longer schedules ShowUnits
            // for this section.
            _unsubscribe?.Invoke();
            foreach (ISection section in Sections)
                section.Dispose();
            Sections.Clear();
            if (_page is CustomSection)
                ((CustomSection)_page).Dispose();
            foreach (AnswerPanel answer in _answers)
                answer.Dispose();
            _answers.Clear();
            Content = null;
        }

        #endregion
    }
}

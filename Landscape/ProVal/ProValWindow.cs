using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Interfaces;
using Landscape.Data;
using Landscape.Plugin;
using MibeTo;
using ProValLS.BusinessRules;
using ProValPlugin;
using SelleRia;

namespace Landscape.ProVal
{
    /// <summary>
    /// The document tab of an appraisal being edited: the section map at the left (with a filter box), the sections
    /// of the appraisal's type at the right, one Section each. Closing it saves or discards the appraisal as its
    /// close button (wCloseAppraisal) was told and releases the lock.
    /// </summary>
    public class ProValWindow : ProValWindowBase
    {
        /// <summary>
        /// A dependency property rather than a plain one, so bindings and styles can target the
        /// window's title.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(ProValWindow));

        private readonly StackPanel _sections = new StackPanel();
        private readonly DRABETROSectionMapTreeView _map = new DRABETROSectionMapTreeView();
        private readonly TextBox _filter = new TextBox { Margin = new Thickness(2) };
        private readonly DockPanel _mapPanel = new DockPanel { Width = 250 };
        private readonly ObservableCollection<SectionMapItem> _mapItems = new ObservableCollection<SectionMapItem>();
        private IHaveAppraisal _currentAppraisal;

        public ProValWindow()
        {
            Sections = new List<Section>();
            _map.SectionMapItems = _mapItems;
            _map.MouseUpOnItemEvent += Map_MouseUpOnItem;
            // Every keystroke re-filters every root map item against the whole text in the box.
            _filter.TextChanged += (s, e) => FilterSectionMap();
            _filter.ToolTip = "Find a section or question".LocalisedWithComment("Tooltip");

            DockPanel.SetDock(_filter, Dock.Top);
            _mapPanel.Children.Add(_filter);
            _mapPanel.Children.Add(_map);

            var layout = new DockPanel();
            DockPanel.SetDock(_mapPanel, Dock.Left);
            layout.Children.Add(_mapPanel);
            layout.Children.Add(new ScrollViewer { Content = _sections, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = layout;

            // the main menu's Edit commands go to the cell that has the focus; Undo and Redo to the appraisal of the tab shown
            AddHandler(Keyboard.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler((s, e) => Plugin.CurrentFocusedItem = FocusedItem(e.NewFocus as FrameworkElement)));
            // These handlers sit on the plug-in's single instance. DisposeSections removes them,
            // or a closed window would stay referenced and keep answering Undo and Redo.
            Plugin.Instance.UndoEvent += Plugin_UndoEvent;
            Plugin.Instance.RedoEvent += Plugin_RedoEvent;
        }

        /// <summary>
        /// Walks up the visual tree from the focused element to the nearest IMenus. It returns null
        /// when there is none, so focus outside a cell clears the current focused item.
        /// </summary>
        private static IMenus FocusedItem(FrameworkElement element)
        {
            while (element != null && !(element is IMenus))
                element = LandscapeHelper.VisualTreeHelperEx.GetParent(element) as FrameworkElement;
            return element as IMenus;
        }

        private void Plugin_UndoEvent(object sender, EventArgs e)
        {
            // Every open window receives the event. The IsVisible test keeps hidden windows from
            // undoing their own appraisals as well.
            if (IsVisible)
                (CurrentAppraisal as cAppraisalSharedProperies)?.ActionTracker?.Undo();
        }

        private void Plugin_RedoEvent(object sender, EventArgs e)
        {
            if (IsVisible)
                (CurrentAppraisal as cAppraisalSharedProperies)?.ActionTracker?.Redo();
        }

        /// <summary>
        /// The host of the plug-in (its tabs, tree and status bar).
        /// </summary>
        public static IHost2 Host { get; set; }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// The user who held the lock of the appraisal when it was opened (null: it was not locked).
        /// </summary>
        public Guid? WasLockedBy { get; set; }

        /// <summary>
        /// The root sections of the appraisal.
        /// </summary>
        public List<Section> Sections { get; private set; }

        /// <summary>
        /// The section last chosen in the section map (the first one to begin with).
        /// </summary>
        public Section CurrentSection { get; private set; }

        public override IHaveAppraisal CurrentAppraisal
        {
            // A value set here, as Preview does, overrides the base's appraisal. Setting null
            // falls back to the base again.
            get { return _currentAppraisal ?? base.CurrentAppraisal; }
            set { _currentAppraisal = value; }
        }

        public override IHaveAppraisal Load(IEditableAppraisal appraisal, bool loadSectionsOnStartup, TreeNode node, bool continueWhereLastLeftOff)
        {
            IHaveAppraisal loaded = base.Load(appraisal, loadSectionsOnStartup, node, continueWhereLastLeftOff);
            // Only a ProVal appraisal gets sections and a map. Any other result is returned with
            // an empty window.
            if (loaded is IProVal)
                ShowSections((IProVal)loaded, loadSectionsOnStartup);
            return loaded;
        }

        /// <summary>
        /// Creates a Section for each root section of the appraisal's type and the section map of the type.
        /// </summary>
        protected void ShowSections(IProVal proVal, bool loadAll)
        {
            // The type is the appraisal's own type for sequences when it has one. Otherwise it is
            // Consolidation for a consolidation, and the connection's default type for anything
            // else.
            AppraisalType type = (proVal.Appraisal as Appraisal)?.AppraisalTypeForSequences
                ?? (proVal.Appraisal.IsConsolidation ? AppraisalType.Consolidation : Connection.DefaultAppraisalType);
            AQSType aqsType = proVal.Appraisal.AQSType;

            var infos = new SectionMapItemInfos();
            var questions = new Dictionary<Guid, AppraisalQuestion>();
            // One counter runs through the whole recursion (passed by ref), so map entries are
            // numbered depth-first. Example: root A with questions q1 and q2 and child section B
            // gives A=0, q1=1, q2=2, B=3.
            int order = 0;
            foreach (AppraisalSection root in AppraisalSection.GetRootSections(type, aqsType).Where(s => !s.Hidden))
            {
                var section = new Section(proVal, root, type, aqsType);
                Sections.Add(section);
                _sections.Children.Add(section);
                // Without loadAll a section stays unloaded until the map opens it through
                // EnsureLoaded.
                if (loadAll)
                    section.EnsureLoaded();
                AddToSectionMap(infos, questions, root, type, aqsType, ref order);
            }
            // Null when the type has no visible root section.
            CurrentSection = Sections.FirstOrDefault();

            // Question entries carry their section's ids as well, so only parentless entries
            // without a QuestionID become top-level map items. The rest are reached through infos.
            foreach (SectionMapItemInfo root in infos.Where(i => i.ParentSectionID == null && !i.QuestionID.HasValue))
                _mapItems.Add(new SectionMapItem(null, infos, root, false, questions));
        }

        /// <summary>
        /// Adds the section, then its non-null questions, then its visible child sections
        /// recursively. Hidden child sections are skipped along with everything under them.
        /// </summary>
        private static void AddToSectionMap(SectionMapItemInfos infos, Dictionary<Guid, AppraisalQuestion> questions, AppraisalSection section,
            AppraisalType type, AQSType aqsType, ref int order)
        {
            infos.Add(new SectionMapItemInfo(section.asID, section.asParentID, section.LocalisedName, order++));
            foreach (AppraisalQuestion question in section.GetQuestions(type, aqsType).Where(q => q != null))
            {
                // Assigning by key lets a question reached twice replace the earlier entry, where
                // Add would throw.
                questions[question.aqID] = question;
                infos.Add(new SectionMapItemInfo(section.asID, section.asParentID, question.aqID, question.LocalisedQuestion, order++));
            }
            foreach (AppraisalSection child in section.GetChildSections(type, aqsType).Where(s => !s.Hidden))
                AddToSectionMap(infos, questions, child, type, aqsType, ref order);
        }

        private void FilterSectionMap()
        {
            // An empty box is passed on like any other text, with FilterOptions.None.
            foreach (SectionMapItem item in _mapItems)
                item.Filter(_filter.Text, FilterOptions.None);
        }

        /// <summary>
        /// Opens the section chosen in the map (and the sections it stands in) and scrolls to it.
        /// </summary>
        private void Map_MouseUpOnItem(object sender, MouseButtonEventArgs e)
        {
            var item = _map.SelectedItem as SectionMapItem;
            if (item == null)
                return;

            IEnumerable<Section> level = Sections;
            Section found = null;
            // The search starts among the root sections, so ParentSections must list ids from the
            // root down. Each match is loaded before its own child sections are searched. An
            // unknown id stops the walk at the deepest match so far.
            foreach (Guid id in item.ParentSections)
            {
                Section next = level.FirstOrDefault(s => s.AppSection.asID == id);
                if (next == null)
                    break;
                found = next;
                found.EnsureLoaded();
                level = found.Sections.OfType<Section>();
            }
            // No root matched: CurrentSection is left as it was and nothing scrolls.
            if (found == null)
                return;
            CurrentSection = found;
            found.Show();
        }

        /// <summary>
        /// ExpandAll opens every section, or closes them all when all are open.
        /// </summary>
        public override void KeyDownCombination(KeyDownCombinations combination)
        {
            if (combination != KeyDownCombinations.ExpandAll)
                return;
            // One closed root section is enough for the command to open all of them; they are
            // closed only when every one is already open. Closing resets just the root sections'
            // IsExpanded.
            bool expand = Sections.Any(s => !s.IsExpanded);
            foreach (Section section in Sections)
            {
                if (expand)
                    section.Expand(true);
                else
                    section.IsExpanded = false;
            }
        }

        /// <summary>
        /// Shows or hides the section map.
        /// </summary>
        public override void ExpandSectionMap()
        {
            _mapPanel.Visibility = _mapPanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Saves or discards the appraisal as the close button says; false keeps the tab open.
        /// </summary>
        public override bool CloseTab(ICloseButton close)
        {
            var button = close as wCloseAppraisal;
            // Without a wCloseAppraisal (any other close button, or none) the appraisal is saved.
            ExitOption choice = button != null ? button.Choice : ExitOption.Save;
            var proVal = CurrentAppraisal as IProVal;

            if (choice == ExitOption.Cancel)
                return false;
            // Save needs a ProVal appraisal, and also a savable button when there is one.
            // Otherwise a Save choice saves nothing but still runs the cleanup below.
            if (choice == ExitOption.Save && proVal != null && (button == null || button.IsSavable))
            {
                string saved = proVal.Save(false);
                // Save returns null on failure: the audit records it as unsuccessful and the
                // status bar names the scheme.
                Plugin.UpdateAppraisalAudit(AppraisalAuditActionCode.Save, AppraisalId, saved != null, Guid.Empty);
                if (saved == null)
                    Host?.AddStatus(string.Format("{0} could not be saved".LocalisedWithComment("Status bar"), proVal.SchemeName.GetValue()));
            }
            else if (choice == ExitOption.Discard)
            {
                // the auto-save has written the changes into the appraisal: it gets back the XML of the snapshot taken
                // when it was opened (and the save worker may write no more)
                var shared = proVal as cAppraisalSharedProperies;
                // The snapshot is the undeleted appraisal whose aSnapshotOfAppraisalID is this
                // one.
                Appraisal snapshot = Connection.Context.Appraisals.SingleEntity(a => a.aSnapshotOfAppraisalID == AppraisalId && !a.aDeleted);
                if (shared != null && shared.Appraisal != null && snapshot != null && !shared.IsReadOnly.GetValue())
                {
                    // Nothing is restored when there is no snapshot or the appraisal is already
                    // read-only. The Discard audit is written either way.
                    shared.IsReadOnly.SetValue(true);
                    shared.Appraisal.SetAppraisalXml(Landscape.Data.Appraisal.GetAppraisalXml(snapshot.aID, false));
                    shared.Appraisal.SubmitChanges();
                }
                Plugin.UpdateAppraisalAudit(AppraisalAuditActionCode.Discard, AppraisalId, true, Guid.Empty);
            }

            // Runs after the Discard branch has read its snapshot, and runs for Save and Discard
            // alike.
            Connection.Context.DeleteAllSnapshotsByAppraisalID(AppraisalId);
            if (proVal != null && proVal.Appraisal.OpenInReadOnlyMode && !proVal.Appraisal.IsConsolidation)
                Connection.Context.DeleteAppraisalImmediately(AppraisalId); // the "(Read Only)" copy that EditAppraisal made
            // The button's KeepLocked decides. Without such a button, the lock stays only if
            // someone held it when the appraisal was opened.
            if (TreeNode != null && !(button != null ? button.KeepLocked : WasLockedBy != null))
                TreeNode.Unlock();

            DisposeSections();
            return true;
        }

        protected void DisposeSections()
        {
            // Shared by CloseTab and the preview's close.
            Plugin.Instance.UndoEvent -= Plugin_UndoEvent;
            Plugin.Instance.RedoEvent -= Plugin_RedoEvent;
            // The plug-in's focused item is cleared only if it lies inside this window, so another
            // window's focus stays as it is.
            if (Plugin.CurrentFocusedItem is System.Windows.Media.Visual && ((System.Windows.Media.Visual)Plugin.CurrentFocusedItem).IsDescendantOf(this))
                Plugin.CurrentFocusedItem = null;
            // Sections are disposed before the appraisal they were built on, which is disposed
            // last.
            foreach (Section section in Sections)
                section.Dispose();
            Sections.Clear();
            _sections.Children.Clear();
            _mapItems.Clear();
            (CurrentAppraisal as IDisposable)?.Dispose();
        }
    }
}

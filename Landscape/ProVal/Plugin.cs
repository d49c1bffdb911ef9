/*
 * Builds the tree context menus for projects, appraisals and dwelling-type defaults, and handles
 * their clicks by copying, templating, locking, deleting and importing appraisals through the
 * shared Connection.Context. The plug-in is one lazily created instance. Menus carry the rights of
 * the user they were built for: the appraisal and unit-default menus are cached and dropped by
 * ForgetMenusOfAnotherUser when Connection.CurrentUser changes, while the project menu is built
 * anew on each read. The show-inactive and show-deleted toggles are read from and saved to the
 * user's preferences, and then the tree is rebuilt on the dispatcher through NotifyRebuildTree.
 * The handlers that make copies share one order of steps: a unique name, Clone, SubmitChanges, an
 * audit entry, and then a new tree node.
 */
namespace Landscape.ProVal
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.IO;
  using System.Linq;
  using System.Windows.Automation;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Input;
  using System.Windows.Interop;
  using System.Windows.Threading;

  using LandscapeHelper;

  using MibeTo;

  using Landscape.Data;
  using Landscape.Data.Helper;
  using Landscape.Plugin;
  using Landscape.ProVal.BusinessRules;

  using System.Windows;
  using System.IO.IsolatedStorage;
  using System.Xml.XPath;
  using Window = System.Windows.Window;
  using Permissions = MibeTo.Permissions;
  using SelleRia;
  using System.Windows.Data;
  using System.Windows.Documents;

  public partial class Plugin : IPlugin, IMenus
  {
    #region Instance, state and menus
    /// <summary>
    /// Backing field for Instance; it stays null until Instance is first read.
    /// </summary>
    private static Plugin _Instance;

    /// <summary>
    /// The plug-in that PluginList hands the host to.
    /// </summary>
    public static Plugin Instance
    {
      // Creates the plug-in on the first read and returns that same object afterwards. Because the
      // constructor is private, this is the only way to get an instance.
      get { return _Instance ?? (_Instance = new Plugin()); }
    }

    public static Version AssemblyVersion
    {
      // Version taken from the metadata of the assembly that contains Plugin.
      get { return typeof(Plugin).Assembly.GetName().Version; }
    }

    /// <summary>
    /// Private, so that Instance is the only way to obtain the object. It reads
    /// Connection.CurrentUser's preferences, so a user must be set before Instance is first read.
    /// </summary>
    private Plugin()
    {
      // Open editor windows; KeyDownCombination walks this list to find the window that shows a
      // given appraisal.
      OpenAppraisals = new List<object>();
      // read when PluginList hands over the host (after the log-on), before the host shows its view toggles; again with each project menu (the user logged on)
      _ShowInactiveAppraisals = ReadPreference(_ShowInactiveAppraisalsName);
      _ShowDeletedAppraisals = ReadPreference(_ShowDeletedAppraisalsName);
    }

    private IHost2 _Container;

    /// <summary>
    /// Used as the upName key of the stored user preference by ReadPreference, ShowInactive and
    /// InitProjectMenu; renaming it would stop the values already stored from being found.
    /// </summary>
    private const string _ShowInactiveAppraisalsName = "ShowInactiveAppraisals";
    private const string _ShowDeletedAppraisalsName = "ShowDeletedAppraisals";
    /// <summary>
    /// Static and internal, so other classes read the current toggle. It is refreshed from
    /// preferences in the constructor and again in each InitProjectMenu call.
    /// </summary>
    internal static bool _ShowInactiveAppraisals;
    internal static bool _ShowDeletedAppraisals;
    /// <summary>
    /// Unlike the two toggles above, it is not read from or written to preferences here;
    /// ctxOnlyMine only shows its value and its click sets ShowOnlyMyAppraisals.
    /// </summary>
    private static bool _ShowOnlyMyAppraisals;

    private bool archiveDeleted;
    private bool archiveSnapshots;
    private bool archiveInactive;

    /// <summary>
    /// File-dialog filter in "label|pattern" pairs joined by '|': four entries, and the last one
    /// matches any file.
    /// </summary>
    private const string OFD_FILTER = "ProVal appraisal (*.sdsappraisal)|*.sdsappraisal|XML file (*.xml)|*.xml|JSON file (*.json)|*.json|All files (*.*)|*.*";

    /// <summary>
    /// ThreadStatic gives each thread its own builder. A field initializer would run for only one
    /// thread, so the getter below creates the builder lazily on each thread's first use.
    /// </summary>
    [ThreadStatic] private static System.Text.StringBuilder _threadSafeStringBuilder;
    private static System.Text.StringBuilder threadSafeStringBuilder
    {
      get { return _threadSafeStringBuilder ?? (_threadSafeStringBuilder = new System.Text.StringBuilder()); }
    }

    /// <summary>
    /// Each ID is set as the WhatID of its menu item and passed to the DRABETROMenuItem
    /// constructor. PROPERTIES_ID and DELETE_ID serve in both the appraisal and unit-default menus,
    /// so one permission key covers the item in either menu.
    /// </summary>
    private static readonly Guid PROPERTIES_ID = new Guid("0A2285C0-A615-40F3-85FF-A96A3EDFA505");
    private static readonly Guid DELETE_ID = new Guid("42EF34B1-7ECC-4B39-9DC5-C59B27315B63");
    private static readonly Guid PREVIEW_ID = new Guid("FECFAA39-0BD6-4162-96EC-1E14726725D4");
    private static readonly Guid EDIT_ID = new Guid("F41BE267-75D0-44BA-A96E-68BE5928897C");
    private static readonly Guid RENAME_ID = new Guid("48EDE576-5D8C-4835-B5C7-D3368E59262E");
    private static readonly Guid DELETE_TRASH_ID = new Guid("15D72E98-4F3B-4D8B-B518-652C9BC66A95");
    private static readonly Guid REMOVE_ID = new Guid("4F920D35-B8CB-42F3-8600-561742FF2AA2");
    private static readonly Guid LOCK_ID = new Guid("E20CE6C1-362B-4829-8C60-BD95785C647B");
    private static readonly Guid DUPLICATE_ID = new Guid("CF629536-E89F-4754-B166-891FBB22E610");
    private static readonly Guid SAVE_AS_TEMPLATE_ID = new Guid("E1DF3328-1724-4BD2-95AB-3392A9CDB635");
    private static readonly Guid SAVE_AS_APP_ID = new Guid("166F3D9C-6A98-44FB-A0D9-C6C6BB11B20A");
    private static readonly Guid CREATE_FROM_TEMPLATE_ID = new Guid("D5CEC860-47DA-415B-AB1D-AF894287B02C");
    private static readonly Guid CONVERT_DUAL_CASHFLOW_TO_SINGLE_CASHFLOW_ID = new Guid("E3B0AAAE-5F42-445B-83D7-341CC22D763F");
    private static readonly Guid CUT_ID = new Guid("8EF4C147-19CF-43A3-99FD-F0AE091A77EB");
    private static readonly Guid COPY_ID = new Guid("AB00A15D-CDCD-4946-A439-070939D59B82");
    private static readonly Guid SHOW_MAP_ID = new Guid("CA228D96-4F76-4508-95A2-310F46AF54CF");
    private static readonly Guid CAT_IMPORT_ID = new Guid("D3AE3E5B-742D-483F-92FB-B3B7AC39766B");

    /// <summary>
    /// Kept in fields so that the click lambdas can read IsChecked and ShowInactive/ShowDeleted can
    /// set it. Each InitProjectMenu call replaces them, so they refer to the latest project menu,
    /// and ShowInactive/ShowDeleted need that menu to have been built once.
    /// </summary>
    private MenuItem ctxShowInactive;
    private MenuItem ctxShowDeleted;
    private MenuItem ctxOnlyMine;

    /// <summary>
    /// Cached menus: null until first read, and null again after ForgetMenusOfAnotherUser sees a
    /// different user.
    /// </summary>
    private ContextMenu _AppraisalMenu;
    private ContextMenu _ReadOnlyAppraisalMenu;
    private ContextMenu _UnitDefaultMenu;

    // built anew for each tree the host builds (a menu item stands in one menu only), with the rights of the user logged on;
    // the appraisal menus are built when first asked for
    private List<MenuItem> ProjectMenu
    {
      // Each read returns a new list of new items, so two reads never share items.
      get { return InitProjectMenu(); }
    }

    public ContextMenu AppraisalMenu
    {
      // ForgetMenusOfAnotherUser runs first so that a menu cached for the previous user is cleared
      // before the ?? test could return it. This menu is built with readOnly false, and
      // ReadOnlyAppraisalMenu with true.
      get { ForgetMenusOfAnotherUser(); return _AppraisalMenu ?? (_AppraisalMenu = InitTreeContextMenu(false)); }
    }

    public ContextMenu ReadOnlyAppraisalMenu
    {
      get { ForgetMenusOfAnotherUser(); return _ReadOnlyAppraisalMenu ?? (_ReadOnlyAppraisalMenu = InitTreeContextMenu(true)); }
    }

    public ContextMenu UnitDefaultMenu
    {
      // Unlike the two appraisal menus, its read-only flag comes from the current user at build
      // time, not from a fixed argument.
      get { ForgetMenusOfAnotherUser(); return _UnitDefaultMenu ?? (_UnitDefaultMenu = InitUnitDefaultContextMenu(Connection.CurrentUser.IsReadOnlyUser)); }
    }

    /// <summary>
    /// The user the cached menus were built for. It starts null, so the first menu read records the
    /// current user.
    /// </summary>
    private Landscape.Data.User _MenusUser;

    // the menus hold the rights of the user they were built for: after a log-on as another user they are built anew
    private void ForgetMenusOfAnotherUser()
    {
      // While the same user stays logged on, the cached menus are kept. Otherwise all three are
      // dropped together and rebuilt on their next read with the new user's rights.
      if (_MenusUser == Connection.CurrentUser)
        return;
      _AppraisalMenu = _ReadOnlyAppraisalMenu = _UnitDefaultMenu = null;
      _MenusUser = Connection.CurrentUser;
    }

    private static bool ReadPreference(string name)
    {
      // With duplicate names the first match wins.
      var preference = Connection.CurrentUser.UserPreferences.FirstOrDefault(up => up.upName == name);
      // Only a stored boxed bool true gives true; a missing preference, a null value or a value of
      // another type gives false.
      return preference?.upValue is bool && (bool)preference.upValue;
    }

    private List<MenuItem> InitProjectMenu()
    {
      // Refreshed on every build so that after a log-on as another user the check marks below show
      // that user's stored choices.
      _ShowInactiveAppraisals = ReadPreference(_ShowInactiveAppraisalsName);
      _ShowDeletedAppraisals = ReadPreference(_ShowDeletedAppraisalsName);
      var readOnly = Connection.CurrentUser.IsReadOnlyUser;
      var menu = new List<MenuItem>();

      // Disabled for read-only users, but its type sub-items are still built. Types with
      // atIsVisible false are left out, and the rest are ordered by atOrder.
      var newMenu = new DRABETROMenuItem { Name = "ctxNew", Header = International.LocalisedWithComment("New Appraisal", "Menu option"), IsEnabled = !readOnly };
      newMenu.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Projects_NewAppraisal");
      foreach (var type in Connection.Context.AppraisalTypes.Where(t => t.atIsVisible).OrderBy(t => t.atOrder))
      {
        // The appraisal type travels in Tag for the click handler.
        var typeItem = new DRABETROMenuItem { Header = International.LocalisedWithComment(type.atName, "What type of appraisal is this?"), Tag = type };
        typeItem.Click += this.ctxNewAppraisalTypeMenu_Click;
        newMenu.Items.Add(typeItem);
      }
      menu.Add(newMenu);

      var fromTemplate = new DRABETROMenuItem { Name = "ctxNewFromTemplate", Header = International.LocalisedWithComment("New from Template", "Menu option"), IsEnabled = !readOnly };
      // Placeholder child: a WPF MenuItem with no items shows no submenu and raises no
      // SubmenuOpened, so one empty item makes the submenu openable until the real items are
      // loaded.
      fromTemplate.Items.Add(new MenuItem());
      fromTemplate.SubmenuOpened += (sender, e) =>
      {
        // SubmenuOpened bubbles up from the nested project submenus, so only the opening of this
        // item itself reloads the list; otherwise opening a folder would replace the list that
        // holds it.
        if (e.OriginalSource != fromTemplate)
          return;
        // WPF refuses to set ItemsSource while Items holds entries, so the placeholder is cleared
        // on the first opening only. ToList runs the lazy template query once per opening, so
        // templates added since the last opening appear.
        if (fromTemplate.ItemsSource == null)
          fromTemplate.Items.Clear();
        fromTemplate.ItemsSource = this.DefaultAppraisalsMenuItems.ToList();
      };
      menu.Add(fromTemplate);

      menu.Add(NewProjectMenuItem("ctxImport", "Import Appraisal...", this.ctxImportXML_Click, readOnly));
      menu.Add(NewProjectMenuItem("ctxImportUnit", "Import as Dwelling Type...", this.ctxImportUnitXML_Click, readOnly));
      // Archive passes false, so it stays enabled for read-only users as well.
      menu.Add(NewProjectMenuItem("ctxArchive", "Archive...", this.ctxArchive_Click, false));
      menu.Add(NewProjectMenuItem("ctxCopyStructure", "Copy Structure", this.ctxCopyStructure_Click, readOnly));

      // A checkable item flips IsChecked before Click is raised, so the lambda passes the new
      // state. It reads the field when clicked, which is the item assigned just below.
      ctxShowInactive = NewProjectMenuItem("ctxShowInactive", "Show Inactive Appraisals", (sender, e) => ShowInactive(ctxShowInactive.IsChecked), false);
      ctxShowInactive.IsCheckable = true;
      ctxShowInactive.IsChecked = _ShowInactiveAppraisals;
      menu.Add(ctxShowInactive);

      ctxShowDeleted = NewProjectMenuItem("ctxShowDeleted", "Show Deleted Appraisals", (sender, e) => ShowDeleted(ctxShowDeleted.IsChecked), false);
      ctxShowDeleted.IsCheckable = true;
      ctxShowDeleted.IsChecked = _ShowDeletedAppraisals;
      menu.Add(ctxShowDeleted);

      // This toggle is not saved as a preference; it sets the flag and queues a tree rebuild.
      ctxOnlyMine = NewProjectMenuItem("ctxOnlyMine", "Show Only My Appraisals", (sender, e) => { ShowOnlyMyAppraisals = ctxOnlyMine.IsChecked; NotifyRebuildTree(); }, false);
      ctxOnlyMine.IsCheckable = true;
      ctxOnlyMine.IsChecked = _ShowOnlyMyAppraisals;
      menu.Add(ctxOnlyMine);

      return menu;
    }

    /// <summary>
    /// Name must start with a three-character prefix: Substring(3) turns "ctxImport" into the
    /// automation id "MainTreeContextMenu_Projects_Import", and a name shorter than three
    /// characters would throw.
    /// </summary>
    private static DRABETROMenuItem NewProjectMenuItem(string name, string header, RoutedEventHandler click, bool readOnly)
    {
      var item = new DRABETROMenuItem { Name = name, Header = International.LocalisedWithComment(header, "Menu option"), IsEnabled = !readOnly };
      item.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Projects_" + name.Substring(3));
      item.Click += click;
      return item;
    }

    /// <summary>
    /// Rebuilds the tree on the user interface's thread (also as a WaitCallback from the thread pool).
    /// </summary>
    public void NotifyRebuildTree(object state = null)
    {
      // Without a WPF Application (Current is null) it falls back to the dispatcher of the calling
      // thread. The object parameter only lets the method be passed as a WaitCallback; its value
      // isn't read.
      var dispatcher = System.Windows.Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
      // BeginInvoke queues RefreshTree and returns at once, so the rebuild happens after the
      // caller's current work on the UI thread.
      dispatcher.BeginInvoke(new System.Action(this.RefreshTree));
    }

    private void NotifyHiddenElements(bool hidden)
    {
      // Sets the status only when elements are hidden and a host is present; with hidden false the
      // status text is left as it was.
      if (hidden && this.Container != null)
      {
        this.Container.Status = International.LocalisedWithComment("Only your own appraisals are shown", "Status bar");
      }
    }
    #endregion

    #region Reports
    private static IEnumerable<Report> ReportsTable
    {
      // Each read runs a new query and copies the rows into a list, so callers get a snapshot and
      // the filtering in GetChildReports runs in memory.
      get { return Connection.Context.GetTable<Report>().ToList(); }
    }

    public static IEnumerable<Interfaces.IReport> AllReports
    {
      get { return ReportsTable; }
    }

    public static IEnumerable<Interfaces.IReport> GetChildReports(Guid? parentID)
    {
      // A null parentID selects the root reports, whose rParentID is null.
      return ReportsTable.Where(r => r.rParentID == parentID);
    }

    /// <summary>
    /// Adds the reports of a report file (.sdsreport, as ReportData reads it) to the Reports table, each under a new rID,
    /// so that they are among the reports offered; returns their names (none when the file can't be read).
    /// </summary>
    public static List<string> ImportReports(string file)
    {
      var names = new List<string>();
      LandscapeDBDataContext context = null; // a context of its own, as Connection.Log's: a refused row stays out of the session's changes
      try
      {
        // A cloned context: the inserts below go into it and not into the main session's pending
        // changes.
        context = Connection.CloneContext();
        foreach (Interfaces.ReportData data in Interfaces.ReportData.ExtractReportData(file))
        {
          // rID is copied from the file's data, so importing the same report file twice can clash
          // with rows already stored.
          context.InsertOnSubmit(new Report(false)
          {
            rID = data.rID, rParentID = data.rParentID, rName = data.rName, rBaseTable = data.rBaseTable, rXsltHtml = data.XsltHtml, rXsltExcel = data.XsltExcel,
            rMinimumSelectedAppraisalCount = data.rMinimumSelectedAppraisalCount, rMaximumSelectedAppraisalCount = data.rMaximumSelectedAppraisalCount,
            rReadOnly = data.rReadOnly, rType = data.rType, rTagName = data.rTagName, rSqlQuery = data.rSqlQuery,
          });
          names.Add(data.rName);
        }
        // One SubmitChanges for all rows; LINQ to SQL wraps it in a transaction, so the reports
        // are stored all together or not at all.
        context.SubmitChanges();
      }
      catch (Exception e)
      {
        DebugOnlyBase.Break(e);
        // On any failure, including a file that can't be read, the caller gets an empty list and
        // so can tell that nothing was added.
        names.Clear();
      }
      finally
      {
        // Runs on success and on failure; the null check covers CloneContext throwing before a
        // context existed.
        context?.CloseConnection();
      }
      return names;
    }

    public static IEnumerable<Interfaces.IReport> RootAppraisalReports
    {
      // Root reports (without a parent) whose type is Standard or the type that applies to both
      // appraisals and consolidations.
      get { return GetChildReports(null).Where(r => r.rType == (byte)ProValPlugin.WebServer.Providers.ReportProvider.ReportType.Standard || r.rType == ReportType.APPRAISAL_AND_CONSOLIDATION); }
    }

    public static IEnumerable<Interfaces.IReport> RootConsolidationReports
    {
      get { return GetChildReports(null).Where(r => r.rType == (byte)ProValPlugin.WebServer.Providers.ReportProvider.ReportType.Combine || r.rType == ReportType.APPRAISAL_AND_CONSOLIDATION); }
    }

    public static IEnumerable<Interfaces.IReport> RootMultiSelectReports
    {
      // Root reports of the batch type.
      get { return GetChildReports(null).Where(r => r.rType == EReportType.ERT_Batch); }
    }
    #endregion

    /// <summary>
    /// The ShowCombinedCashflow setting of the first element of the given name in an appraisal's xml (as an attribute,
    /// or as the answer it holds, like cConsolidation.Load reads it); null when it holds none.
    /// </summary>
    public static bool? GetShowCombinedCashflowAttributeValue(string xml, string element)
    {
      // The attribute on the element is tried first.
      var value = LandscapeHelper.Helper.GetFirstXMLAttribute(element, xml, "ShowCombinedCashflow");
      // Falls back to parsing only when no attribute value was found and the text occurs at all;
      // the cheap Contains check avoids parsing xml that can't hold the setting. Malformed xml
      // then throws from XElement.Parse.
      if (string.IsNullOrWhiteSpace(value) && !string.IsNullOrEmpty(xml) && xml.Contains("ShowCombinedCashflow"))
      {
        var holder = System.Xml.Linq.XElement.Parse(xml).DescendantsAndSelf(element).FirstOrDefault();
        // Expects a child of the form <ShowCombinedCashflow Value="true"/> on the first matching
        // element; any missing link in the chain gives null.
        value = holder?.Element("ShowCombinedCashflow")?.Attribute("Value")?.Value;
      }

      bool result;
      // TryParse ignores case, so "True" and "false" parse; any other text, for example "1" or
      // "yes", gives null.
      return bool.TryParse(value, out result) ? result : (bool?)null;
    }

    #region Appraisal menu handlers
    /// <summary>
    /// Toggles each node separately: locked nodes are unlocked and the others are locked, so a
    /// mixed selection is flipped node by node rather than set to one state.
    /// </summary>
    private void ctxLock_Click(object sender, RoutedEventArgs e)
    {
      System.Converter.WriteToLog(() => "ctxLock clicked");
      // ToList takes a snapshot so that locking, which can change the selection, doesn't break the
      // loop.
      foreach (var node in Container.SelectedNodes.ToList())
      {
        if (node == null)
        {
          continue;
        }

        if (Connection.Context.IsLocked(node.ID))
        {
          node.Unlock();
        }
        else
        {
          node.Lock();
        }
      }

      this.Container.UpdateLastEditionTree();
    }

    private void ctxClone_Click(object sender, RoutedEventArgs e)
    {
      System.Converter.WriteToLog(() => "ctxClone clicked");
      foreach (var node in Container.SelectedNodes.ToList())
      {
        var appraisal = node?.Tag as Appraisal;
        // Consolidations and nodes that don't hold an Appraisal are skipped without a message.
        if (appraisal == null || appraisal.AppraisalType.atIsConsolidation)
        {
          continue;
        }

        // "Offices" becomes "Offices (copy)", made unique within the source appraisal's project.
        var name = GetUniqueName(string.Format(International.LocalisedWithComment("{0} (copy)", "Name of a duplicated appraisal: 0=appraisal name"), appraisal.aName), appraisal.Project);
        var copy = appraisal.Clone(name, appraisal.Project, true);
        // The copy is saved before the audit entry refers to copy.aID and before it is shown as a
        // node.
        Connection.SubmitChanges(Connection.Context, true);
        UpdateAppraisalAudit(AppraisalAuditActionCode.Copy, appraisal.aID, true, copy.aID);
        AddAppraisalNode(node.ParentNode, copy, false, false);
      }
    }

    private void ctxSaveAsDefault_Click(object sender, RoutedEventArgs e)
    {
      System.Converter.WriteToLog(() => "ctxSaveAsDefault clicked");
      foreach (var node in Container.SelectedNodes.ToList())
      {
        var appraisal = node?.Tag as Appraisal;
        // Templates and consolidations are skipped, so only ordinary appraisals become templates.
        if (appraisal == null || appraisal.aIsDefault || appraisal.AppraisalType.atIsConsolidation)
        {
          continue;
        }

        var template = CreateTemplate(appraisal, appraisal.Project);
        AddAppraisalNode(node.ParentNode, template, false, false);
      }
    }

    private void ctxSaveAsAppraisal_Click(object sender, RoutedEventArgs e)
    {
      System.Converter.WriteToLog(() => "ctxSaveAsAppraisal clicked");
      foreach (var node in Container.SelectedNodes.ToList())
      {
        var appraisal = node?.Tag as Appraisal;
        if (appraisal == null)
        {
          continue;
        }

        // a deleted appraisal is saved again as a new active appraisal in the unfiled folder
        var project = Connection.DefaultProject;
        // The original name is kept but made unique within the default project. The active flag is
        // set after Clone and before saving, so the saved copy is active.
        var copy = appraisal.Clone(GetUniqueName(appraisal.aName, project), project, true);
        copy.aIsActive = true;
        Connection.SubmitChanges(Connection.Context, true);
        UpdateAppraisalAudit(AppraisalAuditActionCode.Copy, appraisal.aID, true, copy.aID);
        // The node goes under the default project's tree node, not under the node that was
        // clicked.
        AddAppraisalNode(Container.FindNode(project.pID), copy, false, false);
      }
    }

    private void ctxCreateFromTemplate_Click(object sender, RoutedEventArgs e)
    {
      System.Converter.WriteToLog(() => "ctxCreateFromTemplate clicked");
      foreach (var node in Container.SelectedNodes.ToList())
      {
        var template = node?.Tag as Appraisal;
        // Only nodes holding a template (aIsDefault) are acted on; other selected nodes are
        // ignored.
        if (template != null && template.aIsDefault)
        {
          this.CreateFromTemplate(template, node);
        }
      }
    }

    private void ctxConvertDualCashflowToSingleCashflow_Click(object sender, RoutedEventArgs e)
    {
      System.Converter.WriteToLog(() => "ctxConvertDualCashflowToSingleCashflow clicked");
      foreach (var node in Container.SelectedNodes.ToList())
      {
        var appraisal = node?.Tag as Appraisal;
        if (appraisal == null || appraisal.AppraisalType.atIsConsolidation)
        {
          continue;
        }

        // "Offices" becomes "Offices (single cashflow)", unique in the same project.
        var name = GetUniqueName(string.Format(International.LocalisedWithComment("{0} (single cashflow)", "Name of the single-cashflow version of an appraisal: 0=appraisal name"), appraisal.aName), appraisal.Project);
        var copy = appraisal.Clone(name, appraisal.Project, true);
        Connection.SubmitChanges(Connection.Context, true);
        // The conversion runs on the copy after it has been saved, so the source appraisal is left
        // unchanged.
        ProValLS.BusinessRules.DualCashflowToSingleCashflowConverter.Convert(copy);
        UpdateAppraisalAudit(AppraisalAuditActionCode.Copy, appraisal.aID, true, copy.aID);
        AddAppraisalNode(node.ParentNode, copy, false, false);
      }
    }
    #endregion

    #region Templates
    /// <summary>
    /// A template (default appraisal) made from the appraisal, in the given project.
    /// </summary>
    public Appraisal CreateTemplate(Appraisal appraisal, Project project)
    {
      // "Offices" becomes "Offices Template", then GetUniqueName makes it unique within the target
      // project.
      var name = GetUniqueName(string.Format(International.LocalisedWithComment("{0} Template", "Default name for a template made from an appraisal: 0=appraisal name"), appraisal.aName), project);
      var template = appraisal.Clone(name, project, true);
      // The copy is marked as a template, and its link to any template the source was made from is
      // cleared.
      template.aIsDefault = true;
      template.aDefaultID = null;
      Connection.SubmitChanges(Connection.Context, true);
      UpdateAppraisalAudit(AppraisalAuditActionCode.Copy, appraisal.aID, true, template.aID);
      return template;
    }

    /// <summary>
    /// A new appraisal made from the template, in the project of the node (the unfiled folder without one), opened for editing.
    /// </summary>
    private void CreateFromTemplate(Appraisal template, TreeNode node)
    {
      var project = CurrentProject(node);
      var name = string.Format(
        International.LocalisedWithComment("New {0} {1} ({2})", "Default name for a new apraisal from a template: 0=template name, 1=date, 2=user"),
        template.aName.Replace("Template", "Appraisal"),
        DateTime.Today.ToShortDateString(),
        Connection.CurrentUser.uName);

      var appraisal = template.Clone(GetUniqueName(name, project), project, true);
      appraisal.aIsDefault = false;
      // Unlike CreateTemplate, the new appraisal keeps a link to its template and is owned by the
      // current user.
      appraisal.aDefaultID = template.aID;
      appraisal.aOwnerID = Connection.CurrentUser.uID;
      appraisal.IsNew = true;
      Connection.SubmitChanges(Connection.Context, true);
      UpdateAppraisalAudit(AppraisalAuditActionCode.Create, appraisal.aID, true, template.aID);

      var projectNode = Container.FindNode(project.pID);
      // When the project has no node in the tree, no node is added and Edit receives null as the
      // node.
      var added = projectNode == null ? null : AddAppraisalNode(projectNode, appraisal, false, false);
      Edit(appraisal, added, true, true, true, false);
    }
    #endregion

    public void ShowInactive(bool show)
    {
      // The preference is looked up before the flag changes; a missing one is created with this
      // user's ID under the same name that ReadPreference reads.
      var preference = Connection.CurrentUser.UserPreferences.FirstOrDefault(up => up.upName == _ShowInactiveAppraisalsName);
      this.ShowInactiveAppraisals = show;
      // Setting IsChecked here keeps the menu in step when the method is called from elsewhere
      // than the menu item.
      this.ctxShowInactive.IsChecked = show;

      if (preference == null)
      {
        preference = UserPreference.Create(Connection.CurrentUser.uID, _ShowInactiveAppraisalsName, Connection.Context);
      }

      preference.upValue = show;
      Connection.SubmitChanges(Connection.Context, false);
      // Queued after the save, so the rebuilt tree uses the new setting.
      this.NotifyRebuildTree();
    }

    public void ShowDeleted(bool show)
    {
      var preference = Connection.CurrentUser.UserPreferences.FirstOrDefault(up => up.upName == _ShowDeletedAppraisalsName);
      this.ShowDeletedAppraisals = show;
      this.ctxShowDeleted.IsChecked = show;

      if (preference == null)
      {
        preference = UserPreference.Create(Connection.CurrentUser.uID, _ShowDeletedAppraisalsName, Connection.Context);
      }

      preference.upValue = show;
      Connection.SubmitChanges(Connection.Context, false);
      // Same steps as ShowInactive, for deleted appraisals.
      this.NotifyRebuildTree();
    }

    private ContextMenu InitUnitDefaultContextMenu(bool readOnly)
    {
      var menu = new ContextMenu();
      menu.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_UnitDefaults");

      try
      {
        var item7 = new DRABETROMenuItem(PROPERTIES_ID, readOnly) { Name = "ctxProperties", Header = International.LocalisedWithComment("Properties", "Menu option"), Position = 1 };
        item7.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_UnitDefaults_Properties");
        item7.SetValue(Permissions.WhatIDProperty, PROPERTIES_ID);
        item7.SetValue(Permissions.DisplayNameProperty, "Properties");
        item7.Click += this.ctxProperties_Click;
        menu.Items.Add(item7);
        // Set again after the constructor so that the plain WPF IsEnabled matches the read-only
        // flag.
        item7.IsEnabled = !readOnly;

        var item9 = new DRABETROMenuItem(DELETE_ID, false) { Name = "ctxDelete", Header = International.LocalisedWithComment("Delete", "Menu option"), Position = 3 };
        item9.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_UnitDefaults_Delete");
        item9.SetValue(Permissions.WhatIDProperty, DELETE_ID);
        item9.SetValue(Permissions.DisplayNameProperty, "Delete");
        // Enabled follows CanDelete on whatever DataContext the item inherits from its menu.
        item9.SetBinding(MenuItem.IsEnabledProperty, new Binding() { Path = new PropertyPath("DataContext.CanDelete"), Source = item9, Mode = BindingMode.OneWay });
        item9.Click += this.ctxDelete_Click;
        menu.Items.Add(item9);
        // A local IsEnabled value replaces the CanDelete binding, so for read-only users Delete
        // stays disabled whatever CanDelete says.
        if (Connection.CurrentUser.IsReadOnlyUser)
        {
          item9.IsEnabled = false;
        }

        Landscape.Plugin.Permissions.SavePermissionsFor(menu);
      }
      catch (Exception ex)
      {
        // If building fails part-way, the menu is still returned with the items added so far.
        DebugOnly.Break(new LandscapeException("Unable to initialise context menu", ex));
      }

      return menu;
    }

    private ContextMenu InitTreeContextMenu(bool readOnly)
    {
      var menu = new ContextMenu();
      menu.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals");

      try
      {
        var item1 = new DRABETROMenuItem(PREVIEW_ID, false) { Name = "ctxOpen", Header = International.LocalisedWithComment("Open", "Menu option"), FontWeight = FontWeights.Bold, Position = 0 };
        item1.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_Open");
        item1.SetValue(Permissions.WhatIDProperty, PREVIEW_ID);
        item1.SetValue(Permissions.DisplayNameProperty, "Open");
        item1.Click += this.ctxPreview_Click;
        menu.Items.Add(item1);

        var item2 = new DRABETROMenuItem(EDIT_ID, false) { Name = "ctxEdit", Header = International.LocalisedWithComment("Edit", "Menu option"), Position = 0 };
        item2.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_Edit");
        item2.SetValue(Permissions.WhatIDProperty, EDIT_ID);
        item2.SetValue(Permissions.DisplayNameProperty, "Edit");
        item2.Click += this.ctxEdit_Click;
        menu.Items.Add(item2);

        var item11 = new DRABETROMenuItem { Name = "ctxRefresh", Header = International.LocalisedWithComment("Refresh", "Menu option"), Position = 0 };
        item11.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_Refresh");
        item11.SetValue(Permissions.DisplayNameProperty, "Refresh");
        item11.Click += this.ctxRefresh_Click;
        menu.Items.Add(item11);

        // The readOnly argument affects only Properties, Rename and Lock; the other items depend
        // on the user check further down and on their permissions.
        var item7 = new DRABETROMenuItem(PROPERTIES_ID, readOnly) { Name = "ctxProperties", Header = International.LocalisedWithComment("Properties", "Menu option"), Position = 1 };
        item7.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_Properties");
        item7.SetValue(Permissions.WhatIDProperty, PROPERTIES_ID);
        item7.SetValue(Permissions.DisplayNameProperty, "Properties");
        item7.Click += this.ctxProperties_Click;
        menu.Items.Add(item7);
        item7.IsEnabled = !readOnly;

        var item8 = new DRABETROMenuItem(RENAME_ID, false) { Name = "ctxRename", Header = International.LocalisedWithComment("Rename", "Menu option"), Position = 2 };
        item8.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_Rename");
        item8.SetValue(Permissions.WhatIDProperty, RENAME_ID);
        item8.SetValue(Permissions.DisplayNameProperty, "Rename");
        item8.Click += this.ctxRename_Click;
        menu.Items.Add(item8);
        item8.IsEnabled = !readOnly;

        var item9 = new DRABETROMenuItem(DELETE_ID, false) { Name = "ctxDelete", Header = International.LocalisedWithComment("Delete", "Menu option"), Position = 3 };
        item9.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_Delete");
        item9.SetValue(Permissions.WhatIDProperty, DELETE_ID);
        item9.SetValue(Permissions.DisplayNameProperty, "Delete");
        // As in the unit-default menu, this binding is replaced by a local false for read-only
        // users further down.
        item9.SetBinding(MenuItem.IsEnabledProperty, new Binding() { Path = new PropertyPath("DataContext.CanDelete"), Source = item9, Mode = BindingMode.OneWay });
        item9.Click += this.ctxDelete_Click;
        menu.Items.Add(item9);

        var item9d = new DRABETROMenuItem(DELETE_TRASH_ID, false) { Name = "ctxTrashDelete", Header = International.LocalisedWithComment("Delete Trash", "Menu option"), Position = 3 };
        item9d.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_TrashDelete");
        item9d.SetValue(Permissions.WhatIDProperty, DELETE_TRASH_ID);
        item9d.SetValue(Permissions.DisplayNameProperty, "Delete");
        item9d.Click += this.ctxTrashDelete_Click;
        menu.Items.Add(item9d);

        var item9b = new DRABETROMenuItem(REMOVE_ID, false) { Name = "ctxRemoveFromConsolidation", Header = "Remove from consolidation", Position = 3 };
        item9b.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_RemoveFromConsolidation");
        item9b.SetValue(Permissions.WhatIDProperty, REMOVE_ID);
        item9b.SetValue(Permissions.DisplayNameProperty, "Remove from consolidation");
        item9b.Click += this.ctxRemoveFromConsolidation_Click;
        menu.Items.Add(item9b);

        var item10 = new DRABETROMenuItem(LOCK_ID, false) { Name = "ctxLock", Header = International.LocalisedWithComment("Lock/Unlock", "Menu option"), Position = 4 };
        item10.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_Lock");
        item10.SetValue(Permissions.WhatIDProperty, LOCK_ID);
        item10.SetValue(Permissions.DisplayNameProperty, "Lock/Unlock");
        item10.Click += this.ctxLock_Click;
        menu.Items.Add(item10);
        item10.IsEnabled = !readOnly;

        var item17 = new DRABETROMenuItem(DUPLICATE_ID, false) { Name = "ctxDuplicate", Header = International.LocalisedWithComment("Duplicate", "Menu option"), Position = 5 };
        item17.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_Duplicate");
        item17.SetValue(Permissions.WhatIDProperty, DUPLICATE_ID);
        item17.SetValue(Permissions.DisplayNameProperty, "Duplicate");
        item17.Click += this.ctxClone_Click;
        menu.Items.Add(item17);

        var item18 = new DRABETROMenuItem(SAVE_AS_TEMPLATE_ID, false) { Name = "ctxSaveAsTemplate", Header = International.LocalisedWithComment("Save As Template...", "Menu option"), Position = 6 };
        item18.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_SaveAsDefault");
        item18.SetValue(Permissions.WhatIDProperty, SAVE_AS_TEMPLATE_ID);
        item18.SetValue(Permissions.DisplayNameProperty, "Save As Template...");
        item18.Click += this.ctxSaveAsDefault_Click;
        menu.Items.Add(item18);

        var item19 = new DRABETROMenuItem(SAVE_AS_APP_ID, false) { Name = "ctxSaveAsAppraisal", Header = International.LocalisedWithComment("Save As Appraisal...", "Menu option"), Position = 6 };
        item19.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_SaveAs");
        item19.SetValue(Permissions.WhatIDProperty, SAVE_AS_APP_ID);
        item19.SetValue(Permissions.DisplayNameProperty, "Save As Appraisal...");
        item19.Click += this.ctxSaveAsAppraisal_Click;
        menu.Items.Add(item19);

        var item20 = new DRABETROMenuItem(CREATE_FROM_TEMPLATE_ID, false) { Name = "ctxCreateFromTemplate", Header = International.LocalisedWithComment("Create from Template", "Menu option"), Position = 7 };
        item20.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_CreateFromTemplate");
        item20.SetValue(Permissions.WhatIDProperty, CREATE_FROM_TEMPLATE_ID);
        item20.SetValue(Permissions.DisplayNameProperty, "Create from Template");
        item20.Click += this.ctxCreateFromTemplate_Click;
        menu.Items.Add(item20);

        var item21 = new DRABETROMenuItem(CONVERT_DUAL_CASHFLOW_TO_SINGLE_CASHFLOW_ID, false) { Name = "ctxConvertDualCashflowToSingleCashflow", Header = International.LocalisedWithComment("Create single-cashflow version", "Menu option"), Position = 8 };
        item21.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_ConvertDualCashflowToSingleCashflow");
        item21.SetValue(Permissions.WhatIDProperty, CONVERT_DUAL_CASHFLOW_TO_SINGLE_CASHFLOW_ID);
        item21.SetValue(Permissions.DisplayNameProperty, "Create single-cashflow version");
        item21.Click += this.ctxConvertDualCashflowToSingleCashflow_Click;
        menu.Items.Add(item21);

        var item23 = new DRABETROMenuItem(CUT_ID, false) { Name = "ctxCut", Header = International.LocalisedWithComment("Cut", "Menu option"), Position = 15 };
        item23.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_Cut");
        item23.SetValue(Permissions.WhatIDProperty, CUT_ID);
        item23.SetValue(Permissions.DisplayNameProperty, "Cut");
        item23.Click += ctxCut_Click;
        menu.Items.Add(item23);

        var item24 = new DRABETROMenuItem(COPY_ID, false) { Name = "ctxCopy", Header = International.LocalisedWithComment("Copy", "Menu option"), Position = 16 };
        item24.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_Copy");
        item24.SetValue(Permissions.WhatIDProperty, COPY_ID);
        item24.SetValue(Permissions.DisplayNameProperty, "Copy");
        item24.Click += ctxCopy_Click;
        menu.Items.Add(item24);

        var item24b = new DRABETROMenuItem() { Name = "ctxPaste", Header = International.LocalisedWithComment("Paste", "Menu option"), Position = 16 };
        item24b.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_Paste");
        item24b.Click += ctxPaste_Click;
        menu.Items.Add(item24b);

        var item25 = new DRABETROMenuItem() { Name = "ctxFindAppraisal", Header = International.LocalisedWithComment("Find Appraisal", "Menu option"), Position = 17 };
        item25.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_FindAppraisal");
        item25.Click += this.ctxFindAppraisal_Click;
        menu.Items.Add(item25);

        var item26 = new DRABETROMenuItem(SHOW_MAP_ID, false) { Name = "ctxShowInMap", Header = International.LocalisedWithComment("Show in Map", "Menu option"), Position = 100 };
        item26.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_ShowInMap");
        item26.SetValue(Permissions.WhatIDProperty, SHOW_MAP_ID);
        item26.SetValue(Permissions.DisplayNameProperty, "Show in Map");
        item26.Click += this.ctxShowInMap_Click;
        menu.Items.Add(item26);

        var item28 = new DRABETROMenuItem(CAT_IMPORT_ID, false) { Name = "ctxCatalystImport", Header = International.LocalisedWithComment("Catalyst Import", "Menu option"), Position = 200 };
        item28.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_CatalystImport");
        item28.SetValue(Permissions.WhatIDProperty, CAT_IMPORT_ID);
        item28.SetValue(Permissions.DisplayNameProperty, "Import into Catalyst");
        item28.Click += this.ctxCatalystImport_Click;
        menu.Items.Add(item28);

        var item29 = new DRABETROMenuItem() { Name = "ctxExportXML", Header = International.LocalisedWithComment("Export...", "Menu option"), Position = 201 };
        item29.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_Export");
        item29.Click += this.ctxExportXML_Click;
        menu.Items.Add(item29);

        var item30 = new DRABETROMenuItem() { Name = "ctxSendToSDSforSupport", Header = International.LocalisedWithComment("Send to Support...", "Menu option"), Position = 202 };
        item30.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_Appraisals_SendToSupport");
        item30.Click += this.ctxSendToSDSforSupport_Click;
        menu.Items.Add(item30);

        // Checked against the logged-on user independently of the readOnly argument, so even the
        // non-read-only appraisal menu disables Rename, Delete, Cut and Copy for such a user.
        if (Connection.CurrentUser.IsReadOnlyUser)
        {
          item8.IsEnabled = false;
          item9.IsEnabled = false;
          item23.IsEnabled = false;
          item24.IsEnabled = false;
        }

        Landscape.Plugin.Permissions.SavePermissionsFor(menu);
      }
      catch (Exception ex)
      {
        DebugOnly.Break(new LandscapeException("Unable to initialise context menu", ex));
      }

      return menu;
    }

    /// <summary>
    /// Returns the item list of a project's submenu, creating it on first request. For C under B
    /// under A, a call for C creates the lists of C, B and A, puts C's item into B's list and B's
    /// into A's.
    /// </summary>
    private ObservableCollection<MenuItem> AddOrGetProjectMenuItems(Project project, Dictionary<Project, ObservableCollection<MenuItem>> projectMenus)
    {
      if (project == null)
      {
        throw new ArgumentException("Must have a project", "project");
      }
      
      // A project already present returns its list, so each project gets one submenu however many
      // templates it holds.
      if (projectMenus.ContainsKey(project))
      {
        return projectMenus[project];
      }

      var nodeItems = new ObservableCollection<MenuItem>();
      // Recorded before recursing into the parent, so a parent chain that leads back to this
      // project stops at this entry instead of recursing without end.
      projectMenus.Add(project, nodeItems);

      var parent = project.DirectParent;
      if (parent != null)
      {
        var siblings = AddOrGetProjectMenuItems(parent, projectMenus);
        var item = new DRABETROMenuItem() { Header = project.pName, ItemsSource = nodeItems };
        siblings.Add(item);
      }

      return nodeItems;
    }
    protected IEnumerable<MenuItem> DefaultAppraisalsMenuItems
    {
      get
      {
        // Synchronised first so that project names and parents are current before menus are built
        // from them.
        Connection.Context.Projects.SynchNow();

        var projectMenus = new Dictionary<Project, ObservableCollection<MenuItem>>();

        // Only active, undeleted templates that are not dwelling types are offered.
        var defaultAppraisals = Connection.Context.Appraisals
          .Where(appraisal => appraisal.aIsDefault && appraisal.aIsActive && !appraisal.aDeleted && !appraisal.AppraisalType.atIsDwellingType);

        // Templates are placed under their own project's submenu, and their ancestor folders are
        // created by AddOrGetProjectMenuItems.
        foreach (var appraisal in defaultAppraisals)
        {
          var project = appraisal.Project;
          var nodeItems = AddOrGetProjectMenuItems(project, projectMenus);
          var item = new MenuItem() { Header = appraisal.aName, Tag = appraisal };
          item.Click += this.newDefaultAppraisal_Click;
          nodeItems.Add(item);
        }

        // Only top-level projects are yielded; deeper ones are reached through the nested
        // ItemsSource lists. The method is an iterator, so each enumeration runs the whole query
        // again.
        foreach (var project in projectMenus.Keys)
        {
          if (project.DirectParent == null)
          {
            yield return new DRABETROMenuItem { Header = project.pName, ItemsSource = projectMenus[project] };
          }
        }
      }
    }

    private void newDefaultAppraisal_Click(object sender, RoutedEventArgs e)
    {
      System.Converter.WriteToLog(() => "newDefaultAppraisal clicked");
      // The template comes from the Tag set in DefaultAppraisalsMenuItems.
      var defaultAppraisal = (sender as MenuItem).Tag as Appraisal;
      // One new appraisal is made per selected node, in that node's project; with nothing
      // selected, nothing is created.
      foreach (var node in Container.SelectedNodes.ToList())
      {
        this.CreateFromTemplate(defaultAppraisal, node);
      }
    }

    private void ctxProperties_Click(object sender, RoutedEventArgs e)
    {
      System.Converter.WriteToLog(() => "ctxProperties clicked");

      var nodes = Container.SelectedNodes.ToList();
      foreach (var node in nodes)
      {
        if (node != null)
        {
          ShowProperties(node);
        }
      }
    }

    private void ctxRename_Click(object sender, RoutedEventArgs e)
    {
      System.Converter.WriteToLog(() => "ctxRename clicked");
      var nodes = Container.SelectedNodes.ToList();
      foreach (var node in nodes)
      {
        if (node != null)
        {
          node.IsEditing = true;
        }
      }

      // Called once after every selected node has been put into edit mode.
      this.Container.UpdateLastEditionTree();
    }


    #region New Open Methods
    private void ShowProperties(TreeNode node)
    {
      if (node == null)
      {
        return;
      }

      var control = new PPAppraisal(node, Container);
      // The control is shown with the node's lock state and context menu.
      this.Container.ShowControl(string.Format("{0} Properties", node.Header), null, node.Node_IsLock, Guid.NewGuid(), control, (IPlugin)this, false, node.ContextMenu);
    }

    #endregion

    private void ctxRemoveFromConsolidation_Click(object sender, RoutedEventArgs e)
    {
      // A null sender makes ctxDelete_Click ask the remove-from-consolidation question for a
      // single node; with several nodes selected, the multiple-delete question is asked instead.
      this.ctxDelete_Click(null, null);
    }

    private void ctxTrashDelete_Click(object sender, RoutedEventArgs e)
    {
      // Hands the whole selection to the host with no confirmation here.
      this.Container.DeleteAllSelectedNodes();
    }

    private void ctxDelete_Click(object sender, RoutedEventArgs e)
    {
      System.Converter.WriteToLog(() => "ctxDelete clicked");
      try
      {
        var nodes = Container.SelectedNodes;
        bool delete = false;
        var title = International.LocalisedWithComment("Delete Appraisal", "Title for confirmation asking if the user wishes to delete appraisals.");

        // An empty selection returns at once; the finally block still resets the cursor, but
        // UpdateLastEditionTree isn't called.
        if (nodes.Count < 1)
        {
          return;
        }

        if (nodes.Count > 1)
        {
          var answer = LandscapeHelper.International.MessageBox.Show(International.LocalisedWithComment("Are you sure you want to delete multiple appraisals. This action can not be undone.", "Confirmation asking if the user wishes to delete multiple appraisals."), title, System.Windows.Forms.MessageBoxButtons.YesNo);
          if (answer == System.Windows.Forms.DialogResult.Yes)
          {
            delete = true;
          }
        }
        else
        {
          var answer = System.Windows.Forms.DialogResult.No;
          // Sender tells the two single-node cases apart: a menu click asks about deleting, while
          // the null sender from ctxRemoveFromConsolidation_Click asks about removing from the
          // consolidation.
          if (sender != null)
          {
            answer = LandscapeHelper.International.MessageBox.Show(string.Format(International.LocalisedWithComment("Are you sure you want to delete {0}? This action can not be undone.", "Confirmation asking if the user wishes to delete a single appraisal. Appraisal name inserted at {0}."), nodes.First().Tag), title, System.Windows.Forms.MessageBoxButtons.YesNo);
          }
          else
          {
            var heading = International.LocalisedWithComment("Remove from Consolidation", "Title for confirmation asking if the user wishes to remove an item from a consolidation.");
            answer = LandscapeHelper.International.MessageBox.Show(string.Format(International.LocalisedWithComment("Are you sure you want to remove '{0}' from consolidation? This action can not be undone.", "Confirmation asking if the user wishes to remove an item from a consolidation. Item name inserted at {0}."), nodes.First().Tag), heading, System.Windows.Forms.MessageBoxButtons.YesNo);
          }
          if (answer == System.Windows.Forms.DialogResult.Yes)
          {
            delete = true;
          }
        }

        if (delete)
        {
          // Wait cursor during the deletes; the finally block clears it even on an exception.
          Mouse.OverrideCursor = Cursors.Wait;
          bool deleteAppraisalNodes = false;
          // A snapshot, because deleting can change the selection during the loop.
          foreach (var node in nodes.ToList())
          {
            if (node != null)
            {
              if (node.DeleteAll())
              {
                deleteAppraisalNodes = true;
              }              
            }
          }

          // The nodes are removed from the tree when any DeleteAll reports true, and then all
          // selected nodes are passed, not only those that reported true.
          if (deleteAppraisalNodes)
          {
            DeleteAppraisalNode(nodes.ToList());
          }
        }

        this.Container.UpdateLastEditionTree();
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    private bool QueryDelete(Appraisal appraisal)
    {
      // Deletes only after the user confirms; the result tells the caller whether anything was
      // deleted.
      if (Query(string.Format("Are you sure you want to delete '{0}'?", appraisal.aName)))
      {
        Delete(appraisal);
        return true;
      }

      return false;
    }

    private void Delete(Appraisal app)
    {
      try
      {
        // The log entry is written before the delete, so it exists even if DeleteAppraisal then
        // throws.
        Connection.Log(app.aProjectID, ActionType.Deleted, app.ToString(), string.Format("{0} deleted appraisal \"{1}\"", Connection.CurrentUser.uLogOnName, app.aName));
        Connection.Context.DeleteAppraisal(app.aID, Guid.Empty);
      }
      catch (Exception ex)
      {
        LandscapeHelper.DebugOnlyBase.Break(ex);
        // A failure is shown to the user and not rethrown.
        ShowMessage(ex.Message);
      }
    }

    public void KeyDownCombination(KeyDownCombinations combination, Guid currentAppraisalID)
    {
      foreach (var window in OpenAppraisals)
      {
        var win = window as IProValWindow;
        // Entries that aren't IProValWindow are skipped; every window showing the appraisal gets
        // the key combination.
        if (win != null && win.CurrentAppraisal.GetID() == currentAppraisalID)
        {
          win.KeyDownCombination(combination);
        }
      }
    }

    private void ctxImport_Click(object sender, RoutedEventArgs e)
    {
      System.Converter.WriteToLog(() => "ctxImport clicked");
    }

    private void ctxExport_Click(object sender, RoutedEventArgs e)
    {
      System.Converter.WriteToLog(() => "ctxExport clicked");
    }

    public bool Import(string file, bool open)
    {
      var appraisals = this.ImportAppraisalFile(file, null);
      // Opens the result only when exactly one appraisal was imported; the return value reports
      // whether any were.
      if (open && appraisals.Count == 1)
      {
        Edit(appraisals[0]);
      }

      return (appraisals.Count > 0);
    }
    public List<Appraisal> ImportAppraisalFile(string file, Project project)
    {
      // Imports with the default appraisal type; Import passes a null project.
      return this.ImportAppraisalFile(file, project, AppraisalType.Default);
    }

  }
}

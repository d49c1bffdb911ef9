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

  using Landscape.ProVal.Events;

  using MibeTo;

  using Reports;
  using Landscape.Data;
  using Landscape.Data.Helper;
  using Landscape.Data.HelperClasses.PriceAndSales;
  using Landscape.Data.WrappedTypes;
  using Landscape.Plugin;
  using Landscape.ProVal.BusinessRules;
  using Landscape.ProVal.BusinessRules.Sales;
  using Landscape.ProVal.WindowsControls;
  using Landscape.ProVal.Windows;

  using System.Windows;
  using System.IO.IsolatedStorage;
  using System.Xml.XPath;
  using ExceptionHandler = System.HandleExceptions;
  using Window = System.Windows.Window;
  using Permissions = MibeTo.Permissions;
  using SelleRia;
  using System.Windows.Data;
  using System.Windows.Documents;

  public partial class Plugin : IPlugin, IMenus
  {
    public void ShowInactive(bool show)
    {
      var preference = Connection.CurrentUser.UserPreferences.FirstOrDefault(up => up.upName == _ShowInactiveAppraisalsName);
      this.ShowInactiveAppraisals = show;
      this.ctxShowInactive.IsChecked = show;

      if (preference == null)
      {
        preference = UserPreference.Create(Connection.CurrentUser.uID, _ShowInactiveAppraisalsName, Connection.Context);
      }

      preference.upValue = show;
      Connection.SubmitChanges(Connection.Context, false);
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
        item7.IsEnabled = !readOnly;

        var item9 = new DRABETROMenuItem(DELETE_ID, false) { Name = "ctxDelete", Header = International.LocalisedWithComment("Delete", "Menu option"), Position = 3 };
        item9.SetValue(AutomationProperties.AutomationIdProperty, "MainTreeContextMenu_UnitDefaults_Delete");
        item9.SetValue(Permissions.WhatIDProperty, DELETE_ID);
        item9.SetValue(Permissions.DisplayNameProperty, "Delete");
        item9.SetBinding(MenuItem.IsEnabledProperty, new Binding() { Path = new PropertyPath("DataContext.CanDelete"), Source = item9, Mode = BindingMode.OneWay });
        item9.Click += this.ctxDelete_Click;
        menu.Items.Add(item9);
        if (Connection.CurrentUser.IsReadOnlyUser)
        {
          item9.IsEnabled = false;
        }

        Landscape.Plugin.Permissions.SavePermissionsFor(menu);
      }
      catch (Exception ex)
      {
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

    private ObservableCollection<MenuItem> AddOrGetProjectMenuItems(Project project, Dictionary<Project, ObservableCollection<MenuItem>> projectMenus)
    {
      if (project == null)
      {
        throw new ArgumentException("Must have a project", "project");
      }
      
      if (projectMenus.ContainsKey(project))
      {
        return projectMenus[project];
      }

      var nodeItems = new ObservableCollection<MenuItem>();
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
        Connection.Context.Projects.SynchNow();

        var projectMenus = new Dictionary<Project, ObservableCollection<MenuItem>>();

        var defaultAppraisals = Connection.Context.Appraisals
          .Where(appraisal => appraisal.aIsDefault && appraisal.aIsActive && !appraisal.aDeleted && !appraisal.AppraisalType.atIsDwellingType);

        foreach (var appraisal in defaultAppraisals)
        {
          var project = appraisal.Project;
          var nodeItems = AddOrGetProjectMenuItems(project, projectMenus);
          var item = new MenuItem() { Header = appraisal.aName, Tag = appraisal };
          item.Click += this.newDefaultAppraisal_Click;
          nodeItems.Add(item);
        }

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
      var defaultAppraisal = (sender as MenuItem).Tag as Appraisal;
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
      this.Container.ShowControl(string.Format("{0} Properties", node.Header), null, node.Node_IsLock, Guid.NewGuid(), control, (IPlugin)this, false, node.ContextMenu);
    }

    #endregion

    private void ctxRemoveFromConsolidation_Click(object sender, RoutedEventArgs e)
    {
      this.ctxDelete_Click(null, null);
    }

    private void ctxTrashDelete_Click(object sender, RoutedEventArgs e)
    {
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
          Mouse.OverrideCursor = Cursors.Wait;
          bool deleteAppraisalNodes = false;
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
        Connection.Log(app.aProjectID, ActionType.Deleted, app.ToString(), string.Format("{0} deleted appraisal \"{1}\"", Connection.CurrentUser.uLogOnName, app.aName));
        Connection.Context.DeleteAppraisal(app.aID, Guid.Empty);
      }
      catch (Exception ex)
      {
        LandscapeHelper.DebugOnlyBase.Break(ex);
        this.ShowMessage(ex.Message);
      }
    }

    public void KeyDownCombination(KeyDownCombinations combination, Guid currentAppraisalID)
    {
      foreach (var window in OpenAppraisals)
      {
        var win = window as IProValWindow;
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
      if (open && appraisals.Count == 1)
      {
        Edit(appraisals[0]);
      }

      return (appraisals.Count > 0);
    }
    public List<Appraisal> ImportAppraisalFile(string file, Project project)
    {
      return this.ImportAppraisalFile(file, project, AppraisalType.Default);
    }

  }
}

namespace Landscape.Plugin
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// A plug-in of the program. PluginList finds it through its static Instance property
    /// and hands it its host (Container).
    /// </summary>
    public interface IPlugin
    {
        string PluginName { get; }

        /// <summary>
        /// PluginList sets this when it finds the plug-in; it stays null until then.
        /// </summary>
        IHost2 Container { get; set; }

        List<Object> OpenAppraisals { get; }

        /// <summary>
        /// Adds the node of the given item (e.g. an appraisal) under parent
        /// </summary>
        void Populate(TreeNode parent, object source, bool isLink);

        void AddNode(TreeNode parent, object item);

        void RefreshTree();

        bool Edit(object o);

        void ExportToXml(object tabItem);

        void ExportToJson(object tabItem);

        FrameworkElement XMLReport(object src, Guid reportID, string defaultName);

        FrameworkElement CombineReport(object src, Guid? reportParentID, bool isConsolidation);

        void FullReport(object src);
    }
}

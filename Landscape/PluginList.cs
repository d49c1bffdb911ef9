/*
 * Fills the collection with plugin singletons found by reflection in the startup folder. It looks
 * at files ending in plugin.dll or plugin.exe and at the running program's own assembly. Each
 * constructor runs this scan once, with or without a host. A given host is assigned to each plugin
 * after it is added, and it receives status lines. Errors are caught per type and logged, per
 * assembly and reported as status, and for the whole scan and shown in a message box.
 */
using Landscape.Plugin;
using SelleRia;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Landscape
{
    public class PluginList : ObservableCollection<IPlugin>
    {
        private void LoadPlugins(IHost2 container)
        {
            try
            {
                string[] files = Directory.GetFiles(System.Windows.Forms.Application.StartupPath);

                foreach (string file in files)
                {
                    // the plug-ins are built into the program itself: its own file is searched too
                    bool isProgram = string.Equals(file, typeof(IPlugin).Assembly.Location, StringComparison.OrdinalIgnoreCase);
                    // The test ignores case, so a file such as MapPlugin.DLL matches.
                    if (file.ToLower().EndsWith("plugin.dll") || file.ToLower().EndsWith("plugin.exe") || isProgram)
                    {
                        // The program's own assembly is used as already loaded rather than loaded
                        // again from its file.
                        Assembly assembly = isProgram ? typeof(IPlugin).Assembly : System.Reflection.Assembly.LoadFile(file);

                        IPlugin plugin = null;
                        try
                        {
                            // If GetTypes throws, the outer catch reports it and the rest of this
                            // assembly is skipped.
                            foreach (Type type in assembly.GetTypes())
                            {
                                // The interface itself is excluded because its name also ends in
                                // Plugin.
                                if (type.Name.EndsWith("Plugin") && type != typeof(IPlugin))
                                {
                                    try
                                    {
                                        // The type needs a static Instance property; without one,
                                        // GetProperty returns null and the call throws into the
                                        // catch below.
                                        plugin = (IPlugin)type.GetProperty("Instance").GetValue(null, null);
                                        Add(plugin);
                                        plugin.Container = container;
                                        if (container != null) container.AddStatus(string.Format(International.LocalisedWithComment("Loaded {0}", "Status when a plugin is loaded. Plugin name is inserted at {0}."), plugin.PluginName));
                                    }
                                    catch (Exception ex)
                                    {
                                        LandscapeHelper.DebugOnlyBase.Break();
                                        Converter.WriteToLog(() => ex.ToString());
                                        if (plugin != null && container != null)
                                        {
                                            container.AddStatus(string.Format(International.LocalisedWithComment("Failed to load {0}", "Status when a plugin fails to load. Plugin name is inserted at {0}."), plugin.PluginName));
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LandscapeHelper.DebugOnlyBase.Break();
                            if (container != null) container.AddStatus(ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LandscapeHelper.DebugOnlyBase.Break();
                LandscapeHelper.International.MessageBox.Show(
                    string.Format(International.LocalisedWithComment("Unable to load plugins {0}", "Message shown when loading plugins fails. Error message is inserted at {0}."), 
                        ex.Message));
            }
        }

        public PluginList()
        {
            // With no host, no status lines are written, but a failed scan still shows the message
            // box.
            LoadPlugins(null);
        }
		public PluginList(IHost2 c)
        {
            LoadPlugins(c);
        }
    }
}

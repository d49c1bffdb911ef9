/*
 * Extension method that locks every control of six kinds found under a WPF element. The public
 * DisableContent forwards to a private overload. That overload runs one FindAllLogicalChildByType
 * search per control type, each into a fresh list, and disables each match. The combo and text
 * controls are also made read-only and greyed.
 */
using LandscapeHelper;
using MibeTo;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ProValPlugin
{
    public static class HelperDisableContent
    {
        #region Disable content
        /// <summary>
        /// Acts once per call, so controls added under the element later are not disabled, and
        /// nothing here re-enables any control.
        /// </summary>
        public static void DisableContent(this FrameworkElement This)
        {
            DisableContent(This, false);
        }

        private static void DisableContent(FrameworkElement parent, bool d)
        {

            //DRABETROCombo
            {
                List<DRABETROCombo> children = new List<DRABETROCombo>();
                // Only the controls this search adds to the list are changed, so a parent with no
                // matching children is left untouched.
                parent.FindAllLogicalChildByType(children);
                foreach (DRABETROCombo c in children)
                {
                    c.IsEnabled = false;
                    c.IsReadOnly = true;
                    // Disabled, read-only and light grey together give the locked look. The
                    // ListBox, Button and ToggleButton passes below only clear IsEnabled.
                    c.Background = Brushes.LightGray;
                }
            }

            //ListBox
            {
                List<System.Windows.Controls.ListBox> children = new List<System.Windows.Controls.ListBox>();
                parent.FindAllLogicalChildByType(children);
                foreach (System.Windows.Controls.ListBox c in children)
                {
                    c.IsEnabled = false;
                }
            }

            //ComboBox
            {
                List<System.Windows.Controls.ComboBox> children = new List<System.Windows.Controls.ComboBox>();
                parent.FindAllLogicalChildByType(children);
                foreach (System.Windows.Controls.ComboBox c in children)
                {
                    c.IsEnabled = false;
                    c.IsReadOnly = true;
                    c.Background = Brushes.LightGray;
                }
            }
            // TextBox
            {
                List<System.Windows.Controls.TextBox> children = new List<System.Windows.Controls.TextBox>();
                parent.FindAllLogicalChildByType(children);
                foreach (System.Windows.Controls.TextBox c in children)
                {
                    c.IsEnabled = false;
                    c.IsReadOnly = true;
                    c.Background = Brushes.LightGray;
                }
            }
            //Button
            {
                List<System.Windows.Controls.Button> children = new List<System.Windows.Controls.Button>();
                parent.FindAllLogicalChildByType(children);
                foreach (System.Windows.Controls.Button c in children)
                {
                    c.IsEnabled = false;
                }
            }
            //Toggle
            {
                // In WPF, CheckBox and RadioButton derive from ToggleButton, so this pass reaches
                // them too.
                List<ToggleButton> children = new List<ToggleButton>();
                parent.FindAllLogicalChildByType(children);
                foreach (ToggleButton c in children)
                {
                    c.IsEnabled = false;
                }
            }
        }
        #endregion
    }
}

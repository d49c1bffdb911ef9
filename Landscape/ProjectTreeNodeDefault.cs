/*
 * Fills a project node with one child per tenure of each dwelling-type appraisal in the project,
 * taken in order of appraisal name. Each tenure node gets the first plugin's UnitDefaultMenu and
 * the plugin's double-click handler.
 */
using LandscapeHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Landscape
{
    public class ProjectTreeNodeDefault : ProjectTreeNode, IProValProject, Plugin.IDefault
    {
        #region Constructors

        public ProjectTreeNodeDefault(Plugin.TreeNode parent, Data.Project project, Plugin.IPlugin plugin, MibeTo.DRABETROTreeView tree)
            : base(parent, project, plugin, tree)
        {
        }

        #endregion Constructors

        #region Methods

        public override void Populate(bool loadChildren)
        {
            var plugin = AppWindow.Plugins[0] as ProVal.Plugin;

            base.Populate(loadChildren);

            // Removes a null entry from Items so that only real tenure nodes follow the base
            // content.
            Items.Remove(null);

            foreach (Data.Appraisal a in Project.Appraisals.OrderBy(a => a.aName))
            {
                if (a.AppraisalType.atIsDwellingType)
                {
                    // The try sits inside the appraisal loop. A failure while reading one
                    // appraisal's tenures is logged and the loop moves on, and nodes already added
                    // for that appraisal stay.
                    try
                    {
                        foreach (ProValLS.BusinessRules.cPreviewUnitType tenure in ProVal.Plugin.GetTenuresByAppraisal( a ))
                        {
                            ProVal.DefaultTenureTreeNode node = new ProVal.DefaultTenureTreeNode(a.Name, this, tenure, base.Plugin);
                            node.ContextMenu = plugin.UnitDefaultMenu;
                            node.MouseDoubleClick += (Plugin as Landscape.ProVal.Plugin).node_MouseDoubleClick;
                            this.Items.Add(node);
                        }
                    }
                    catch (Exception ex)
                    {
                        Converter.WriteToLog( () => ex.ToString() );
                        DebugOnly.Break();
                    }
                }
            }
            // Set even when some appraisals failed, so the node counts as loaded.
            IsNodeLoaded = true;
        }

        #endregion Methods
    }
}

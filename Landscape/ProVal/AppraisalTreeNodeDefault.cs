/*
 * Marks an appraisal tree node as a default through IDefault, adding no behaviour and accepting
 * only the concrete Appraisal type.
 */
using System.Windows;
using LandscapeHelper.APIs.ExcelWorkBook;
using Landscape.Plugin;
using ProValLS.BusinessRules;

namespace Landscape.ProVal
{
    public class AppraisalTreeNodeDefault : AppraisalTreeNode, IDefault
    {
        public AppraisalTreeNodeDefault(TreeNode parent, Landscape.Data.Appraisal appraisal, IPlugin plugin) : base(parent, appraisal, plugin)
        {
        }
    }
}

/*
 * An appraisal that can be edited: its identity and name, XML and JSON serialisation with an
 * optional sub-appraisal flag, and flags for consolidation, activity, deletion, trash, template
 * origin and newness. It also links to a parent project and a snapshot source, and persists
 * through SubmitChanges or a script update that takes the caller's StringBuilder.
 */
using System;
using System.Text;

namespace Interfaces
{
    public interface IEditableAppraisal : IRentCaps
    {
        Guid aID { get; }

        string Name { get; set; }

        string SchemeName { get; }

        string GetAppraisalXml(bool includeSubAppraisals);

        string GetAppraisalJson(bool includeSubAppraisals);

        void SetAppraisalXml(string xml);

        bool IsConsolidation { get; }

        AQSType AQSType { get; }

        bool IsPartOfConsolidation { get; }

        bool aIsActive { get; set; }

        bool OpenInReadOnlyMode { get; set; }

        bool IsTimerTestAppraisal { get; }

        bool aIsDefault { get; }

        bool aDeleted { get; set; }

        /// <summary>
        /// Nullable, so this flag has an unset state as well as true and false.
        /// </summary>
        bool? aShouldRecalculate { get; set; }

        IEditableAppraisal Clone(string newName);

        void LogException(Exception e, string msg);

        IProject ParentIProject { get; }
        void SetProject(IProject project);

        Guid aProjectID { get; set; }

        Guid? aSnapshotOfAppraisalID { get; set; }

        Guid? aDefaultID { get; }

        bool IsInTrash { get; }

        void ScriptUpdate(StringBuilder query);

        bool IsCreatedFromTemplate { get; }

        bool IsNew { get; set; }

        decimal AdditionalGrossResFloorArea { get; set; }

        decimal AdditionalGrossComFloorArea { get; set; }



        /// <summary>
        /// This has the same signature as IRentCaps.GetRentCap and so hides it; one public method
        /// in an implementing class satisfies both declarations.
        /// </summary>
        double? GetRentCap(byte extraBedrooms, short year);
        void SubmitChanges();
        string SetTemplateName(string newTemplate);
    }
}

namespace Landscape.Plugin
{
    using System;
    using Interfaces;

    /// <summary>
    /// How an appraisal is to be opened; kept on the tree node (TreeNode.Data) while its
    /// question popup waits for the user's answer.
    /// </summary>
    public class AppraisalEditData
    {
        /// <summary>
        /// This is the appraisal to open. The flags below only say how, and each is false until
        /// set.
        /// </summary>
        public IEditableAppraisal Appraisal { get; set; }

        public bool ApplyDefaults { get; set; }

        public bool IsNew { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsFromTemplate { get; set; }

        public bool IsPreview { get; set; }

        public bool IsContinue { get; set; }

        public Guid? WasLockedBy { get; set; }
    }
}

namespace Landscape.Plugin
{
    /// <summary>
    /// What happened to (or is asked of) a node of the tree.
    /// </summary>
    public enum TreeActionType
    {
        ImportFile,
        Updated,
        ParentRefreshed,
        DeleteAllImmediately,
        NotifyAppraisalDeleted,
    }
}

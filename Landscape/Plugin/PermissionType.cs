namespace Landscape.Plugin
{
    /// <summary>
    /// What a role (or user) may do with a secured element; the values are those of the
    /// radio buttons of the permissions grid (see PermissionTypeConverter).
    /// </summary>
    public enum PermissionType
    {
        /// <summary>
        /// Values start at 1, so 0 is not a member.
        /// </summary>
        Editable = 1,
        ReadOnly = 2,
        Hidden = 3,
    }
}

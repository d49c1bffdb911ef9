/*
 * Represents one cell of a permission grid: the editable and visible settings of one Permission,
 * either for a Role backed by a Security record, or as the default held on a SecurityElement.
 * Assigning Security or SecurityElement copies its stored bytes into Editable and Visible. Each
 * change of Editable or Visible then flows back the other way: the byte is written onto the
 * backing record, a log entry is written when WhatID is set, and the Permission's context is
 * submitted. These changes also recompute whether the row's checkboxes are shown, by walking up
 * ParentPermission for an explicit false and then pushing the recomputation down to child entries
 * with the same role or element. The Role branch is always tested before the SecurityElement
 * branch, so a row with both behaves as a role row.
 */
using Landscape.Helper.ThreadedCollections.old;
using Landscape.Data;
using System;
using Landscape.Data.Helper;

namespace Landscape.Business.Data
{
    public class PermissionRole : LightBindingSource
    {
        #region Properties

        /// <summary>
        /// Ids passed to OnChange and PropIDAttribute to name each bindable property; each member
        /// has its own distinct value.
        /// </summary>
        public enum Props
        {
            Permission = 893275882,
            Editable = 893275883,
            Visible = 893275884,
            IsHiddenVisible = 893275885,
            IsEditableCheckBoxVisible = 893275886,
            Role = 893275887,
            Security = 893275888,
            Allow = 893275889,
            SecurityElement = 893275890,
        }

        /// <summary>
        /// Whether the visible checkbox is shown. It starts true, is recomputed by
        /// SetVisibleVisibility, and reports under the IsHiddenVisible id.
        /// </summary>
        private bool _IsVisibleCheckBoxVisible = true;

        [PropIDAttribute((int)Props.IsHiddenVisible)]
        public bool IsVisibleCheckBoxVisible
        {
            get { return _IsVisibleCheckBoxVisible; }
            set
            {
                // Assigning the current value raises no notification. Every setter in this class
                // follows this pattern, and for Editable, Visible, Security and SecurityElement it
                // also skips the write-back and submit.
                if (_IsVisibleCheckBoxVisible == value) return;
                _IsVisibleCheckBoxVisible = value;
                OnChange((int)Props.IsHiddenVisible, value);
            }
        }

        /// <summary>
        /// Whether the editable checkbox is shown. It starts true and is recomputed by
        /// SetEditableVisibility.
        /// </summary>
        private bool _IsEditableCheckBoxVisible = true;

        [PropIDAttribute((int)Props.IsEditableCheckBoxVisible)]
        public bool IsEditableCheckBoxVisible
        {
            get { return _IsEditableCheckBoxVisible; }
            set
            {
                if (_IsEditableCheckBoxVisible == value) return;
                _IsEditableCheckBoxVisible = value;
                OnChange((int)Props.IsEditableCheckBoxVisible, value);
            }
        }
        #endregion

        #region Members

        private Permission _Permission;
        /// <summary>
        /// Tri-state: true and false are explicit settings and null means unset. ReadOnlyChanged
        /// and HiddenChanged map them to the bytes 0, 1 and 2 on the backing record.
        /// </summary>
        private bool? _Editable;
        private bool? _Visible;
        private Role _Role;
        private SecurityElement _SecurityElement;
        private Security _Security;
        /// <summary>
        /// Passed as the who and what ids to Security.Create when a role row has no Security
        /// record. While WhatID is Guid.Empty, no log entries are written.
        /// </summary>
        public Guid WhatID { get; set; }
        public Guid WhoID { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Permission is assigned first because the cascade started by the Security setter reads
        /// Permission for its context and parent chain. Role comes before Security so that this
        /// cascade takes the role branch. WhatID and WhoID are still empty while the cascade runs,
        /// so the write-back of the loaded bytes is submitted without a log entry.
        /// </summary>
        public PermissionRole(Permission permission, Role role, Security security, Guid whatId, Guid whoID)
        {
            Permission = permission;
            Role = role;
            Security = security;
            WhatID = whatId;
            WhoID = whoID;
        }

        /// <summary>
        /// Builds a row with no Role, so edits to Editable and Visible write to the
        /// SecurityElement's own bytes. WhatID is assigned last, so values copied in during
        /// construction are not logged.
        /// </summary>
        public PermissionRole(Permission permission, SecurityElement se, Security security, Guid whatId)
        {
            Permission = permission;
            SecurityElement = se;
            Security = security;
            WhatID = whatId;
        }

        #endregion

        #region Public

        [PropIDAttribute((int)Props.Permission)]
        public Permission Permission
        {
            get { return _Permission; }
            set
            {
                if (_Permission == value) return;
                _Permission = value;
                OnChange((int)Props.Permission, value);
            }
        }

        [PropIDAttribute((int)Props.Editable)]
        public bool? Editable
        {
            get { return _Editable; }
            set
            {
                if (_Editable == value) return;
                _Editable = value;
                // Checkbox visibility is recomputed before the write-back, so this row and its
                // matching descendants are already updated if the submit in ReadOnlyChanged
                // throws.
                SetEditableVisibility();
                ReadOnlyChanged();
                OnChange((int)Props.Editable, value);
            }
        }

        [PropIDAttribute((int)Props.Visible)]
        public bool? Visible
        {
            get { return _Visible; }
            set
            {
                if (_Visible == value) return;
                _Visible = value;
                // Visible affects both checkboxes, because the edit box is hidden whenever Visible
                // is false. Both are therefore recomputed before HiddenChanged writes the byte.
                SetVisibleVisibility();
                SetEditableVisibility();
                HiddenChanged();
                OnChange((int)Props.Visible, value);
            }
        }

        [PropIDAttribute((int)Props.Role)]
        public Role Role
        {
            get { return _Role; }
            set
            {
                if (_Role == value) return;
                _Role = value;
                OnChange((int)Props.Role, value);
            }
        }

        [PropIDAttribute((int)Props.SecurityElement)]
        public SecurityElement SecurityElement
        {
            get { return _SecurityElement; }
            set
            {
                if (_SecurityElement == value) return;
                _SecurityElement = value;
                // Loading a new element overwrites Editable and Visible from its bytes, and each
                // of those changes triggers its own write-back and submit.
                SecurityElementChanged();
                OnChange((int)Props.SecurityElement, value);
            }
        }

        [PropIDAttribute((int)Props.Security)]
        public Security Security
        {
            get { return _Security; }
            set
            {
                if (_Security == value) return;
                _Security = value;

                // Loading a new record overwrites Editable and Visible from it, and each of those
                // changes triggers its own write-back and submit.
                SecurityChanged();
                OnChange((int)Props.Security, value);
            }
        }

        #endregion

        #region Methods

        [DependsOn((int)Props.Security)]
        void SecurityChanged()
        {
            if (Security != null)
            {
                // Byte mapping: 0 gives true, 1 gives false and any other value gives null. For
                // example, sReadOnly 2 sets Editable to null. A null Security leaves both values
                // unchanged.
                switch (Security.sReadOnly)
                {
                    case 0:
                        Editable = true;
                        break;
                    case 1:
                        Editable = false;
                        break;
                    default:
                        Editable = (bool?)null;
                        break;
                }

                // sHidden is inverted relative to Visible: 0 means visible and 1 means hidden.
                switch (Security.sHidden)
                {
                    case 0:
                        Visible = true;
                        break;
                    case 1:
                        Visible = false;
                        break;
                    default:
                        Visible = (bool?)null;
                        break;
                }
            }
        }

        [DependsOn((int)Props.SecurityElement)]
        void SecurityElementChanged()
        {
            if (SecurityElement != null)
            {
                // Same mapping as SecurityChanged, read from the element's own default bytes.
                switch (SecurityElement.seReadOnly)
                {
                    case 0:
                        Editable = true;
                        break;
                    case 1:
                        Editable = false;
                        break;
                    default:
                        Editable = (bool?)null;
                        break;
                }

                switch (SecurityElement.seHidden)
                {
                    case 0:
                        Visible = true;
                        break;
                    case 1:
                        Visible = false;
                        break;
                    default:
                        Visible = (bool?)null;
                        break;
                }
            }
        }

        [DependsOn((int)Props.Editable)]
        void ReadOnlyChanged()
        {
            // Reverse of the SecurityChanged mapping: null becomes 2, true 0 and false 1, so bytes
            // 0, 1 and 2 survive a round trip unchanged.
            byte value = 0;

            if (!Editable.HasValue) value = 2;
            else
                if (Editable.Value) value = 0;
                else value = 1;

            // A role row writes to its Security record and creates one for WhoID and WhatID in the
            // permission's context when none is loaded. The new record is stored straight into the
            // field, so the Security setter's reload cascade does not run.
            if (Role != null)
            {
                if (Security == null)
                    _Security = Security.Create(WhoID, WhatID, Permission.Permissions.Context);

                Security.sReadOnly = value;
                if (WhatID != Guid.Empty)
                {
                    // The logged name falls back from this row's element, to the Security record's
                    // element, to the raw WhatID. The cast to object makes the null test a plain
                    // reference comparison.
                    Connection.Log(null, Landscape.Data.ActionType.AccessControl, "Permissions", string.Format("Editable [{0}] set to [{1}] for [{2}]",
                        (object)SecurityElement == null ? (Security.SecurityElement == null ? WhatID.ToString() : Security.SecurityElement.seName) : SecurityElement.seName,
                        Editable, Role.rName));
                }
            }
            else
                if (SecurityElement != null)
                {
                    // Without a role, the byte becomes the element's stored default. With neither
                    // a role nor an element nothing is written, but the context is still
                    // submitted.
                    SecurityElement.seReadOnly = value;
                    if (WhatID != Guid.Empty) Connection.Log(null, Landscape.Data.ActionType.AccessControl, "Permissions", string.Format("Editable [{0}] set to [{1}] by default",
                        SecurityElement.seName,
                        Editable
                        ));
                }

            // Runs on every branch, so each change of Editable is saved at once.
            Connection.SubmitChanges(Permission.Permissions.Context, false);
        }

        [DependsOn((int)Props.Visible)]
        void HiddenChanged()
        {
            byte value = 0;

            // Same byte mapping as ReadOnlyChanged, stored as sHidden: Visible null gives 2, true
            // 0 and false 1.
            if (!Visible.HasValue) value = 2;
            else
                if (Visible.Value) value = 0;
                else value = 1;

            if (Role != null)
            {
                if (Security == null)
                    _Security = Security.Create(WhoID, WhatID, Permission.Permissions.Context);

                Security.sHidden = value;
                if (WhatID != Guid.Empty)
                {
                    // Same name fallback as the editable log: this row's element, then the
                    // Security record's element, then WhatID.
                    string seName;
                    if (SecurityElement != null)
                    {
                        seName = SecurityElement.seName;
                    }
                    else
                    {
                        seName = Security.SecurityElement == null ? WhatID.ToString() : Security.SecurityElement.seName;
                    }

                    Connection.Log(null, Landscape.Data.ActionType.AccessControl, "Permissions", string.Format("Visibility of [{0}] set to [{1}] for [{2}]",
                        seName,
                        Visible, Role.rName));
                }
            }
            else
                if (SecurityElement != null)
                {
                    SecurityElement.seHidden = value;
                    if (WhatID != Guid.Empty) Connection.Log(null, Landscape.Data.ActionType.AccessControl, "Permissions", string.Format("Visibility [{0}] set to [{1}] by default",
                        SecurityElement.seName,
                        Visible
                        ));
                }

            Connection.SubmitChanges(Permission.Permissions.Context, false);
        }


        /// <summary>
        /// The edit box shows only if Visible is not false, with null counting as visible, and no
        /// ancestor permission marks the same role or element as not editable. Descendants depend
        /// on this answer, so the same recomputation then runs on each child permission's entry
        /// with the same id.
        /// </summary>
        [DependsOn((int)PermissionRole.Props.Editable)]
        [DependsOn((int)PermissionRole.Props.Visible)]
        public void SetEditableVisibility()
        {
            if (Role != null)
            {
                // Only display edit box if higher role editable is true and permission itself is visible
                IsEditableCheckBoxVisible = (Visible ?? true) && GetIsParentRoleEditable(Permission, Role.rID);

                // Only direct children are scanned here; deeper levels are reached because each
                // matched child recurses in turn.
                foreach (Permission permission in Permission.Children)
                    foreach (PermissionRole role in permission)
                        if (role.Role != null && role.Role.rID == Role.rID)
                            role.SetEditableVisibility();
            }
            else if (SecurityElement != null)
            {
                // Only display edit box if higher role editable is true and permission itself is visible
                IsEditableCheckBoxVisible = (Visible ?? true) && GetIsParentSecurityElementEditable(Permission, SecurityElement.seID);

                foreach (Permission permission in Permission.Children)
                    foreach (PermissionRole securityElement in permission)
                        if (securityElement.SecurityElement != null && securityElement.SecurityElement.seID == SecurityElement.seID)
                            securityElement.SetEditableVisibility();
            }
        }

        /// <summary>
        /// The visible checkbox shows only while no ancestor permission has an entry for the same
        /// role or element with Visible explicitly false. This row's own Visible does not affect
        /// it. Matching descendants are then updated the same way.
        /// </summary>
        [DependsOn((int)PermissionRole.Props.Visible)]
        public void SetVisibleVisibility()
        {
            if (Role != null)
            {
                IsVisibleCheckBoxVisible = GetIsParentRoleVisible(Permission, Role.rID);

                foreach (Permission permission in Permission.Children)
                    foreach (PermissionRole role in permission)
                        if (role.Role != null && role.Role.rID == Role.rID)
                            role.SetVisibleVisibility();
            }
            else if (SecurityElement != null)
            {
                IsVisibleCheckBoxVisible = GetIsParentSecurityElementVisible(Permission, SecurityElement.seID);

                foreach (Permission permission in Permission.Children)
                    foreach (PermissionRole securityElement in permission)
                        if (securityElement.SecurityElement != null && securityElement.SecurityElement.seID == SecurityElement.seID)
                            securityElement.SetVisibleVisibility();
            }
        }

        /// <summary>
        /// Walks ParentPermission upward one level per call. An entry for roleID with Editable
        /// false at any ancestor returns false; null counts as no restriction and the walk
        /// continues. Reaching a permission with no parent returns true. Example: parent null and
        /// grandparent false gives false, while parent null and grandparent null gives true.
        /// </summary>
        bool GetIsParentRoleEditable(Permission permission, Guid roleID)
        {
            if (permission.ParentPermission != null)
            {
                foreach (PermissionRole role in permission.ParentPermission)
                    if (role.Role != null && role.Role.rID == roleID)
                        if (role.Editable != null && role.Editable == false) return false;

                return GetIsParentRoleEditable(permission.ParentPermission, roleID);
            }

            return true;
        }

        /// <summary>
        /// Same upward walk as GetIsParentRoleEditable, testing Visible instead of Editable.
        /// </summary>
        bool GetIsParentRoleVisible(Permission permission, Guid roleID)
        {
            if (permission.ParentPermission != null)
            {
                foreach (PermissionRole role in permission.ParentPermission)
                    if (role.Role != null && role.Role.rID == roleID)
                        if (role.Visible != null && role.Visible == false) return false;

                return GetIsParentRoleVisible(permission.ParentPermission, roleID);
            }
            return true;
        }

        /// <summary>
        /// Same upward walk, matching entries by SecurityElement id instead of role id.
        /// </summary>
        bool GetIsParentSecurityElementEditable(Permission permission, Guid securityElementID)
        {
            if (permission.ParentPermission != null)
            {
                foreach (PermissionRole securityElement in permission.ParentPermission)
                    if (securityElement.SecurityElement != null && securityElement.SecurityElement.seID == securityElementID)
                        if (securityElement.Editable != null && securityElement.Editable == false) return false;

                return GetIsParentSecurityElementEditable(permission.ParentPermission, securityElementID);
            }

            return true;
        }

        /// <summary>
        /// Same walk by SecurityElement id, testing Visible.
        /// </summary>
        bool GetIsParentSecurityElementVisible(Permission permission, Guid securityElementID)
        {
            if (permission.ParentPermission != null)
            {
                foreach (PermissionRole securityElement in permission.ParentPermission)
                    if (securityElement.SecurityElement != null && securityElement.SecurityElement.seID == securityElementID)
                        if (securityElement.Visible != null && securityElement.Visible == false) return false;

                return GetIsParentSecurityElementVisible(permission.ParentPermission, securityElementID);
            }
            return true;
        }

        #endregion
    }
}

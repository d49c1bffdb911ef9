/*
 * A bindable row that pairs one role with the permission it has on the element described by its
 * parent PermissionRoles. The constructor turns a stored Security record into a PermissionType.
 * SetSecurityToChildren pushes the chosen type to the visual tree of the parent's CurrentObject.
 */
namespace Landscape.Plugin
{
    using LandscapeHelper;
	using Landscape.Data;
    using System;
    using System.Windows;
    using System.Linq.Expressions;
    using Landscape.Helper.ThreadedCollections.old;

    public class PermissionRole : LightBindingSource
    {
        public enum Props
        {
            Roles = 0,
            Role,
            Type,
            Security,
        }

        private PermissionRoles _Roles;
        /// <summary>
        /// The PropID number ties the property to its Props entry. That same number is passed to
        /// OnChange with the new value.
        /// </summary>
        [PropID((Int32)Props.Roles)]
        public PermissionRoles Roles
        {
            get { return _Roles; }
            set
            {
                // Setting the same value again sends no change notification.
                if (_Roles == value) return;
                _Roles = value;
                OnChange((Int32)Props.Roles, value);
            }
        }

        private Role _Role;
        [PropID((Int32)Props.Role)]
        public Role Role
        {
            get { return _Role; }
            set
            {
                if (_Role == value) return;
                _Role = value;
                OnChange((Int32)Props.Role, value);
            }
        }

        private PermissionType _Type;
        [PropID((int)Props.Type)]
        public PermissionType Type
        {
            get { return _Type; }
            set
            {
                if (_Type == value) return;
                _Type = value;
                OnChange((int)Props.Type, value);
            }
        }

        public PermissionRole(PermissionRoles roles, Role role, Security security)
        {
            Roles = roles;
            Role = role;

            // No stored Security row for this role means no restriction, so the role starts as
            // Editable.
            if (security == null)
            {
                Type = PermissionType.Editable;
                return;
            }

            // Hidden is checked before read-only. A row with sHidden 1 and sReadOnly 1 therefore
            // becomes Hidden, and any value other than 1 counts as not set.
            if (security.sHidden == 1)
            {
                Type = PermissionType.Hidden;
                return;
            }

            if (security.sReadOnly == 1)
            {
                Type = PermissionType.ReadOnly;
                return;
            }

            Type = PermissionType.Editable;
        }
        
        /// <summary>
        /// Walks CurrentObject and its visual descendants. For every element that carries a WhatID,
        /// it writes this role's Security row through Connection.Context and updates the element's
        /// OriginalElement value.
        /// </summary>
        public void SetSecurityToChildren()
        {
            Permissions.SetSecurityToChildren(Role.rID, Type, Roles.CurrentObject);
        }
    }
}

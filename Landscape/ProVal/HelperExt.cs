/*
 * Hides or disables a framework element according to the current user's rights on the GUID
 * attached through Permissions.WhatIDProperty, and returns true only when the element is left
 * fully usable.
 */
using System.Windows;
using Landscape.Data;
using MibeTo;

namespace Landscape.ProVal
{
    public static class HelperExt
    {
        public static bool SetPermissions(this FrameworkElement on)
        {
            var who = (System.Guid?)on.GetValue(Permissions.WhatIDProperty);
            if (!who.HasValue)
                return true;

            // A null IsHidden result counts as false, but having no logged-in user collapses the
            // element outright.
            if (Connection.CurrentUser == null || Connection.CurrentUser.IsHidden(who.Value).GetValueOrDefault())
            {
                on.Visibility = Visibility.Collapsed;
                return false;
            }

            if (Connection.CurrentUser.IsReadOnly(who.Value).GetValueOrDefault())
            {
                on.IsEnabled = false;
                return false;
            }

            on.Visibility = Visibility.Visible;
            on.IsEnabled = true;
            return true;
        }
    }
}

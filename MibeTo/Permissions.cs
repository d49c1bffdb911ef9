using System;
using System.Windows;

namespace MibeTo
{
    /// <summary>
    /// The permission marks of the screen's elements (attached properties): WhatID is the security element an element
    /// stands for, DisplayName its name in the permissions menu, OriginalElement the element that passed the mark on.
    /// </summary>
    public static class Permissions
    {
        /// <summary>
        /// Nullable, so an unmarked element reads null.
        /// </summary>
        public static readonly DependencyProperty WhatIDProperty = DependencyProperty.RegisterAttached("WhatID", typeof(Guid?), typeof(Permissions));

        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.RegisterAttached("DisplayName", typeof(string), typeof(Permissions));

        /// <summary>
        /// Typed object, so any element or value can be stored.
        /// </summary>
        public static readonly DependencyProperty OriginalElementProperty = DependencyProperty.RegisterAttached("OriginalElement", typeof(object), typeof(Permissions));
    }
}

/*
 * Gives any WPF DependencyObject a nullable Guid called SectionID, read and written through the
 * static Get and Set methods, inside a class deriving from MibeTo.DRABETROExpander.
 */
namespace ProValPlugin
{
    using System;
    using MibeTo;
    using System.Windows;

    public class DRABETROExpanderExtension : MibeTo.DRABETROExpander
    {

        /// <summary>
        /// MibeTo.Permissions, not this class, is registered as the owner type, and changes are
        /// routed to OnSectionIDChanged.
        /// </summary>
        public static readonly DependencyProperty SectionIDProperty = DependencyProperty.RegisterAttached("SectionID", typeof(Guid?), typeof(MibeTo.Permissions), new PropertyMetadata(new PropertyChangedCallback(OnSectionIDChanged)));

        public static void SetSectionID(DependencyObject obj, Guid? id)
        {
            obj.SetValue(SectionIDProperty, id);
        }

        public static Guid? GetSectionID(DependencyObject obj)
        {
            return (Guid?)obj.GetValue(SectionIDProperty);
        }

        private static void OnSectionIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }
    }
}

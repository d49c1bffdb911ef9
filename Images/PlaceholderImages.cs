/*
 * Each coloured image class registers its own Colour dependency property of type Brush, with black
 * as the default, and wraps it in a CLR property. Redo, Undo, Delete and Edit declare no members
 * at all.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Images
{
    // The images that VisualBrushes draws and whose art is missing: blank placeholders. Colour is the brush
    // the art is drawn in (selected / not selected).

    public class AppraisalNormal : UserControl
    {
        /// <summary>
        /// The owner type must be this class: registering "Colour" twice for the same owner throws,
        /// so each class needs its own registration. The default of Brushes.Black applies until a
        /// style, binding or setter gives another brush.
        /// </summary>
        public static readonly DependencyProperty ColourProperty = DependencyProperty.Register("Colour", typeof(Brush), typeof(AppraisalNormal), new PropertyMetadata(Brushes.Black));

        /// <summary>
        /// Bindings and styles call GetValue and SetValue directly and skip this wrapper, so any
        /// logic added here would not run for them.
        /// </summary>
        public Brush Colour
        {
            // The cast gives null only if null was set; a value that is not a Brush is refused by
            // SetValue, because the property is typed Brush.
            get { return (Brush)GetValue(ColourProperty); }
            set { SetValue(ColourProperty, value); }
        }
    }

    /// <summary>
    /// The same Colour pattern as AppraisalNormal, with its own registration.
    /// </summary>
    public class AppraisalTemplateNormal : UserControl
    {
        public static readonly DependencyProperty ColourProperty = DependencyProperty.Register("Colour", typeof(Brush), typeof(AppraisalTemplateNormal), new PropertyMetadata(Brushes.Black));

        public Brush Colour
        {
            get { return (Brush)GetValue(ColourProperty); }
            set { SetValue(ColourProperty, value); }
        }
    }

    /// <summary>
    /// Its Colour is kept apart from every other class's Colour, so a style on one of them does not
    /// affect the others.
    /// </summary>
    public class AppraisalTemplateLocked : UserControl
    {
        public static readonly DependencyProperty ColourProperty = DependencyProperty.Register("Colour", typeof(Brush), typeof(AppraisalTemplateLocked), new PropertyMetadata(Brushes.Black));

        public Brush Colour
        {
            get { return (Brush)GetValue(ColourProperty); }
            set { SetValue(ColourProperty, value); }
        }
    }

    /// <summary>
    /// Registered for AppraisalTemplateLinked only, so the "Colour" name does not clash with its
    /// neighbours.
    /// </summary>
    public class AppraisalTemplateLinked : UserControl
    {
        public static readonly DependencyProperty ColourProperty = DependencyProperty.Register("Colour", typeof(Brush), typeof(AppraisalTemplateLinked), new PropertyMetadata(Brushes.Black));

        public Brush Colour
        {
            get { return (Brush)GetValue(ColourProperty); }
            set { SetValue(ColourProperty, value); }
        }
    }

    /// <summary>
    /// The default brush is black here as well; the setter takes any Brush.
    /// </summary>
    public class AppraisalTemplateDeleted : UserControl
    {
        public static readonly DependencyProperty ColourProperty = DependencyProperty.Register("Colour", typeof(Brush), typeof(AppraisalTemplateDeleted), new PropertyMetadata(Brushes.Black));

        public Brush Colour
        {
            get { return (Brush)GetValue(ColourProperty); }
            set { SetValue(ColourProperty, value); }
        }
    }

    /// <summary>
    /// The same pattern again, with UnitTemplateDeleted as the owner type.
    /// </summary>
    public class UnitTemplateDeleted : UserControl
    {
        public static readonly DependencyProperty ColourProperty = DependencyProperty.Register("Colour", typeof(Brush), typeof(UnitTemplateDeleted), new PropertyMetadata(Brushes.Black));

        public Brush Colour
        {
            get { return (Brush)GetValue(ColourProperty); }
            set { SetValue(ColourProperty, value); }
        }
    }

    /// <summary>
    /// ConsolidationNormal keeps its own Colour registration, like AppraisalNormal.
    /// </summary>
    public class ConsolidationNormal : UserControl
    {
        public static readonly DependencyProperty ColourProperty = DependencyProperty.Register("Colour", typeof(Brush), typeof(ConsolidationNormal), new PropertyMetadata(Brushes.Black));

        public Brush Colour
        {
            get { return (Brush)GetValue(ColourProperty); }
            set { SetValue(ColourProperty, value); }
        }
    }

    /// <summary>
    /// Locked variant: separate owner type, same default.
    /// </summary>
    public class ConsolidationLocked : UserControl
    {
        public static readonly DependencyProperty ColourProperty = DependencyProperty.Register("Colour", typeof(Brush), typeof(ConsolidationLocked), new PropertyMetadata(Brushes.Black));

        public Brush Colour
        {
            get { return (Brush)GetValue(ColourProperty); }
            set { SetValue(ColourProperty, value); }
        }
    }

    /// <summary>
    /// Linked variant: separate owner type, same default.
    /// </summary>
    public class ConsolidationLinked : UserControl
    {
        public static readonly DependencyProperty ColourProperty = DependencyProperty.Register("Colour", typeof(Brush), typeof(ConsolidationLinked), new PropertyMetadata(Brushes.Black));

        public Brush Colour
        {
            get { return (Brush)GetValue(ColourProperty); }
            set { SetValue(ColourProperty, value); }
        }
    }

    /// <summary>
    /// Deleted variant: separate owner type, same default.
    /// </summary>
    public class ConsolidationDeleted : UserControl
    {
        public static readonly DependencyProperty ColourProperty = DependencyProperty.Register("Colour", typeof(Brush), typeof(ConsolidationDeleted), new PropertyMetadata(Brushes.Black));

        public Brush Colour
        {
            get { return (Brush)GetValue(ColourProperty); }
            set { SetValue(ColourProperty, value); }
        }
    }

    /// <summary>
    /// A Colour property like the image classes above, here for RecentFolder.
    /// </summary>
    public class RecentFolder : UserControl
    {
        public static readonly DependencyProperty ColourProperty = DependencyProperty.Register("Colour", typeof(Brush), typeof(RecentFolder), new PropertyMetadata(Brushes.Black));

        public Brush Colour
        {
            get { return (Brush)GetValue(ColourProperty); }
            set { SetValue(ColourProperty, value); }
        }
    }

    /// <summary>
    /// A Colour property like the image classes above, here for DeletedFolder.
    /// </summary>
    public class DeletedFolder : UserControl
    {
        public static readonly DependencyProperty ColourProperty = DependencyProperty.Register("Colour", typeof(Brush), typeof(DeletedFolder), new PropertyMetadata(Brushes.Black));

        public Brush Colour
        {
            get { return (Brush)GetValue(ColourProperty); }
            set { SetValue(ColourProperty, value); }
        }
    }

    /// <summary>
    /// A Colour property for LockedState, separate from those of the other states.
    /// </summary>
    public class LockedState : UserControl
    {
        public static readonly DependencyProperty ColourProperty = DependencyProperty.Register("Colour", typeof(Brush), typeof(LockedState), new PropertyMetadata(Brushes.Black));

        public Brush Colour
        {
            get { return (Brush)GetValue(ColourProperty); }
            set { SetValue(ColourProperty, value); }
        }
    }

    /// <summary>
    /// A Colour property for LinkedState, separate from those of the other states.
    /// </summary>
    public class LinkedState : UserControl
    {
        public static readonly DependencyProperty ColourProperty = DependencyProperty.Register("Colour", typeof(Brush), typeof(LinkedState), new PropertyMetadata(Brushes.Black));

        public Brush Colour
        {
            get { return (Brush)GetValue(ColourProperty); }
            set { SetValue(ColourProperty, value); }
        }
    }

    /// <summary>
    /// It has no Colour, so unlike the classes above it cannot be given a brush through that
    /// property.
    /// </summary>
    public class Redo : UserControl
    {
    }

    /// <summary>
    /// Like Redo, a bare UserControl with no members of its own.
    /// </summary>
    public class Undo : UserControl
    {
    }

    /// <summary>
    /// Like Redo, a bare UserControl with no members of its own.
    /// </summary>
    public class Delete : UserControl
    {
    }

    /// <summary>
    /// Like Redo, a bare UserControl with no members of its own.
    /// </summary>
    public class Edit : UserControl
    {
    }
}

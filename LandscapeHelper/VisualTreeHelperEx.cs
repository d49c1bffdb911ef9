using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace LandscapeHelper
{
	public static class VisualTreeHelperEx
	{
		/// <summary>
		/// The element's parent: the logical one, else the visual one, else the one whose template made it.
		/// </summary>
		public static DependencyObject GetParent(FrameworkElement element)
		{
			if (element == null)
				return null;
			// Tried in this order: logical parent, then visual parent, then templated parent; null
			// when there is none.
			return element.Parent ?? VisualTreeHelper.GetParent(element) ?? element.TemplatedParent;
		}

		/// <summary>
		/// Adds to children every element of type T under parent in the visual tree.
		/// </summary>
		public static void FindAllVisualChildByType<T>(DependencyObject parent, List<T> children) where T : DependencyObject
		{
			if (parent == null)
				return;
			// Depth-first and pre-order: a match's own children are searched too, so nested
			// elements of type T are all added. The list isn't cleared, so results are appended to
			// it.
			int count = VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < count; i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(parent, i);
				T typed = child as T;
				if (typed != null)
					children.Add(typed);
				FindAllVisualChildByType(child, children);
			}
		}

		/// <summary>
		/// Adds to children every element of type T under parent in the logical tree.
		/// </summary>
		public static void FindAllLogicalChildByType<T>(this DependencyObject parent, List<T> children) where T : DependencyObject
		{
			if (parent == null)
				return;
			foreach (object child in LogicalTreeHelper.GetChildren(parent))
			{
				DependencyObject element = child as DependencyObject;
				// Logical children can be plain objects, such as string content; these have no
				// children to search and are skipped.
				if (element == null)
					continue;
				T typed = element as T;
				if (typed != null)
					children.Add(typed);
				FindAllLogicalChildByType(element, children);
			}
		}
	}

	public static class KeyboardEx
	{
		public static bool IsCtrlKeyDown
		{
			// Either Ctrl key counts, and likewise either Shift key below.
			get { return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl); }
		}

		public static bool IsShiftKeyDown
		{
			get { return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift); }
		}
	}
}

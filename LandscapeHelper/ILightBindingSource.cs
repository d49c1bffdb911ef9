using System.ComponentModel;

namespace LandscapeHelper
{
	/// <summary>
	/// An object whose properties report their changes by ID, and which hears of the changes of its children.
	/// </summary>
	public interface ILightBindingSource : INotifyPropertyChanged
	{
		/// <summary>
		/// A child (an item of this collection, or an object held in one of its properties) changed the property propID.
		/// </summary>
		void OnChildChange(ILightBindingSource child, int propID, object value);
	}
}

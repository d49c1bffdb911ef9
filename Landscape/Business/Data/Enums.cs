using System;
using System.Windows;
using Landscape.Helper;
using LandscapeHelper;

namespace Landscape.Business.Data
{
	///<summary>
	/// Delegate creation, for CLRPropertyDependency
	///</summary>
	public delegate void PPPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);
	///<summary>
	/// Delegate creation, for ChildInstance implements IPPNotifyPropertyChanged
	///</summary>
	public delegate void PPPropertyChangedEventHandler(Object sender, PPPropertyChangedEventArgs e);
	///<summary>
	/// Interface to implement own properties for lightweight binding
	///</summary>
	public interface IPPNotifyPropertyChanged
	{
		/// <summary>
		/// Raised by objects that take part in the lightweight binding instead of
		/// INotifyPropertyChanged.
		/// </summary>
		event PPPropertyChangedEventHandler PPPropertyChanged;
	}
	///<summary>
	/// Interface to implement when object has an ID property
	///</summary>
	public interface IID
	{
		/// <summary>
		/// _ID and UDQidentifier.ID are separate members, so a class implementing both exposes two
		/// distinct Guid properties.
		/// </summary>
		Guid _ID { get; }
	}
	///<summary>
	/// Interface to implement when object has an ID property
	///</summary>
	public interface UDQidentifier
	{
		Guid ID { get; }
	}
	///<summary>
	/// Interface to implement when object has an Order property
	///</summary>
	public interface ISortable
	{
		int Order { get; set; }
	}

	///<summary>
	/// Filter to class
	///</summary>
	public enum FilterType
	{
		/// <summary>
		/// Explicit numbers keep each member's value fixed if members are reordered; the attribute
		/// key selects display text.
		/// </summary>
		[LocalizableDescription("All")]
		All = 0,
		[LocalizableDescription("Successful")]
		Successful = 1,
		[LocalizableDescription("Failed")]
		Failed = 2,
	}
}

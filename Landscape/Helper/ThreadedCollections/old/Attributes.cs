using System;

namespace Landscape.Helper.ThreadedCollections.old
{
	/// <summary>
	/// The ID under which a property reports its changes through LightBindingSource.OnChange.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class PropIDAttribute : Attribute
	{
		/// <summary>
		/// Attribute.GetCustomAttribute with inherit walks overridden properties, so an override
		/// without its own [PropID] keeps the base ID.
		/// </summary>
		public PropIDAttribute(int id)
		{
			ID = id;
		}

		/// <summary>
		/// Must be unique within a type and its bases. On a clash only one of the properties has
		/// its name raised.
		/// </summary>
		public int ID { get; private set; }
	}

	/// <summary>
	/// Marks whether a property belongs to the serialised state of its object.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class IsSerializableAttribute : Attribute
	{
		public IsSerializableAttribute(bool isSerializable)
		{
			IsSerializable = isSerializable;
		}

		public bool IsSerializable { get; private set; }
	}

	/// <summary>
	/// The method is run again each time one of the given property IDs changes, on the object
	/// itself or on one of its children (the items of a collection, the objects it holds).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
	public class DependsOnAttribute : Attribute
	{
		public DependsOnAttribute(params int[] ids)
		{
			// A null array becomes empty, and the method then runs for no ID. Several attributes
			// on one method add up.
			IDs = ids ?? new int[0];
		}

		public int[] IDs { get; private set; }
	}
}

using System;
using System.Collections.Generic;
using System.Reflection;

namespace LandscapeHelper
{
	public static class DependencyObjectHelper
	{
		private static readonly Dictionary<Type, Dictionary<string, PropertyInfo>> _properties = new Dictionary<Type, Dictionary<string, PropertyInfo>>();

		/// <summary>
		/// The public instance properties of type by name (the most derived one where a name is declared twice), kept once read.
		/// </summary>
		public static Dictionary<string, PropertyInfo> GetProperties(Type type)
		{
			lock (_properties)
			{
				Dictionary<string, PropertyInfo> properties;
				if (!_properties.TryGetValue(type, out properties))
				{
					properties = new Dictionary<string, PropertyInfo>();
					// A name listed twice by reflection keeps its first entry, so Add never throws
					// on a duplicate.
					foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
						if (!properties.ContainsKey(property.Name))
							properties.Add(property.Name, property);
					_properties.Add(type, properties);
				}
				// A copy is returned, so callers may change it without touching the shared cache.
				return new Dictionary<string, PropertyInfo>(properties);
			}
		}
	}
}

/*
 * Builds an XML Schema for a type by reflection and returns it as text. GenerateDTD creates the
 * schema and calls xsdSchema_generate, which recurses and sends each type to a dictionary,
 * collection, complex or simple element builder. The builders share one dictionary of named
 * complex types, keyed by xsdSchema_getComplexName, so each name is defined only once. After the
 * recursion, those types are appended to the schema after the root element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Schema;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;

namespace DRABETRO.BL.Core
{
	/// <summary>
	/// Generating a DTD for an class type.
	/// </summary>
	public class DTD
	{
		/// <summary>
		/// The name parameter becomes the root element's name; if it is null or empty, type.Name is
		/// used instead.
		/// </summary>
		public static string GenerateDTD(Type type, string name)
		{
			XmlSchema schema = new XmlSchema();
			Dictionary<string, XmlSchemaComplexType> containsComplexTypes = new Dictionary<string, XmlSchemaComplexType>();

			// The root element is added first. The recursion fills containsComplexTypes, and every
			// type in it is then added as a top-level named type that elements refer to.
			schema.Items.Add(xsdSchema_generate(type, name, null, containsComplexTypes));
			foreach (XmlSchemaComplexType complex in containsComplexTypes.Values)
			{
				schema.Items.Add(complex);
			}

			XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());
			// Mapping the xs prefix makes the written schema use xs: qualified names.
			nsmgr.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
			using (MemoryStream file = new MemoryStream())
			{
				schema.Write(file, nsmgr);
				file.Flush();
				file.Position = 0;
				// The bytes XmlSchema.Write put into the stream are decoded as UTF-8 text.
				return Encoding.UTF8.GetString(file.ToArray());
			}
		}

		/// <summary>
		/// Sends each type to a builder. An IEnumerable other than string with two generic
		/// arguments goes to the dictionary builder; one with one generic argument goes to the
		/// collection builder. Other collections use an item type taken from a generic interface,
		/// or are treated as complex if they implement ICalculator. A non-collection ICalculator is
		/// complex, and everything else is a simple element. For example, List&lt;int&gt; becomes a
		/// collection of int.
		/// </summary>
		private static XmlSchemaObject xsdSchema_generate(Type type, string name, string parent_name, Dictionary<string, XmlSchemaComplexType> types)
		{
			if (typeof(System.Collections.IEnumerable).IsAssignableFrom(type) && type != typeof(string))
			{
				// Only generic interfaces are kept, because their type arguments supply the item
				// type below.
				var interfaceTypes = type.GetInterfaces().Where(t => t.IsGenericType).ToList();
				Type[] genericArguments = type.GetGenericArguments();
				if (genericArguments.Length == 2)
				{
					return xsdSchema_generateDictionaryElement(type, name, genericArguments[0], genericArguments[1], types);
				}
				else if (genericArguments.Length == 1)
				{
					return xsdSchema_generateCollectionElement(type, name, genericArguments[0], parent_name, types);
				}
				else if (interfaceTypes.Any(i => i.Namespace == "System.Collections.Generic"))
				{
					// When DtdReplaceTypeAttribute is present, its Type sets the item type and
					// interface inspection is skipped.
					var attr = type.GetCustomAttribute(typeof(DtdReplaceTypeAttribute)) as DtdReplaceTypeAttribute;
					if (attr != null)
					{
						return xsdSchema_generateCollectionElement(type, name, attr.Type, parent_name, types);
					}
					else
					{
						// Takes the item type from the first System.Collections.Generic interface,
						// in GetInterfaces order, that has exactly one type argument, such as
						// IEnumerable<T>.
						Type param = null;
						foreach (Type iType in interfaceTypes)
						{
							if (iType.Namespace == "System.Collections.Generic")
							{
								Type[] interfaceArgs = iType.GetGenericArguments();
								if (interfaceArgs.Length == 1)
								{
									param = interfaceArgs[0];
									break;
								}
							}
						}
						return xsdSchema_generateCollectionElement(type, name, param, parent_name, types);
					}
				}
				else if (typeof(ICalculator).IsAssignableFrom(type))
				{
					return xsdSchema_generateComplexElement(type, name, parent_name, types);
				}
				else
				{
					// Reached by a collection with no generic arguments, no
					// System.Collections.Generic interface and no ICalculator, such as ArrayList.
					throw new Exception("Who are you??");
				}
			}
			else if (typeof(ICalculator).IsAssignableFrom(type))
			{
				return xsdSchema_generateComplexElement(type, name, parent_name, types);
			}

			return xsdSchema_generateSimpleElement(type, name);
		}

		private static XmlSchemaObject xsdSchema_generateComplexElement(Type type, string name, string parent_name, Dictionary<string, XmlSchemaComplexType> types)
		{
			// is complex type, then we only want one.. and we add it to a list
			string complexName = xsdSchema_getComplexName(type, parent_name, name);
			// The type is registered before its properties are walked, so a property that leads
			// back to the same type finds the key and recursion stops.
			if (!types.ContainsKey(complexName))
			{
				var complex = new XmlSchemaComplexType() { Name = complexName };
				types.Add(complexName, complex);
				XmlSchemaSequence sequence = new XmlSchemaSequence();
				complex.Particle = sequence;
				foreach (var property in type.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy))
				{
					var attributes = property.GetCustomAttributes(typeof(XmlIgnoreAttribute), false);
					// Inherit is false, so only XmlIgnore placed directly on the property excludes
					// it.
					if (attributes == null || attributes.Length == 0)
					{
						sequence.Items.Add(xsdSchema_generate(property.PropertyType, property.Name, null, types));
					}
				}
			}
			return xsdSchema_generateSimpleElement(type, name, complexName);
		}

		private static XmlSchemaObject xsdSchema_generateSimpleElement(Type type, string name)
		{
			return xsdSchema_generateSimpleElement(type, name, null);
		}

		/// <summary>
		/// Every element is nillable. With no refType, the element gets a built-in xs type from
		/// xsdSchema_getType; otherwise it refers by unqualified name to a complex type in this
		/// schema.
		/// </summary>
		private static XmlSchemaObject xsdSchema_generateSimpleElement(Type type, string name, string refType)
		{
			XmlSchemaElement self = new XmlSchemaElement();
			if (!string.IsNullOrEmpty(name))
			{
				self.Name = name;
			}
			else
			{
				self.Name = String.Format("{0}", type.Name);
			}
			self.IsNillable = true;
			if (string.IsNullOrEmpty(refType))
			{
				self.SchemaTypeName = new XmlQualifiedName(xsdSchema_getType(type), "http://www.w3.org/2001/XMLSchema");
			}
			else
			{
				self.SchemaTypeName = new XmlQualifiedName(refType);
			}
			return self;
		}

		/// <summary>
		/// Each entry is an unbounded Item element holding an anonymous sequence of key, then
		/// value. Dictionary&lt;string,int&gt; becomes the type
		/// Dictionary_System.String_System.Int32.
		/// </summary>
		private static XmlSchemaObject xsdSchema_generateDictionaryElement(Type type, string name, Type key, Type value, Dictionary<string, XmlSchemaComplexType> types)
		{
			string complexName = xsdSchema_getComplexName(type);
			if (!types.ContainsKey(complexName))
			{
				var complex = new XmlSchemaComplexType() { Name = complexName };
				types.Add(complexName, complex);
				XmlSchemaSequence sequence = new XmlSchemaSequence();
				complex.Particle = sequence;
				// decimal.MaxValue is how XmlSchemaParticle represents maxOccurs unbounded.
				XmlSchemaElement item = new XmlSchemaElement() { Name = "Item", MaxOccurs = decimal.MaxValue };
				sequence.Items.Add(item);
				var itemComplex = new XmlSchemaComplexType();
				item.SchemaType = itemComplex;
				var itemSequence = new XmlSchemaSequence();
				itemComplex.Particle = itemSequence;
				itemSequence.Items.Add(xsdSchema_generate(key, "key", null, types));
				itemSequence.Items.Add(xsdSchema_generate(value, "value", null, types));
			}

			return xsdSchema_generateSimpleElement(type, name, complexName);
		}

		private static XmlSchemaObject xsdSchema_generateCollectionElement(Type type, string name, Type child, string parent_name, Dictionary<string, XmlSchemaComplexType> types)
		{
			string complexName = xsdSchema_getComplexName(type, parent_name, name);
			if (!types.ContainsKey(complexName))
			{
				var complex = new XmlSchemaComplexType() { Name = complexName };
				types.Add(complexName, complex);
				XmlSchemaSequence sequence = new XmlSchemaSequence();
				complex.Particle = sequence;
				// The item element is named after the child type, and the collection's own name is
				// passed down as parent_name.
				XmlSchemaElement item = xsdSchema_generate(child, child.Name, name, types) as XmlSchemaElement; // name is parent name
				item.MaxOccurs = decimal.MaxValue;
				sequence.Items.Add(item);
			}
			// The complex builder computes the same name from the same type, so it finds the key
			// already present and only returns a referencing element.
			if (typeof(ICalculator).IsAssignableFrom(type))
			{
				return xsdSchema_generateComplexElement(type, name, name, types);
			}
			return xsdSchema_generateSimpleElement(type, name, complexName);
		}

		private static string xsdSchema_getComplexName(Type type)
		{
			return xsdSchema_getComplexName(type, null, null);
		}

		/// <summary>
		/// For collections, the name drops the last two characters of type.Name (the `1 or `2 arity
		/// suffix) and appends the type arguments. For example, List&lt;int&gt; becomes
		/// List_System.Int32s. EncodeLocalName escapes characters that are not valid in XML names.
		/// </summary>
		private static string xsdSchema_getComplexName(Type type, string parent, string name)
		{
			if (typeof(System.Collections.IEnumerable).IsAssignableFrom(type) && type != typeof(string))
			{
				Type[] generics = type.GetGenericArguments();
				if (generics.Length == 2)
				{
					return XmlConvert.EncodeLocalName(string.Format("{0}_{1}_{2}", type.Name.Substring(0, type.Name.Length - 2), generics[0], generics[1]));
				}
				else if (generics.Length == 1)
				{
					return XmlConvert.EncodeLocalName(string.Format("{0}_{1}s", type.Name.Substring(0, type.Name.Length - 2), generics[0]));
				}
			}
			return XmlConvert.EncodeLocalName(string.Format("{0}", type.FullName));
		}

		private static string xsdSchema_getType(Type type)
		{
			// Generic types are mapped by their first type argument, so int? (Nullable<int>) is
			// checked as int and yields "int". Enums, strings and Guids map to string, float maps
			// to double, and unmatched types map to anyType.
			Type[] generics = type.GetGenericArguments();
			if (generics.Length > 0)
			{
				type = generics[0];
			}
			
			if (type.IsEnum)
			{
				return "string";
			}
			else if (type == typeof(string))
			{
				return "string";
			}
			else if ((type == typeof(int) || type == typeof(int?)))
			{
				return "int";
			}
			else if ((type == typeof(short) || type == typeof(short?)))
			{
				return "short";
			}
			else if ((type == typeof(byte) || type == typeof(byte?)))
			{
				return "byte";
			}
			else if ((type == typeof(decimal) || type == typeof(decimal?)))
			{
				return "decimal";
			}
			else if ((type == typeof(double) || type == typeof(double?)) ||
				(type == typeof(float) || type == typeof(float?)))
			{
				return "double";
			}
			else if ((type == typeof(bool) || type == typeof(bool?)))
			{
				return "boolean";
			}
			else if ((type == typeof(DateTime) || type == typeof(DateTime?)))
			{
				return "dateTime";
			}
			else if ((type == typeof(Guid) || type == typeof(Guid?)))
			{
				return "string";
			}
			else if(type == typeof(AnswerBase))
			{
				return "anyType";
			}
			return "anyType";
		}
	}
}

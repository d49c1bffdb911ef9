/*
 * Base answer type that sits under an ICalculator parent and holds its value in IBindable
 * properties. The constructor builds those properties by reflection, using the parent and propID,
 * and gives the answer a fresh Guid. Values travel through XML in two ways: Serialize writes a
 * Value and optional Formula attribute, and PopulateFromXml or the sax* callbacks read them back.
 * Serialize and the "Value" path of saxDeserialiseAttribute depend on GetValueForSerialization and
 * SetAnswer, whose base versions throw. Dispose walks public properties by reflection and then
 * detaches the answer from its parent.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

using Interfaces;
using LandscapeHelper;

using Newtonsoft.Json;
using System.Xml.Serialization;

namespace DRABETRO.BL.Core
{
	/// <summary>
	/// Light version of our Answer with restricted abilities
	/// * 14072009 - Goes against type safe value driven nature of decimal base - but we need a formula option - maybe.
	/// </summary>
	public class AnswerLightBase : ICalculatorBase, ISerializable, IDisposable, IAnswerSummaryBase
	{
		/// <summary>
		/// Holds only this object's own flag; the IsDisposed getter also consults every ancestor.
		/// </summary>
		private bool _IsDisposed;

		/// <summary>
		/// Static, so one value is shared by every instance of this class and all its subclasses.
		/// </summary>
		public static AnswerLightBase __DependencyGraphAnswer__ { get; set; }

		public Bindable<Guid> __ID__ { get; set; }

		public Bindable<string> Formula { get; set; }

		[JsonIgnore]
		[XmlIgnore]
		[SkipDispose]
		public ICalculator ParentElement { get; set; }

		[JsonIgnore]
		[XmlIgnore]
		[SkipDispose]
		public ICalculator TopParentElement
		{
			// With no ParentElement, reading topParent.ParentElement throws
			// NullReferenceException, and the catch turns that into a null result.
			get
			{
				try
				{
					ICalculator topParent = ParentElement;
					while (topParent.ParentElement != null)
					{
						topParent = topParent.ParentElement;
					}

					return topParent;
				}
				catch (NullReferenceException)
				{
					//swallow that
					return null;
				}
			}
		}

		[JsonIgnore]
		[XmlIgnore]
		public PropertyInfo ParentProperty { get; set; }

		[JsonIgnore]
		[XmlIgnore]
		public bool IsInstantiating { get; set; }

		[JsonIgnore]
		[XmlIgnore]
		public bool IsDisposing { get; set; }

		[JsonIgnore]
		[XmlIgnore]
		public bool IsDisposed
		{
			// Returns true if this object was marked disposed or any ancestor reports IsDisposed.
			// Setting it to false does not undo an ancestor's state.
			get
			{
				if (_IsDisposed)
				{
					return _IsDisposed;
				}

				bool parentIsDisposed = false;

				ICalculator parent = this.ParentElement;
				while (parent != null)
				{
					if (parent.IsDisposed)
					{
						parentIsDisposed = true;
						break;
					}

					parent = parent.ParentElement;
				}

				return parentIsDisposed;
			}
			set { _IsDisposed = value; }
		}

		[JsonIgnore]
		[XmlIgnore]
		public IQuestion __Question { get; set; }

		/// <summary>
		/// Holds three patterns, all with 24-hour time: year-first, day-first and month-first.
		/// </summary>
		protected static string[] dateFormats =
		{
			"yyyy/MM/dd HH:mm:ss",
			"dd/MM/yyyy HH:mm:ss",
			"MM/dd/yyyy HH:mm:ss",
		};

		public AnswerLightBase(ICalculator parent, PropertyInfo parentProperty, int propID)
		{
			ParentElement = parent;
			ParentProperty = parentProperty;

			Type iBindableType = typeof(IBindable);

			// GetType() gives the runtime type, so properties declared on derived classes are
			// filled here, before their own constructors run. Each IBindable type needs a
			// constructor accepting (parent, int), or Activator throws MissingMethodException.
			PropertyInfo[] props = this.GetType().GetProperties();
			foreach (PropertyInfo p in props)
			{
				if (iBindableType.IsAssignableFrom(p.PropertyType))
				{
					p.SetValue(this, Activator.CreateInstance(p.PropertyType, parent, propID));
				}
			}

			//Always create an ID
			this.__ID__.Value = Guid.NewGuid();
		}

		/// <summary>
		/// When false, an answer with an empty serialized value and no formula writes no element at
		/// all.
		/// </summary>
		public bool serializeZeros;


		#region Virtual Methods

		/// <summary>
		/// PopulateFromXml calls this to find the parser for a property; a property whose value is
		/// not IParseable gives null and is skipped.
		/// </summary>
		public virtual IParseable GetBindable(PropertyInfo pi)
		{
			object value = pi.GetValue(this, null);
			if (value is IParseable)
			{
				return value as IParseable;
			}

			return null; ;
		}

		public virtual void Clear()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Subclasses must override these members; the base versions throw NotImplementedException,
		/// as Clear does.
		/// </summary>
		public virtual void Touch()
		{
			throw new NotImplementedException("Override me!");
		}

		public virtual void SetAnswer(Object value)
		{
			throw new NotImplementedException("Override me!");
		}

		public virtual void ApplyDefaultValue()
		{
			throw new NotImplementedException("Override me!");
		}

		public virtual object GetAnswer()
		{
			throw new NotImplementedException("Override me!");
		}

		internal virtual String GetValueForSerialization()
		{
			throw new NotImplementedException("Override me!");
		}

		#endregion

		#region ICalculatorBase Members

		/// <summary>
		/// Return a formatting desciptore for the answer to be applied by the client
		/// </summary>
		/// <returns></returns>
		public virtual string GetFormat()
		{
			return null;
		}

		public virtual void Serialize(DRABETRO_XmlWriter writer, string nodeName)
		{
			Serialize(writer, nodeName, null);
		}

		/// <summary>
		/// Any exception, including the NotImplementedException from the base
		/// GetValueForSerialization, is passed to HelperFuncs.Writeline rather than thrown. The
		/// writer is left with whatever was written before the failure.
		/// </summary>
		public virtual void Serialize(DRABETRO_XmlWriter writer, string nodeName, System.Collections.Specialized.StringDictionary attributes)
		{
			try
			{
				string value = GetValueForSerialization();

				// if there's a formula then we need to serialize it too
				bool serFormula = (this.Formula != null && !string.IsNullOrWhiteSpace(this.Formula.Value));
				// Don't serialize zeros if they are not filled in
				if (!serializeZeros && (string.IsNullOrEmpty(value)) && !serFormula)
				{
					return;
				}

				writer.WriteStartElement(nodeName);
				writer.WriteAttributeString("Value", value.Sanitise(true));

				if (serFormula)
				{
					writer.WriteAttributeString("Formula", this.Formula.Value.Sanitise(true));
				}

				if (attributes != null)
				{
					foreach (string key in attributes.Keys)
					{
						writer.WriteAttributeString(key.Sanitise(true), attributes[key].Sanitise(true));
					}
				}

				writer.WriteEndElement();
			}
			catch (Exception ex)
			{
				HelperFuncs.Writeline(ex);
			}
		}

		#endregion

		#region IDisposable Members
		public virtual void Dispose()
		{
			Type disposeableType = typeof(IDisposable);

			// Only public instance properties whose type is IDisposable and that have a public
			// setter are touched.
			PropertyInfo[] props = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
			foreach (PropertyInfo p in props)
			{
				if (disposeableType.IsAssignableFrom(p.PropertyType) && (p.GetSetMethod() != null))
				{
					object[] skipAttribs = p.GetCustomAttributes(typeof(SkipDisposeAttribute), true);
					if (skipAttribs.Length == 0)
					{ // don't allow disposal of objects labelled skip dispose.
						IDisposable disposeable = p.GetValue(this) as IDisposable;
						if (disposeable != null)
						{
							disposeable.Dispose();
						}
					}

					// Properties marked SkipDispose are not disposed, but they are still set to
					// null here.
					p.SetValue(this, null);
				}
			}

			ParentElement = null;
			ParentProperty = null;

			IsDisposed = true;
		}
		#endregion

		/// <summary>
		/// Recursively returns the root of the parent chain, or null for a null input. Unlike
		/// TopParentElement, it starts from the argument instead of this answer's parent.
		/// </summary>
		internal ICalculator GetParent(ICalculator parent)
		{
			if (parent == null || parent.ParentElement == null)
			{
				return parent;
			}
			else
			{
				return GetParent(parent.ParentElement);
			}
		}
		public virtual int GetUniqueIdentifier()
		{
			// Chains this object's hash code, the parent's identifier (itself recursive) and the
			// property name into a string, then hashes that string. String hash codes are not
			// guaranteed stable across processes, so the result should not be persisted.
			return string.Format("{0}.{1}.{2}", GetHashCode(), ParentElement != null ? ParentElement.GetUniqueIdentifier() : 0, ParentProperty != null ? ParentProperty.Name : "").GetHashCode();
		}

		#region Xml serialization/deserialization

		/// <summary>
		/// Each attribute is matched to a property by name. A parse failure is logged and the
		/// remaining attributes are still read. An element with no attributes is skipped.
		/// </summary>
		public void PopulateFromXml(DRABETRO_XmlReader source)
		{
			try
			{
				Dictionary<string, PropertyInfo> props = HelperFuncs.ExtractDictionaryOfProperties(this.GetType());
				if (source.MoveToFirstAttribute())
				{
					do
					{
						if (props.ContainsKey(source.Name))
						{
							IParseable parseable = GetBindable(props[source.Name]);
							if (parseable != null)
							{
								if (!parseable.Parse(source.Value.Sanitise(false)))
								{
									HelperFuncs.Writeline(string.Format("Error parsing appraisal xml data. Property: '{0}'", source.Value));
								} // Actual 'meat' of everything - set the value.
							}
						}
					} while (source.MoveToNextAttribute());
				}
				else
				{
					source.SkipElement();
				}
			}
			catch (Exception ex)
			{
				HelperFuncs.Writeline(ex);
			}
		}

		#endregion

		/// <summary>
		/// Lazily creates and caches a node in a property named "QueueNode_" plus the method name;
		/// for example, a method Recalc uses the property QueueNode_Recalc. It returns null if that
		/// property does not exist, or if its type has no constructor taking exactly
		/// (ICalculatorBase, MethodInfo).
		/// </summary>
		public QueueNode GetQueueNode(MethodInfo method)
		{
			if (method == null)
			{
				return null;
			}

			string nodeName = string.Format("QueueNode_{0}", method.Name);
			PropertyInfo pi = GetType().GetProperty(nodeName);
			if (pi == null)
			{
				return null;
			}

			QueueNode node = pi.GetValue(this, null) as QueueNode;
			if (node == null)
			{
				ConstructorInfo ci = null;
				foreach (ConstructorInfo cin in pi.PropertyType.GetConstructors())
				{
					ParameterInfo[] pars = cin.GetParameters();
					if (pars.Length == 2 && pars[0].ParameterType == typeof(ICalculatorBase) && pars[1].ParameterType == typeof(MethodInfo))
					{
						ci = cin;
						break;
					}
				}

				if (ci != null)
				{
					node = (ci.Invoke(new List<object>() { this, method }.ToArray())) as QueueNode;
					pi.SetValue(this, node);
				}
			}

			return node;
		}

		/// <summary>
		/// Returns true when the attribute was consumed. "__id__" matches in any case, and an
		/// unparseable Guid is ignored but still counts as consumed. "Value" is handed to the
		/// parent when the parent's saxDeferDeserilisationAttribute returns true for this property,
		/// and otherwise goes to SetAnswer. Any other attribute returns false.
		/// </summary>
		public virtual bool saxDeserialiseAttribute(string name, string value)
		{
			if (string.Equals(name, "__id__", StringComparison.InvariantCultureIgnoreCase))
			{
				Guid newId = Guid.Empty;
				if (Guid.TryParse(value, out newId))
				{
					__ID__.Value = newId;
				}
				return true;
			}

			if (ParentElement is CalculatorBase && ParentProperty != null && name == "Value" && (ParentElement as CalculatorBase).saxDeferDeserilisationAttribute(ParentProperty.Name))
			{
				(ParentElement as CalculatorBase).saxDeferDeserialisation(ParentProperty.Name, value);
				return true;
			}

			if (name == "Value")
			{
				SetAnswer(value.Sanitise(false));
				return true;
			}

			return false;
		}

		/// <summary>
		/// Nested elements and content are absorbed by this same instance, and saxGetNewInstance
		/// returns this instance rather than a new one. Any subclass that makes
		/// saxCustomDeserialize return true must also override saxFinishCustomDeserialization,
		/// which throws here.
		/// </summary>
		public virtual ICalculatorBase saxDeserialiseElement(string name)
		{
			return this;
		}
		public void saxDeserialiseContent(string content) { }
		public ICalculatorBase saxGetNewInstance() { return this; }
		public virtual bool saxIgnoreMe() { return false; }
		public virtual bool saxCustomDeserialize() { return false; }
		public virtual void saxFinishCustomDeserialization() { throw new NotImplementedException("This should be overriden!"); }
	}
}

/*
 * Declares method attributes that describe a calculation network. Affects, which can repeat, names
 * the properties a method writes, by numeric IDs or by names. ExternalDependency, which can also
 * repeat, names outside sources a method reads. LowPriority and DoNotCallMeOnRecalc are flags
 * allowed once per method. None is inherited by overriding methods, and each only stores what it
 * is given.
 */
using System;

namespace DRABETRO.BL.Core
{
	[AttributeUsage(AttributeTargets.Method , Inherited = false, AllowMultiple = true)]
	public sealed class AffectsAttribute : Attribute {

		private readonly int _property;
		/// <summary>
		/// Stays 0 when only a property ID is given; the name constructors leave both IDs at 0 and
		/// the ID constructors leave both names null.
		/// </summary>
		private readonly int _collection;

		public AffectsAttribute(int propertyID)
		{
			this._property = propertyID;
		}

		public AffectsAttribute(int collectionID, int propertyID)
		{
			this._collection = collectionID;
			this._property = propertyID;
		}

		public AffectsAttribute(string propertyName, bool balanceEffect = true)
		{
			this.PropertyName = propertyName;
		}

		/// <summary>
		/// The named property within the named collection (or calculator).
		/// </summary>
		public AffectsAttribute(string collectionName, string propertyName)
		{
			this.PropertyName = propertyName;
			this.CollectionName = collectionName;
		}

		public string PropertyName { get; private set; }

		public string CollectionName { get; private set; }

		/// <summary>
		/// The property names from this calculator down to the affected property, or null.
		/// </summary>
		public string[] Names
		{
			// Example: ("Units", "Area") gives ["Units", "Area"], "Area" alone gives ["Area"], and
			// the ID constructors give null.
			get { return PropertyName == null ? null : CollectionName == null ? new[] { PropertyName } : new[] { CollectionName, PropertyName }; }
		}

		public int PropertyID
		{
			get { return this._property; }
		}

		public int CollectionID
		{
			get { return this._collection; }
		}
	}

	[AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = true)]
	public sealed class ExternalDependency : Attribute
	{
		public enum Sources { SGD, Database, Configuration, Questions, DataLink, ProVal, Blocks, Appraisal, Promoter, Sysparams, SoldData, Settings, SavedQuestions, RentManager, PropVal, ParentQuestions, MirrorPro, General, Codelist, Base, Assumptions, Scheme, Unit }
		public Sources Source { get; set; }
		public ProValLS.BusinessRules.DataLinkEnum.Questions Property { get; set; }
		public ProValLS.BusinessRules.DataLinkEnum.Questions IdForNoJobExisting { get; set; }

		/// <summary>
		/// Property and IdForNoJobExisting fall back to the enum's zero value when they are
		/// omitted.
		/// </summary>
		public ExternalDependency(Sources source, ProValLS.BusinessRules.DataLinkEnum.Questions property = default(ProValLS.BusinessRules.DataLinkEnum.Questions), ProValLS.BusinessRules.DataLinkEnum.Questions idForNoJobExisting = default(ProValLS.BusinessRules.DataLinkEnum.Questions))
		{
			this.Source = source;
			this.Property = property;
			this.IdForNoJobExisting = idForNoJobExisting;
		}

		/// <summary>
		/// Casts a raw integer to the question enum; a value with no named member is kept as it is.
		/// </summary>
		public ExternalDependency(Sources source, int property)
			: this(source, (ProValLS.BusinessRules.DataLinkEnum.Questions)property)
		{
		}

		/// <summary>
		/// An outside value read through the named property of the calculator; the source is set by name (Source = ...).
		/// </summary>
		public ExternalDependency(string propertyName, ProValLS.BusinessRules.DataLinkEnum.Questions property = default(ProValLS.BusinessRules.DataLinkEnum.Questions), ProValLS.BusinessRules.DataLinkEnum.Questions idForNoJobExisting = default(ProValLS.BusinessRules.DataLinkEnum.Questions))
		{
			this.PropertyName = propertyName;
			this.Property = property;
			this.IdForNoJobExisting = idForNoJobExisting;
		}

		/// <summary>
		/// Null for the constructors that take a Sources value.
		/// </summary>
		public string PropertyName { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
	public sealed class LowPriorityAttribute : Attribute
	{
		public LowPriorityAttribute()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
	public sealed class DoNotCallMeOnRecalcAttribute : Attribute
	{
		public DoNotCallMeOnRecalcAttribute()
		{
		}
	}
}

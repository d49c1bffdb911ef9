using System;

namespace DRABETRO.BL.Core
{
	[AttributeUsage(AttributeTargets.Method , Inherited = false, AllowMultiple = true)]
	public sealed class AffectsAttribute : Attribute {

		private readonly int _property;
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

		public string PropertyName { get; private set; }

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
		public enum Sources { SGD, Database, Configuration }
		public Sources Source { get; set; }
		public ProValLS.BusinessRules.DataLinkEnum.Questions Property { get; set; }

		public ExternalDependency(Sources source, ProValLS.BusinessRules.DataLinkEnum.Questions property)
		{
			this.Source = source;
			this.Property = property;
		}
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

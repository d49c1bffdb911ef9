using System;

namespace Landscape.Data
{
	/// <summary>
	/// Names a key of an SQL Server connection string that sets the property it stands on.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class SqlConnectionPropertyAliasAttribute : Attribute
	{
		/// <summary>
		/// AllowMultiple lets one property carry several aliases.
		/// </summary>
		public SqlConnectionPropertyAliasAttribute(string alias)
		{
			Alias = alias;
		}

		public string Alias { get; }
	}
}

using System;

namespace DRABETRO.UI.Controls
{
    /// <summary>
    /// A name under which a property of fcSqlConnectionString stands in a connection string ("app", "application name", ...).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class SqlConnectionPropertyAliasAttribute : Attribute
    {
        /// <summary>
        /// An alias may name only one property. MapAliases throws on a duplicate, compared ignoring
        /// case.
        /// </summary>
        public SqlConnectionPropertyAliasAttribute(string alias)
        {
            Alias = alias;
        }

        public string Alias { get; private set; }
    }
}

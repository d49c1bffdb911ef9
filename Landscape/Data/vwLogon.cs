/*
 * Maps rows of dbo.vwLogons, each holding a database name, a login name and a host name, with no
 * primary-key column. Its setters follow the same pattern as the other mapped entities: a string
 * changes only when it differs under InvariantCulture, and OnChange then reports the PropID.
 * Update, the script methods and DeleteOnSubmit cover only the three mapped columns. CurrentUser
 * is a plain property that none of them reads.
 */
using System;
using System.Text;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.Linq.Expressions;
using Landscape.Helper.ThreadedCollections.old;
using System.Data;
using System.Data.SqlClient;

namespace Landscape.Data
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.vwLogons")]
	public class vwLogon : LightBindingDataSource, IDeletable, IScriptUpdate {
		
		private string _DBName;
		
		private string _LoginName;

        private string _HostName;

        /// <summary>
        /// Not mapped: it carries no Column attribute, so it is not loaded, scripted or copied by
        /// Update.
        /// </summary>
        public User CurrentUser { get; set; }

        public void ScriptDelete(System.Text.StringBuilder output)
        {
            output.AppendFormat(@"
Delete	dbo.vwLogons 
where	");
        }

        public void ScriptInsert(System.Text.StringBuilder output)
        {
            if (OverrideScriptInsert(output)) return;

            // "dbo.vwLogons".Substring(4) yields "vwLogons", so the call is Exec Upsert_vwLogons
            // with DBName, LoginName and HostName in that order.
            string proc = "dbo.vwLogons".Substring(4);
            output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}, {3}", proc, LandscapeDBDataContext.ToSql(this.DBName)			, LandscapeDBDataContext.ToSql(this.LoginName)			, LandscapeDBDataContext.ToSql(this.HostName));		}

        public void ScriptUpdate(System.Text.StringBuilder output)
        {
            if (OverrideScriptUpdate(output)) return;

            output.AppendFormat(@"
Update	dbo.vwLogons
	set		DBName = {0}, LoginName = {1}, HostName = {2}
	where	", LandscapeDBDataContext.ToSql(this.DBName)			, LandscapeDBDataContext.ToSql(this.LoginName)			, LandscapeDBDataContext.ToSql(this.HostName));		}

        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Copies all three columns through their setters, so values that have not changed raise no
        /// OnChange. other must be a vwLogon or the cast throws.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            vwLogon o = (vwLogon)other;
            this.DBName = o.DBName;
            this.LoginName = o.LoginName;
            this.HostName = o.HostName;
        }

        /// <summary>
        /// Chains to the bool constructor with true.
        /// </summary>
        public vwLogon() : this(true)
		{
		}

        public vwLogon(bool subscribeToChanges)
		{
		}

        public override void Dispose()
        {
            base.Dispose();
        }
				
		/// <summary>
		/// DBName may be null in the table, while LoginName and HostName are fixed-width NChar(128)
		/// columns and NOT NULL.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DBName", DbType="NVarChar(128)")]
        [PropID(213)]
		public string DBName
		{
			get
			{
				return this._DBName;
			}
			set
			{
				if (!this._DBName.IsEquivalentTo(value, StringComparison.InvariantCulture))
				{
					this._DBName = value;
					OnChange(213, value);
				}
			}
		}
				
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LoginName", DbType="NChar(128) NOT NULL", CanBeNull=false)]
        [PropID(214)]
		public string LoginName
		{
			get
			{
				return this._LoginName;
			}
			set
			{
				if (!this._LoginName.IsEquivalentTo(value, StringComparison.InvariantCulture))
				{
					this._LoginName = value;
					OnChange(214, value);
				}
			}
		}
				
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_HostName", DbType="NChar(128) NOT NULL", CanBeNull=false)]
        [PropID(215)]
		public string HostName
		{
			get
			{
				return this._HostName;
			}
			set
			{
				if (!this._HostName.IsEquivalentTo(value, StringComparison.InvariantCulture))
				{
					this._HostName = value;
					OnChange(215, value);
				}
			}
		}
	}	
}

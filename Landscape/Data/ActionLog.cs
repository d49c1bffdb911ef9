/*
 * Maps one row of dbo.ActionLogs to a LINQ to SQL entity that can also write itself out as SQL
 * text. Each column property stores a new value only when it differs from the current one, then
 * calls OnChange with the same number as its PropID attribute. ScriptInsert, ScriptUpdate and
 * ScriptDelete append T-SQL to a caller's StringBuilder, quoting each value through
 * LandscapeDBDataContext.ToSql. DeleteOnSubmit and the log-off factory instead queue changes on a
 * data context. Instances made with the parameterless constructor subscribe themselves to
 * LandscapeDBDataContext.Default.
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
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ActionLogs")]
	public class ActionLog : LightBindingDataSource, IDeletable, IScriptUpdate {
		
		private System.Guid _alID;
		
		private System.Nullable<System.Guid> _alProjectID;
		
		private System.Nullable<System.Guid> _alUserID;
		
		private System.DateTime _alTimeStamp;
		
		private int _alType;
		
		private string _alSource;
		
		private string _alMessage;
		
		private string _alMachine;


        /// <summary>
        /// Builds a log-off entry for the user and queues it for insert on ctx; no row is written
        /// until that context submits its changes. alProjectID stays null and the time is local
        /// DateTime.Now. The single-space strings give the NOT NULL message and machine columns a
        /// non-null value.
        /// </summary>
        public static ActionLog CreateForLoggingOff(Guid userID, LandscapeDBDataContext ctx)
        {
            ActionLog retval = new ActionLog()
            {
                alID = Guid.NewGuid(),
                alType = -1000,         // logout
                alMessage = " ",
                alMachine = " ",
                alUserID = userID,
                alTimeStamp = DateTime.Now,
                alSource = "ProValLS"
            };
            ctx.InsertOnSubmit(retval);
            return retval;
        }

        /// <summary>
        /// Deletes by primary key only, so the script matches at most the one row with this alID.
        /// </summary>
        public void ScriptDelete(System.Text.StringBuilder output)
        {
            output.AppendFormat(@"
Delete	dbo.ActionLogs 
where	alID = {0}", LandscapeDBDataContext.ToSql(this.alID));
        }

        public void ScriptInsert(System.Text.StringBuilder output)
        {
            // When OverrideScriptInsert returns true it has handled the insert, and the default
            // Exec below is skipped.
            if (OverrideScriptInsert(output)) return;

            // Substring(4) drops the four-character schema prefix, so "dbo.ActionLogs" becomes
            // "ActionLogs" and the emitted call is Exec Upsert_ActionLogs.
            string proc = "dbo.ActionLogs".Substring(4);
            // The arguments are positional, so they follow the column order alID, alProjectID,
            // alUserID, alTimeStamp, alType, alSource, alMessage, alMachine.
            output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}", proc, LandscapeDBDataContext.ToSql(this.alID)			, LandscapeDBDataContext.ToSql(this.alProjectID)			, LandscapeDBDataContext.ToSql(this.alUserID)			, LandscapeDBDataContext.ToSql(this.alTimeStamp)			, LandscapeDBDataContext.ToSql(this.alType)			, LandscapeDBDataContext.ToSql(this.alSource)			, LandscapeDBDataContext.ToSql(this.alMessage)			, LandscapeDBDataContext.ToSql(this.alMachine));		}

        public void ScriptUpdate(System.Text.StringBuilder output)
        {
            if (OverrideScriptUpdate(output)) return;

            // The set list carries every column except the key alID, which appears only in the
            // where clause as {7}.
            output.AppendFormat(@"
Update	dbo.ActionLogs
	set		alProjectID = {0}, alUserID = {1}, alTimeStamp = {2}, alType = {3}, alSource = {4}, alMessage = {5}, alMachine = {6}
	where	alID = {7}", LandscapeDBDataContext.ToSql(this.alProjectID)			, LandscapeDBDataContext.ToSql(this.alUserID)			, LandscapeDBDataContext.ToSql(this.alTimeStamp)			, LandscapeDBDataContext.ToSql(this.alType)			, LandscapeDBDataContext.ToSql(this.alSource)			, LandscapeDBDataContext.ToSql(this.alMessage)			, LandscapeDBDataContext.ToSql(this.alMachine), LandscapeDBDataContext.ToSql(this.alID));		}

        /// <summary>
        /// Registers this instance with the shared default context; this runs only when the
        /// constructor is given true.
        /// </summary>
        private void OnCreated()
        {
            LandscapeDBDataContext.Default.Subscribe(this);
        }

        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            // References are handled first, and then the row itself is queued for deletion on the
            // same context.
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Copies every column except the key from other through the setters, so values that have
        /// not changed raise no OnChange. other must be an ActionLog or the cast throws.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            ActionLog o = (ActionLog)other;
            this.alProjectID = o.alProjectID;
            this.alUserID = o.alUserID;
            this.alTimeStamp = o.alTimeStamp;
            this.alType = o.alType;
            this.alSource = o.alSource;
            this.alMessage = o.alMessage;
            this.alMachine = o.alMachine;
        }

        /// <summary>
        /// Chains to the bool constructor with true, so default construction always subscribes.
        /// </summary>
        public ActionLog() : this(true)
		{
		}

        public ActionLog(bool subscribeToChanges)
		{
            if(subscribeToChanges) OnCreated();
		}

        public override void Dispose()
        {
            base.Dispose();
        }
				
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_alID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
        [PropID(161)]
		public System.Guid alID
		{
			get
			{
				return this._alID;
			}
			set
			{
                // Both sides are boxed so the object overload of IsEquivalentTo is used. On a
                // difference the field is written first, and then OnChange reports PropID 161 with
                // the new value.
                if (!((object)this._alID).IsEquivalentTo((object)value))
                {
                    this._alID = value;
                    OnChange(161, value);
                }
			}
		}
				
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_alProjectID", DbType="UniqueIdentifier")]
        [PropID(162)]
		public System.Nullable<System.Guid> alProjectID
		{
			get
			{
				return this._alProjectID;
			}
			set
			{
				if (!((object)this._alProjectID).IsEquivalentTo((object)value))
				{
					this._alProjectID = value;
					OnChange(162, value);
				}
			}
		}
				
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_alUserID", DbType="UniqueIdentifier")]
        [PropID(163)]
		public System.Nullable<System.Guid> alUserID
		{
			get
			{
				return this._alUserID;
			}
			set
			{
				if (!((object)this._alUserID).IsEquivalentTo((object)value))
				{
					this._alUserID = value;
					OnChange(163, value);
				}
			}
		}
				
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_alTimeStamp", DbType="DateTime NOT NULL", CanBeNull=false)]
        [PropID(164)]
        public System.DateTime alTimeStamp
		{
			get
			{
				return this._alTimeStamp;
			}
			set
			{
				if (!((object)this._alTimeStamp).IsEquivalentTo((object)value))
				{
					this._alTimeStamp = value;
					OnChange(164, value);
				}
			}
		}
				
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_alType", DbType="Int NOT NULL", CanBeNull=false)]
        [PropID(165)]
		public int alType
		{
			get
			{
				return this._alType;
			}
			set
			{
				if (!this._alType.IsEquivalentTo(value))
				{
					this._alType = value;
					OnChange(165, value);
				}
			}
		}
				
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_alSource", DbType="NVarChar(200) NOT NULL", CanBeNull=false)]
        [PropID(166)]
		public string alSource
		{
			get
			{
				return this._alSource;
			}
			set
			{
				// Strings are compared with InvariantCulture; only a difference stores the value
				// and calls OnChange with 166.
				if (!this._alSource.IsEquivalentTo(value, StringComparison.InvariantCulture))
				{
					this._alSource = value;
					OnChange(166, value);
				}
			}
		}
				
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_alMessage", DbType="NVarChar(1000) NOT NULL", CanBeNull=false)]
        [PropID(167)]
		public string alMessage
		{
			get
			{
				return this._alMessage;
			}
			set
			{
				if (!this._alMessage.IsEquivalentTo(value, StringComparison.InvariantCulture))
				{
					this._alMessage = value;
					OnChange(167, value);
				}
			}
		}
				
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_alMachine", DbType="NVarChar(20) NOT NULL", CanBeNull=false)]
        [PropID(168)]
		public string alMachine
		{
			get
			{
				return this._alMachine;
			}
			set
			{
				if (!this._alMachine.IsEquivalentTo(value, StringComparison.InvariantCulture))
				{
					this._alMachine = value;
					OnChange(168, value);
				}
			}
		}
	}
}

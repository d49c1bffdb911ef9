/*
 * Maps one row of dbo.AppraisalAudit to a change-notifying entity used both by LINQ to SQL and by
 * text scripting. Each column setter stores into its backing field and reports the new value
 * through OnChange, using the same id as its PropID attribute, but only when the value actually
 * differs. The Script methods append T-SQL text for the row to a caller's StringBuilder, rendering
 * every value through LandscapeDBDataContext.ToSql. Update copies column values from another
 * instance through those same setters. The default constructor subscribes the new instance to
 * LandscapeDBDataContext.Default.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using Landscape.Helper.ThreadedCollections.old;
using Interfaces;
using Landscape.Data;
using System.Text;
using System;

namespace Landscape.Data
{
	[Table(Name="dbo.AppraisalAudit")]
	public class AppraisalAudit : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		private System.Guid _aaID;
		private string _aaMachine;
		private string _aaUser;
		private char _aaActionCode;
		private System.Guid _aaAppraisalID;
		private System.DateTime _aaTimeStamp;
		private bool _aaSuccessful;
		private System.Nullable<System.Guid> _aaSecondaryID;
		private int _Identity_;
		/// <summary>
		/// Keys the delete on the primary key aaID alone, so only the matching row is targeted.
		/// </summary>
		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.AppraisalAudit \r\nwhere\taaID = {0}", LandscapeDBDataContext.ToSql(aaID));
		}
		public void ScriptInsert(StringBuilder output)
		{
			// When OverrideScriptInsert returns true, nothing is appended here; otherwise the
			// default upsert call is written.
			if (OverrideScriptInsert(output)) return;
			// Dropping the first four characters removes the "dbo." prefix, so the text becomes
			// Exec Upsert_AppraisalAudit followed by the eight column values in declaration order;
			// Identity_ is not passed.
			string tableName = "dbo.AppraisalAudit".Substring(4);
			output.AppendFormat("\r\n	Exec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}",
				tableName,
				LandscapeDBDataContext.ToSql(aaID),
				LandscapeDBDataContext.ToSql(aaMachine),
				LandscapeDBDataContext.ToSql(aaUser),
				LandscapeDBDataContext.ToSql(aaActionCode),
				LandscapeDBDataContext.ToSql(aaAppraisalID),
				LandscapeDBDataContext.ToSql(aaTimeStamp),
				LandscapeDBDataContext.ToSql(aaSuccessful),
				LandscapeDBDataContext.ToSql(aaSecondaryID));
		}
		public void ScriptUpdate(StringBuilder output)
		{
			if (OverrideScriptUpdate(output)) return;
			// The key aaID is written last, into the where clause, and never into the set list;
			// Identity_ is left out of both.
			output.AppendFormat("\r\nUpdate\tdbo.AppraisalAudit\r\n	set		aaMachine = {0}, aaUser = {1}, aaActionCode = {2}, aaAppraisalID = {3}, aaTimeStamp = {4}, aaSuccessful = {5}, aaSecondaryID = {6}\r\n	where	aaID = {7}",
				LandscapeDBDataContext.ToSql(aaMachine),
				LandscapeDBDataContext.ToSql(aaUser),
				LandscapeDBDataContext.ToSql(aaActionCode),
				LandscapeDBDataContext.ToSql(aaAppraisalID),
				LandscapeDBDataContext.ToSql(aaTimeStamp),
				LandscapeDBDataContext.ToSql(aaSuccessful),
				LandscapeDBDataContext.ToSql(aaSecondaryID),
				LandscapeDBDataContext.ToSql(aaID));
		}
		#region Extensibility Method Declarations
		/// <summary>
		/// Runs only from the constructor, and only when subscribeToChanges is true.
		/// </summary>
		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}
		#region IDeletable Members

		/// <summary>
		/// References are removed before this row is queued for deletion on the given context;
		/// nothing reaches the database until that context submits.
		/// </summary>
		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}
		#endregion
		#endregion
		/// <summary>
		/// The cast throws InvalidCastException when other is not an AppraisalAudit. The key and
		/// identity are not copied, and because each assignment goes through a setter, OnChange
		/// fires only for columns whose values differ.
		/// </summary>
		public override void Update(LightBindingDataSource other)
		{
			AppraisalAudit aaNew = (AppraisalAudit) other;
			aaMachine = aaNew.aaMachine;
			aaUser = aaNew.aaUser;
			aaActionCode = aaNew.aaActionCode;
			aaAppraisalID = aaNew.aaAppraisalID;
			aaTimeStamp = aaNew.aaTimeStamp;
			aaSuccessful = aaNew.aaSuccessful;
			aaSecondaryID = aaNew.aaSecondaryID;
		}

		public AppraisalAudit()
			: this(true)
		{
		}
		/// <summary>
		/// Passing false skips the subscription, so the instance is not registered with the default
		/// context.
		/// </summary>
		public AppraisalAudit(bool subscribeToChanges)
		{
			if (subscribeToChanges)
				OnCreated();
		}

		public override void Dispose()
		{
			base.Dispose();
		}
		[PropID(252), Column(Storage="_aaID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid aaID
		{
			get
			{
				return this._aaID;
			}
			set
			{
				// Writing the same value is ignored and raises no OnChange; every column setter
				// below uses the same guard.
				if ((this._aaID != value))
				{
					this._aaID = value;
					OnChange(252, value);
				}
			}
		}
		
		[PropID(253), Column(Storage="_aaMachine", DbType="VarChar(50) NOT NULL", CanBeNull=false)]
		public string aaMachine
		{
			get
			{
				return this._aaMachine;
			}
			set
			{
				// Compares with the invariant-culture comparer, which treats two nulls as equal; a
				// change from null to an empty string still counts as a change.
				if ((StringComparer.InvariantCulture.Equals(this._aaMachine, value) == false))
				{
					this._aaMachine = value;
					OnChange(253, value);
				}
			}
		}
		
		[PropID(254), Column(Storage="_aaUser", DbType="VarChar(80) NOT NULL", CanBeNull=false)]
		public string aaUser
		{
			get
			{
				return this._aaUser;
			}
			set
			{
				if ((StringComparer.InvariantCulture.Equals(this._aaUser, value) == false))
				{
					this._aaUser = value;
					OnChange(254, value);
				}
			}
		}
		
		[PropID(255), Column(Storage="_aaActionCode", DbType="Char(1) NOT NULL", CanBeNull=false)]
		public char aaActionCode
		{
			get
			{
				return this._aaActionCode;
			}
			set
			{
				if ((this._aaActionCode != value))
				{
					this._aaActionCode = value;
					OnChange(255, value);
				}
			}
		}
		
		[PropID(256), Column(Storage="_aaAppraisalID", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
		public System.Guid aaAppraisalID
		{
			get
			{
				return this._aaAppraisalID;
			}
			set
			{
				if ((this._aaAppraisalID != value))
				{
					this._aaAppraisalID = value;
					OnChange(256, value);
				}
			}
		}
		
		[PropID(257), Column(Storage="_aaTimeStamp", DbType="DateTime NOT NULL", CanBeNull=false)]
		public System.DateTime aaTimeStamp
		{
			get
			{
				return this._aaTimeStamp;
			}
			set
			{
				if ((this._aaTimeStamp != value))
				{
					this._aaTimeStamp = value;
					OnChange(257, value);
				}
			}
		}
		
		[PropID(258), Column(Storage="_aaSuccessful", DbType="Bit NOT NULL", CanBeNull=false)]
		public bool aaSuccessful
		{
			get
			{
				return this._aaSuccessful;
			}
			set
			{
				if ((this._aaSuccessful != value))
				{
					this._aaSuccessful = value;
					OnChange(258, value);
				}
			}
		}
		
		[PropID(259), Column(Storage="_aaSecondaryID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> aaSecondaryID
		{
			get
			{
				return this._aaSecondaryID;
			}
			set
			{
				// Nullable comparison, so a change from null to a Guid, or back, counts as a
				// change.
				if ((this._aaSecondaryID != value))
				{
					this._aaSecondaryID = value;
					OnChange(259, value);
				}
			}
		}
		
		/// <summary>
		/// Generated by the database and read back after each insert or update because of
		/// AutoSync.Always; none of the Script methods include it.
		/// </summary>
		[PropID(260), Column(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if ((this._Identity_ != value))
				{
					this._Identity_ = value;
					OnChange(260, value);
				}
			}
		}
	}
}

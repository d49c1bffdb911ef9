/*
 * Maps one row of dbo.TCIOnCosts, a named, ordered value tied to a build category and an optional
 * cost group, to an object that raises OnChange with a PropID number whenever a property really
 * changes. Update pulls the non-key columns from another instance through the same setters, so
 * copying also notifies. The three Script methods append Delete, Exec Upsert_ and Update
 * statements to a shared StringBuilder, and the insert and update paths defer to the base
 * overrides first. Construction subscribes the instance to LandscapeDBDataContext.Default unless
 * false is passed.
 */
namespace Landscape.Data
{
	using System.Data;
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Text;
	using System;
	using Landscape.Helper.ThreadedCollections.old;
	using Interfaces;

	[Table(Name="dbo.TCIOnCosts")]
	public class TCIOnCost : LightBindingDataSource, IDeletable, IScriptUpdate, Interfaces.ITCIOnCost
	{
		private int _Identity_;
		
		private System.Guid _tocID;
		
		private string _tocName;
		
		private string _tocBuildCategory;
		
		private System.Nullable<char> _tocCostGroup;
		
		private double _tocValue;
		
		private int _tocOrder;

		/// <summary>
		/// Only tocID identifies the row to delete. The other columns play no part in the
		/// statement.
		/// </summary>
		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.TCIOnCosts \r\nwhere\ttocID = {0}", LandscapeDBDataContext.ToSql(tocID));
		}

		/// <summary>
		/// Produces an upsert call rather than a plain insert, so replaying the script against a
		/// database that already holds the row is handled by the called procedure.
		/// </summary>
		public void ScriptInsert(StringBuilder output)
		{
			// A true result from the base override means the output was already written, so this
			// method stops.
			if (OverrideScriptInsert(output))
				return;

			// Substring(4) drops "dbo.", so "dbo.TCIOnCosts" becomes "TCIOnCosts" and the text
			// reads Exec Upsert_TCIOnCosts.
			string tableName = "dbo.TCIOnCosts".Substring(4);
			// Six positional values follow the name: tocID, tocName, tocBuildCategory,
			// tocCostGroup, tocValue, tocOrder. Each is rendered by LandscapeDBDataContext.ToSql,
			// and Identity_ is omitted because it is database-generated.
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}",
				tableName, LandscapeDBDataContext.ToSql(tocID), LandscapeDBDataContext.ToSql(tocName), LandscapeDBDataContext.ToSql(tocBuildCategory), LandscapeDBDataContext.ToSql(tocCostGroup), LandscapeDBDataContext.ToSql(tocValue), LandscapeDBDataContext.ToSql(tocOrder));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (OverrideScriptUpdate(output))
				return;

			// The key appears last, as {5}, so the argument list must end with tocID to match the
			// where clause.
			output.AppendFormat("\r\nUpdate\tdbo.TCIOnCosts\r\n\tset\t\ttocName = {0}, tocBuildCategory = {1}, tocCostGroup = {2}, tocValue = {3}, tocOrder = {4}\r\n\twhere\ttocID = {5}",
				LandscapeDBDataContext.ToSql(tocName), LandscapeDBDataContext.ToSql(tocBuildCategory), LandscapeDBDataContext.ToSql(tocCostGroup), LandscapeDBDataContext.ToSql(tocValue), LandscapeDBDataContext.ToSql(tocOrder), LandscapeDBDataContext.ToSql(tocID));
		}
		
		private void OnCreated()
		{
			// Runs only from the constructor when subscribeToChanges is true.
			LandscapeDBDataContext.Default.Subscribe(this);
		}
		
		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			// DeleteReferences must run before the row is queued, so that dependent data is dealt
			// with first on the same context.
			DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			// Only the five data columns are copied; tocID and Identity_ stay as they were on this
			// instance.
			TCIOnCost source = (TCIOnCost)other;
			
			tocName = source.tocName;
			
			tocBuildCategory = source.tocBuildCategory;
			
			tocCostGroup = source.tocCostGroup;
			
			tocValue = source.tocValue;
			
			tocOrder = source.tocOrder;
		}
		
		public TCIOnCost() : this(true)
		{
		}

		/// <summary>
		/// Passing false builds an instance without calling Subscribe, for example a temporary copy
		/// used as the source of Update.
		/// </summary>
		public TCIOnCost(bool subscribeToChanges)
		{
			if (subscribeToChanges)
				OnCreated();
		}

		public override void Dispose()
		{
			base.Dispose();
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(494))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				// Skips the store and the notification when the new value is equivalent. 494 must
				// stay equal to the PropID above.
				if (Converter.IsEquivalentTo(_Identity_, value)) 
					return;
				
				
				this._Identity_ = value;
				this.OnChange((int)(494), value);
			}
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(495))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tocID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid tocID
		{
			get
			{
				return this._tocID;
			}
			set
			{
				if (Converter.IsEquivalentTo(_tocID, value)) 
					return;
				
				
				this._tocID = value;
				this.OnChange((int)(495), value);
			}
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(496))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tocName", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
		public string tocName
		{
			get
			{
				return this._tocName;
			}
			set
			{
				// Name comparison uses StringComparison.InvariantCulture, a culture-aware
				// comparison that is not ordinal.
				if (Converter.IsEquivalentTo(_tocName, value, System.StringComparison.InvariantCulture)) 
					return;
				
				
				this._tocName = value;
				this.OnChange((int)(496), value);
			}
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(497))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tocBuildCategory", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
		public string tocBuildCategory
		{
			get
			{
				return this._tocBuildCategory;
			}
			set
			{
				if (Converter.IsEquivalentTo(_tocBuildCategory, value, System.StringComparison.InvariantCulture)) 
					return;
				
				
				this._tocBuildCategory = value;
				this.OnChange((int)(497), value);
			}
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(498))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tocCostGroup", DbType="Char(1)  NULL")]
		public System.Nullable<char> tocCostGroup
		{
			get
			{
				return this._tocCostGroup;
			}
			set
			{
				if (Converter.IsEquivalentTo(_tocCostGroup, value)) 
					return;
				
				
				this._tocCostGroup = value;
				this.OnChange((int)(498), value);
			}
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(499))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tocValue", DbType="Float", CanBeNull=false)]
		public double tocValue
		{
			get
			{
				return this._tocValue;
			}
			set
			{
				if (Converter.IsEquivalentTo(_tocValue, value)) 
					return;
				
				
				this._tocValue = value;
				this.OnChange((int)(499), value);
			}
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(500))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tocOrder", DbType="Int NOT NULL", CanBeNull=false)]
		public int tocOrder
		{
			get
			{
				return this._tocOrder;
			}
			set
			{
				if (Converter.IsEquivalentTo(_tocOrder, value)) 
					return;
				
				
				this._tocOrder = value;
				this.OnChange((int)(500), value);
			}
		}
	}
}

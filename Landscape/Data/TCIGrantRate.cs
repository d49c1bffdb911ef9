/*
 * Maps one row of dbo.TCIGrantRates to an object that reports each property change and can write
 * itself out as SQL text. A setter ignores an equivalent value; otherwise it stores the value and
 * passes that property's PropID number to OnChange. Update copies the non-key columns from another
 * instance through those setters. ScriptInsert, ScriptUpdate and ScriptDelete append statements to
 * a shared StringBuilder, and the first two yield when the base class override reports that it
 * handled the output. New instances subscribe to LandscapeDBDataContext.Default unless they are
 * constructed with false.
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

	[Table(Name="dbo.TCIGrantRates")]
	public class TCIGrantRate : LightBindingDataSource, IDeletable, IScriptUpdate, Interfaces.ITCIGrantRate
	{
		private int _Identity_;
		
		private System.Guid _tgrID;
		
		private System.Nullable<char> _tgrCostGroup;
		
		private double _tgrMaxMultiplier;
		
		private string _tgrBuildCategory;
		
		private double _tgrValue;

		/// <summary>
		/// Appends a delete keyed only by tgrID. The leading CRLF keeps each statement on its own
		/// line when many rows write into one builder.
		/// </summary>
		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.TCIGrantRates \r\nwhere\ttgrID = {0}", LandscapeDBDataContext.ToSql(tgrID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			// When the base override returns true, it has already produced the script, so nothing
			// more is appended.
			if (OverrideScriptInsert(output))
				return;

			// Stripping the four characters of "dbo." leaves "TCIGrantRates", so the call becomes
			// Exec Upsert_TCIGrantRates followed by the values.
			string tableName = "dbo.TCIGrantRates".Substring(4);
			// Arguments are positional in the order tgrID, tgrCostGroup, tgrMaxMultiplier,
			// tgrBuildCategory, tgrValue, so reordering them changes which parameter each value
			// binds to. Identity_ is left out because the database generates it.
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}",
				tableName, LandscapeDBDataContext.ToSql(tgrID), LandscapeDBDataContext.ToSql(tgrCostGroup), LandscapeDBDataContext.ToSql(tgrMaxMultiplier), LandscapeDBDataContext.ToSql(tgrBuildCategory), LandscapeDBDataContext.ToSql(tgrValue));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (OverrideScriptUpdate(output))
				return;

			// Sets every column except the key and Identity_, and matches the row by tgrID.
			output.AppendFormat("\r\nUpdate\tdbo.TCIGrantRates\r\n\tset\t\ttgrCostGroup = {0}, tgrMaxMultiplier = {1}, tgrBuildCategory = {2}, tgrValue = {3}\r\n\twhere\ttgrID = {4}",
				LandscapeDBDataContext.ToSql(tgrCostGroup), LandscapeDBDataContext.ToSql(tgrMaxMultiplier), LandscapeDBDataContext.ToSql(tgrBuildCategory), LandscapeDBDataContext.ToSql(tgrValue), LandscapeDBDataContext.ToSql(tgrID));
		}
		
		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}
		
		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			// References are handled before the row itself is queued for deletion on the given
			// context.
			DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			// The cast throws if other is not a TCIGrantRate. tgrID and Identity_ are not copied,
			// so the target keeps its own key, and each copied value raises OnChange only if it
			// differs.
			TCIGrantRate source = (TCIGrantRate)other;
			
			tgrCostGroup = source.tgrCostGroup;
			
			tgrMaxMultiplier = source.tgrMaxMultiplier;
			
			tgrBuildCategory = source.tgrBuildCategory;
			
			tgrValue = source.tgrValue;
		}
		
		public TCIGrantRate() : this(true)
		{
		}

		/// <summary>
		/// Passing false skips the call to LandscapeDBDataContext.Default.Subscribe for this
		/// instance.
		/// </summary>
		public TCIGrantRate(bool subscribeToChanges)
		{
			if (subscribeToChanges)
				OnCreated();
		}

		public override void Dispose()
		{
			base.Dispose();
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(501))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				// Equivalent values return early, so OnChange fires only for real changes. The 501
				// passed here must match the PropID attribute above.
				if (Converter.IsEquivalentTo(_Identity_, value)) 
					return;
				
				
				this._Identity_ = value;
				this.OnChange((int)(501), value);
			}
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(502))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tgrID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid tgrID
		{
			get
			{
				return this._tgrID;
			}
			set
			{
				if (Converter.IsEquivalentTo(_tgrID, value)) 
					return;
				
				
				this._tgrID = value;
				this.OnChange((int)(502), value);
			}
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(503))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tgrCostGroup", DbType="Char(1)  NULL")]
		public System.Nullable<char> tgrCostGroup
		{
			get
			{
				return this._tgrCostGroup;
			}
			set
			{
				if (Converter.IsEquivalentTo(_tgrCostGroup, value)) 
					return;
				
				
				this._tgrCostGroup = value;
				this.OnChange((int)(503), value);
			}
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(504))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tgrMaxMultiplier", DbType="Float", CanBeNull=false)]
		public double tgrMaxMultiplier
		{
			get
			{
				return this._tgrMaxMultiplier;
			}
			set
			{
				if (Converter.IsEquivalentTo(_tgrMaxMultiplier, value)) 
					return;
				
				
				this._tgrMaxMultiplier = value;
				this.OnChange((int)(504), value);
			}
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(505))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tgrBuildCategory", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
		public string tgrBuildCategory
		{
			get
			{
				return this._tgrBuildCategory;
			}
			set
			{
				// The InvariantCulture comparison is culture-aware rather than ordinal, so strings
				// it judges equivalent do not raise a change.
				if (Converter.IsEquivalentTo(_tgrBuildCategory, value, System.StringComparison.InvariantCulture)) 
					return;
				
				
				this._tgrBuildCategory = value;
				this.OnChange((int)(505), value);
			}
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(506))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tgrValue", DbType="Float", CanBeNull=false)]
		public double tgrValue
		{
			get
			{
				return this._tgrValue;
			}
			set
			{
				if (Converter.IsEquivalentTo(_tgrValue, value)) 
					return;
				
				
				this._tgrValue = value;
				this.OnChange((int)(506), value);
			}
		}
	}
}

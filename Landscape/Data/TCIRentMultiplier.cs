/*
 * Maps one row of dbo.TCIRentMultipliers, a year-end value with an internal and an official rent
 * multiplier, to an object whose setters notify OnChange with a fixed PropID. Update copies the
 * three data columns from another instance, and the Script methods write Delete, Exec Upsert_ and
 * Update text into a caller's StringBuilder. Unless constructed with false, each instance
 * subscribes itself to LandscapeDBDataContext.Default at creation.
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

	[Table(Name="dbo.TCIRentMultipliers")]
	public class TCIRentMultiplier : LightBindingDataSource, IDeletable, IScriptUpdate, Interfaces.ITCIRentMultiplier
	{
		private int _Identity_;
		
		private System.Guid _trmID;
		
		private int _trmYearEnd;
		
		private double _trmInternalRentMultiplier;
		
		private double _trmOfficialRentMultiplier;

		/// <summary>
		/// Emits a delete that targets the row by trmID alone.
		/// </summary>
		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.TCIRentMultipliers \r\nwhere\ttrmID = {0}", LandscapeDBDataContext.ToSql(trmID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			// The base override gets the first chance to write the insert; when it returns true,
			// the default upsert text is skipped.
			if (OverrideScriptInsert(output))
				return;

			// Removing the leading "dbo." turns "dbo.TCIRentMultipliers" into
			// "TCIRentMultipliers", giving Exec Upsert_TCIRentMultipliers.
			string tableName = "dbo.TCIRentMultipliers".Substring(4);
			// Four positional values in the order trmID, trmYearEnd, trmInternalRentMultiplier,
			// trmOfficialRentMultiplier. The order must match the parameters of the called
			// procedure.
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}",
				tableName, LandscapeDBDataContext.ToSql(trmID), LandscapeDBDataContext.ToSql(trmYearEnd), LandscapeDBDataContext.ToSql(trmInternalRentMultiplier), LandscapeDBDataContext.ToSql(trmOfficialRentMultiplier));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (OverrideScriptUpdate(output))
				return;

			// Updates the three data columns and filters on trmID, which is passed last as {3}.
			output.AppendFormat("\r\nUpdate\tdbo.TCIRentMultipliers\r\n\tset\t\ttrmYearEnd = {0}, trmInternalRentMultiplier = {1}, trmOfficialRentMultiplier = {2}\r\n\twhere\ttrmID = {3}",
				LandscapeDBDataContext.ToSql(trmYearEnd), LandscapeDBDataContext.ToSql(trmInternalRentMultiplier), LandscapeDBDataContext.ToSql(trmOfficialRentMultiplier), LandscapeDBDataContext.ToSql(trmID));
		}
		
		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}
		
		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			// The order matters: references go first, then the row is queued for deletion on the
			// context passed in.
			DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			// An instance of another type makes the cast throw. The key and identity are not taken
			// from the source.
			TCIRentMultiplier source = (TCIRentMultiplier)other;
			
			trmYearEnd = source.trmYearEnd;
			
			trmInternalRentMultiplier = source.trmInternalRentMultiplier;
			
			trmOfficialRentMultiplier = source.trmOfficialRentMultiplier;
		}
		
		/// <summary>
		/// Chains to the bool constructor with true, so default construction always subscribes.
		/// </summary>
		public TCIRentMultiplier() : this(true)
		{
		}

		public TCIRentMultiplier(bool subscribeToChanges)
		{
			if (subscribeToChanges)
				OnCreated();
		}

		public override void Dispose()
		{
			base.Dispose();
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(507))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				// No change means no OnChange. Otherwise the new value is stored first, so
				// listeners that read the property see it.
				if (Converter.IsEquivalentTo(_Identity_, value)) 
					return;
				
				
				this._Identity_ = value;
				this.OnChange((int)(507), value);
			}
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(508))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_trmID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid trmID
		{
			get
			{
				return this._trmID;
			}
			set
			{
				if (Converter.IsEquivalentTo(_trmID, value)) 
					return;
				
				
				this._trmID = value;
				this.OnChange((int)(508), value);
			}
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(509))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_trmYearEnd", DbType="Int NOT NULL", CanBeNull=false)]
		public int trmYearEnd
		{
			get
			{
				return this._trmYearEnd;
			}
			set
			{
				if (Converter.IsEquivalentTo(_trmYearEnd, value)) 
					return;
				
				
				this._trmYearEnd = value;
				this.OnChange((int)(509), value);
			}
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(510))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_trmInternalRentMultiplier", DbType="Float NOT NULL", CanBeNull=false)]
		public double trmInternalRentMultiplier
		{
			get
			{
				return this._trmInternalRentMultiplier;
			}
			set
			{
				if (Converter.IsEquivalentTo(_trmInternalRentMultiplier, value)) 
					return;
				
				
				this._trmInternalRentMultiplier = value;
				this.OnChange((int)(510), value);
			}
		}
		
		[Landscape.Helper.ThreadedCollections.old.PropIDAttribute((int)(511))]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_trmOfficialRentMultiplier", DbType="Float NOT NULL", CanBeNull=false)]
		public double trmOfficialRentMultiplier
		{
			get
			{
				return this._trmOfficialRentMultiplier;
			}
			set
			{
				if (Converter.IsEquivalentTo(_trmOfficialRentMultiplier, value)) 
					return;
				
				
				this._trmOfficialRentMultiplier = value;
				this.OnChange((int)(511), value);
			}
		}
	}
}

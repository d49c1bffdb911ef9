/*
 * Maps one row of dbo.SensitivityScenariosProductTypes, which pairs a SensitivityScenario with a
 * ProductType under its own Guid key ssptID. Each foreign key has a cached related entity. The key
 * setter refuses changes while that entity is loaded or assigned, so both the association setters
 * and Update reset the cache before writing a key. The getters load lazily through the shared
 * Default context. SensitivityScenario.ValidProductTypes reads these rows to list a scenario's
 * product type names.
 */
using System;
using System.Web;
using System.Linq;
using System.Data;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Text;
using System.Data.Common;
using System.Windows.Controls;
using System.ComponentModel.DataAnnotations;
using System.Web.Caching;
using Landscape.Helper.ThreadedCollections.old;


namespace Landscape.Data
{
	[Table(Name="dbo.SensitivityScenariosProductTypes")]
	public class SensitivityScenariosProductType : LightBindingDataSource, IDeletable,IScriptUpdate
	{
		/// <summary>
		/// Database-generated identity, refreshed after every insert and update. It is not
		/// scripted.
		/// </summary>
		private int _Identity_;
		private System.Guid _ssptID;
		private System.Guid _ssptSensitivityScenarioID;
		private System.Guid _ssptProductTypeID;
		/// <summary>
		/// Cached related rows. They let the getters skip repeated queries and are what the key
		/// setters check before allowing a change.
		/// </summary>
		private EntityRef<SensitivityScenario> _SensitivityScenario;
		private EntityRef<ProductType> _ProductType;

		[PropID(374)][Column(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if (this._Identity_ != value)
				{
					this._Identity_ = value;
				OnChange(374,value);
				}
			}
		}
		/// <summary>
		/// The primary key here is ssptID, so the two foreign keys can be changed through
		/// ScriptUpdate.
		/// </summary>
		[PropID(375)][Column(Storage="_ssptID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid ssptID
		{
			get
			{
				return this._ssptID;
			}
			set
			{
				if (this._ssptID != value)
				{
					this._ssptID = value;
				OnChange(375,value);
				}
			}
		}
		[PropID(376)][Column(Storage="_ssptSensitivityScenarioID", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
		public System.Guid ssptSensitivityScenarioID
		{
			get
			{
				return this._ssptSensitivityScenarioID;
			}
			set
			{
				if (this._ssptSensitivityScenarioID != value)
				{
					// Changing the scenario key while a scenario is cached would leave them out of
					// step, so the setter throws instead.
					if ((_SensitivityScenario.HasLoadedOrAssignedValue))
						throw new ForeignKeyReferenceAlreadyHasValueException();
					this._ssptSensitivityScenarioID = value;
				OnChange(376,value);
				}
			}
		}
		[PropID(377)][Column(Storage="_ssptProductTypeID", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
		public System.Guid ssptProductTypeID
		{
			get
			{
				return this._ssptProductTypeID;
			}
			set
			{
				if (this._ssptProductTypeID != value)
				{
					// The same guard applies to the product type key and its cache.
					if ((_ProductType.HasLoadedOrAssignedValue))
						throw new ForeignKeyReferenceAlreadyHasValueException();
					this._ssptProductTypeID = value;
				OnChange(377,value);
				}
			}
		}
		
		
		[System.Data.Linq.Mapping.Association(Name="SensitivityScenario_SensitivityScenariosProductType", Storage="_SensitivityScenario", ThisKey="ssptSensitivityScenarioID", OtherKey="ssID", IsForeignKey=true)]
		[XmlIgnore]

		public SensitivityScenario SensitivityScenario
		{
			get
			{
                try
                {
                    // When nothing is cached, the scenario is loaded by ssptSensitivityScenarioID
                    // through LandscapeDBDataContext.Default and then kept.
                    if ((!_SensitivityScenario.HasLoadedOrAssignedValue && (!_SensitivityScenario.HasLoadedOrAssignedValue) && (!_SensitivityScenario.HasLoadedOrAssignedValue && !_SensitivityScenario.HasLoadedOrAssignedValue)))
					    this._SensitivityScenario.Entity = LandscapeDBDataContext.Default.SensitivityScenarios[this.ssptSensitivityScenarioID].First();
					return this._SensitivityScenario.Entity;
				}
				catch (System.Data.SqlClient.SqlException exp)
				{
					// For a SqlException, error 4060 flags the connection as down, every such
					// error is logged, and null is returned without caching. Other exceptions
					// propagate.
					if (exp.Number == 4060)
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(exp);
					return null;
				}
			}
			set
			{
				SensitivityScenario previousValue = this._SensitivityScenario.Entity;
				// The body also runs when nothing is loaded, so assigning null to a fresh row sets
				// the key to Guid.Empty.
				if (((previousValue != value) 
							|| (this._SensitivityScenario.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._SensitivityScenario.Entity = null;
									}
					// Must precede the key write, because the key setter throws while the
					// reference holds a value.
					this._SensitivityScenario = default(EntityRef<SensitivityScenario> );
					if ((value != null))
					{
						this.ssptSensitivityScenarioID = value.ssID;
					}
					else
					{
						this.ssptSensitivityScenarioID = default(System.Guid);
					}
					this._SensitivityScenario.Entity = value;
					
				}
				
			}
		}
		[System.Data.Linq.Mapping.Association(Name="ProductType_SensitivityScenariosProductType", Storage="_ProductType", ThisKey="ssptProductTypeID", OtherKey="ptID", IsForeignKey=true)]
		[XmlIgnore]

		public ProductType ProductType
		{
			get
			{
                try
                {
                    // Same lazy load, keyed by ssptProductTypeID against ProductTypes.
                    if ((!_ProductType.HasLoadedOrAssignedValue && (!_ProductType.HasLoadedOrAssignedValue) && (!_ProductType.HasLoadedOrAssignedValue && !_ProductType.HasLoadedOrAssignedValue)))
					    this._ProductType.Entity = LandscapeDBDataContext.Default.ProductTypes[this.ssptProductTypeID].First();
					return this._ProductType.Entity;
				}
				catch (System.Data.SqlClient.SqlException exp)
				{
					if (exp.Number == 4060)
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(exp);
					return null;
				}
			}
			set
			{
				ProductType previousValue = this._ProductType.Entity;
				if (((previousValue != value) 
							|| (this._ProductType.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._ProductType.Entity = null;
									}
					// Reset first so the ssptProductTypeID setter does not throw. The new ptID is
					// then written and the entity cached.
					this._ProductType = default(EntityRef<ProductType> );
					if ((value != null))
					{
						this.ssptProductTypeID = value.ptID;
					}
					else
					{
						this.ssptProductTypeID = default(System.Guid);
					}
					this._ProductType.Entity = value;
					
				}
				
			}
		}
		#region IScriptUpdate Members

		public void  ScriptDelete(StringBuilder output)
		{
			
			// Deletes by ssptID alone.
			output.AppendFormat(@"
Delete	dbo.SensitivityScenariosProductTypes 
where	ssptID = {0}",
	LandscapeDBDataContext.ToSql(this.ssptID));
		}
	

		public void ScriptInsert(StringBuilder output)
		{

            // A true result from the override skips the default upsert.
            if (OverrideScriptInsert(output))
                return;
			var sTableName = "dbo.SensitivityScenariosProductTypes".Substring(4);
			// Arguments are ssptID, the scenario key and the product type key. The procedure is
			// Upsert_SensitivityScenariosProductTypes once "dbo." is stripped.
			output.AppendFormat("\r\n	Exec Upsert_{0} {1}, {2}, {3}",
														sTableName,
														LandscapeDBDataContext.ToSql(ssptID),LandscapeDBDataContext.ToSql(ssptSensitivityScenarioID),LandscapeDBDataContext.ToSql(ssptProductTypeID)
														);
		}

		public void ScriptUpdate(StringBuilder output)
		{
            // If the override handles the update, the default statement is skipped.
            if (OverrideScriptUpdate(output))
                return;

			// Rewrites both foreign key columns for the row identified by ssptID.
			output.AppendFormat(@"
Update	dbo.SensitivityScenariosProductTypes
	set		ssptSensitivityScenarioID = {0}, ssptProductTypeID = {1}
	where	ssptID = {2}",LandscapeDBDataContext.ToSql(this.ssptSensitivityScenarioID), LandscapeDBDataContext.ToSql(this.ssptProductTypeID), LandscapeDBDataContext.ToSql(this.ssptID));
		}

		#endregion
		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			// Copies only the two foreign keys; ssptID and Identity_ are kept.
			var value = (SensitivityScenariosProductType)other;
			// The cache is dropped only when the key really changes, and before the key is
			// written. For example, with scenario A cached and other pointing at B, the reference
			// is cleared, the key becomes B, and the next read loads B. With an equal key, the
			// cache stays and the setter does nothing.
			if (this._ssptSensitivityScenarioID != value.ssptSensitivityScenarioID)
				this._SensitivityScenario = default(EntityRef<SensitivityScenario>);
			ssptSensitivityScenarioID =value.ssptSensitivityScenarioID;
			// Same order for the product type: clear a stale cache, then write the key.
			if (this._ssptProductTypeID != value.ssptProductTypeID)
				this._ProductType = default(EntityRef<ProductType>);
			ssptProductTypeID =value.ssptProductTypeID;
		}

		public SensitivityScenariosProductType() : this(true)
		{ }
		/// <summary>
		/// Passing false skips registration with the Default context.
		/// </summary>
		public SensitivityScenariosProductType(bool subscribeToChanges)
		{
			_SensitivityScenario = default(EntityRef<SensitivityScenario>) ;
			_ProductType = default(EntityRef<ProductType>) ;
			if(subscribeToChanges)
				OnCreated();
		}
        public override void Dispose()
        {
            // Drops both cached related entities before base disposal.
            _SensitivityScenario = default(EntityRef<SensitivityScenario>);
            _ProductType = default(EntityRef<ProductType>);

            base.Dispose();
        }
	}
}

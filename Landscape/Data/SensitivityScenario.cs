/*
 * Maps one row of dbo.SensitivityScenarios: a named scenario with a type and an ordering value,
 * keyed by the Guid ssID. The database also generates an identity column. Each property setter
 * reports a change only when the value actually differs. The IScriptUpdate methods emit delete,
 * upsert and update T-SQL keyed on ssID. For IScenario, deferred queries over the Default context
 * expose the scenario's allowed product type names and its ordered inputs and outputs.
 */
using System;
using System.Web;
using System.Linq;
using System.Data;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Text;
using System.Data.Common;
using System.Windows.Controls;
using System.ComponentModel.DataAnnotations;
using System.Web.Caching;
using Landscape.Helper.ThreadedCollections.old;
using Interfaces;


namespace Landscape.Data
{
	[Table(Name="dbo.SensitivityScenarios")]
	public class SensitivityScenario : LightBindingDataSource, IDeletable,IScriptUpdate, IScenario
	{
		private int _Identity_;
		private System.Guid _ssID;
		private string _ssName;
		private short _ssType;
		private int _ssOrder;

		/// <summary>
		/// The database fills this column (IsDbGenerated), and AutoSync.Always refreshes it after
		/// insert and update. It is left out of the scripted upsert and update.
		/// </summary>
		[PropID(369)][Column(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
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
				OnChange(369,value);
				}
			}
		}
		[PropID(370)][Column(Storage="_ssID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid ssID
		{
			get
			{
				return this._ssID;
			}
			set
			{
				if (this._ssID != value)
				{
					this._ssID = value;
				OnChange(370,value);
				}
			}
		}
		[PropID(371)][Column(Storage="_ssName", DbType="NVarChar(MAX) NOT NULL", CanBeNull=false)]
		public string ssName
		{
			get
			{
				return this._ssName;
			}
			set
			{
				// Change detection goes through Converter.IsEquivalentTo with invariant-culture
				// comparison, so OnChange fires only when that call reports a difference.
				if (!Converter.IsEquivalentTo(this._ssName, value, StringComparison.InvariantCulture))
				{
					this._ssName = value;
				OnChange(371,value);
				}
			}
		}
		[PropID(372)][Column(Storage="_ssType", DbType="SmallInt NOT NULL", CanBeNull=false)]
		public short ssType
		{
			get
			{
				return this._ssType;
			}
			set
			{
				if (this._ssType != value)
				{
					this._ssType = value;
				OnChange(372,value);
				}
			}
		}
		[PropID(373)][Column(Storage="_ssOrder", DbType="Int NOT NULL", CanBeNull=false)]
		public int ssOrder
		{
			get
			{
				return this._ssOrder;
			}
			set
			{
				if (this._ssOrder != value)
				{
					this._ssOrder = value;
				OnChange(373,value);
				}
			}
		}
		#region IScriptUpdate Members

		public void  ScriptDelete(StringBuilder output)
		{
			
			// Deletes by ssID only; Identity_ plays no part.
			output.AppendFormat(@"
Delete	dbo.SensitivityScenarios 
where	ssID = {0}",
	LandscapeDBDataContext.ToSql(this.ssID));
		}
	

		public void ScriptInsert(StringBuilder output)
		{

            // An override that returns true replaces the default upsert.
            if (OverrideScriptInsert(output))
                return;
			var sTableName = "dbo.SensitivityScenarios".Substring(4);
			// Parameter order is ssID, ssName, ssType, ssOrder. With
			// "dbo.SensitivityScenarios".Substring(4), the call becomes Exec
			// Upsert_SensitivityScenarios.
			output.AppendFormat("\r\n	Exec Upsert_{0} {1}, {2}, {3}, {4}",
														sTableName,
														LandscapeDBDataContext.ToSql(ssID),LandscapeDBDataContext.ToSql(ssName),LandscapeDBDataContext.ToSql(ssType),LandscapeDBDataContext.ToSql(ssOrder)
														);
		}

		public void ScriptUpdate(StringBuilder output)
		{
            // If the override handles the update, the default statement is skipped.
            if (OverrideScriptUpdate(output))
                return;

			output.AppendFormat(@"
Update	dbo.SensitivityScenarios
	set		ssName = {0}, ssType = {1}, ssOrder = {2}
	where	ssID = {3}",LandscapeDBDataContext.ToSql(this.ssName), LandscapeDBDataContext.ToSql(this.ssType), LandscapeDBDataContext.ToSql(this.ssOrder), LandscapeDBDataContext.ToSql(this.ssID));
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
			// Casting throws InvalidCastException for another type. Only ssName, ssType and
			// ssOrder are copied; ssID and Identity_ stay as they are.
			var value = (SensitivityScenario)other;
			ssName =value.ssName;
			ssType =value.ssType;
			ssOrder =value.ssOrder;
		}

		public SensitivityScenario() : this(true)
		{ }
		/// <summary>
		/// Passing false skips registration with the Default context.
		/// </summary>
		public SensitivityScenario(bool subscribeToChanges)
		{
			if(subscribeToChanges)
				OnCreated();
		}
        public override void Dispose()
        {
            
            base.Dispose();
        }

        public IEnumerable<string> ValidProductTypes
        {
            get
            {
                // Deferred query: each enumeration runs against the Default context and reads ssID
                // at that moment. Each name is reached through the row's ProductType association.
                return (from sspt in LandscapeDBDataContext.Default.SensitivityScenariosProductTypes
                        where sspt.ssptSensitivityScenarioID == ssID
                        select sspt.ProductType.ptName);
            }
        }

        public IEnumerable<IInputOutput> Inputs
        {
            get
            {
                // Keeps only rows of the Input kind for this scenario, ordered by ssioOrder.
                // Outputs below uses the same query with the Output kind.
                return (from ssio in LandscapeDBDataContext.Default.SensitivityScenariosInputOutputs
                        where ssio.ssioSensitivityScenarioID == ssID && ssio.ssioType == (short)eSensitivityScenariosInputOutputType.Input
                        orderby ssio.ssioOrder
                        select ssio);
            }
        }

        public IEnumerable<IInputOutput> Outputs
        {
            get
            {
                return (from ssio in LandscapeDBDataContext.Default.SensitivityScenariosInputOutputs
                        where ssio.ssioSensitivityScenarioID == ssID && ssio.ssioType == (short)eSensitivityScenariosInputOutputType.Output
                        orderby ssio.ssioOrder
                        select ssio);
            }
        }
	}
}

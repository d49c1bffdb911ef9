/*
 * Maps one row of dbo.TCIUnitCosts: a database-generated Identity_, the primary key tucID, an area
 * limit, a one-character cost group and a cost. Each setter skips a value Converter.IsEquivalentTo
 * finds equal and otherwise stores it and raises OnChange with its PropID number. The script
 * methods append T-SQL to a caller's StringBuilder, Update copies the three data columns from
 * another instance, and the default constructor subscribes the instance to
 * LandscapeDBDataContext.Default.
 */
using System.Xml.Serialization;
using Landscape.Helper.ThreadedCollections.old;
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Microsoft.Win32;
using System.Reflection.Emit;
namespace Landscape.Data
{
    /// <summary>
	/// TCIUnitCost defines a maximum area and characterises the cost per m² under that area
	/// </summary>
	[Table(Name="dbo.TCIUnitCosts")]
	public class TCIUnitCost : LightBindingDataSource, IDeletable, IScriptUpdate, Interfaces.ITCIUnitCost
    {
        #region Private Fields
        private int _Identity_;
		private System.Guid _tucID;
		private double _tucMaxArea;
		/// <summary>
		/// Stored as Char(1) NOT NULL, so each row holds exactly one group character.
		/// </summary>
		private char _tucCostGroup;
		private double _tucCost;

        #endregion

        #region Public Methods

        /// <summary>For internal use only.</summary>
        public void ScriptDelete(StringBuilder output)
        {
             output.AppendFormat(@"
Delete	dbo.TCIUnitCosts 
where	tucID = {0}", LandscapeDBDataContext.ToSql(this.tucID));
        }

        /// <summary>For internal use only.</summary>
        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output)) { return; }
            // Dropping the "dbo." prefix makes the procedure name Upsert_TCIUnitCosts.
            string tableName = "dbo.TCIUnitCosts".Substring(4);

            // Positional order is tucID, tucMaxArea, tucCostGroup, tucCost, and must match the
            // procedure's parameters.
            output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}, {3}, {4}", tableName, LandscapeDBDataContext.ToSql(this.tucID), LandscapeDBDataContext.ToSql(this.tucMaxArea), LandscapeDBDataContext.ToSql(this.tucCostGroup), LandscapeDBDataContext.ToSql(this.tucCost));
        }

        /// <summary>For internal use only.</summary>
        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output)) { return; }
            // tucID is used only in the where clause, as {3}, so the key is never changed.
            output.AppendFormat(@"
Update	dbo.TCIUnitCosts
	set		tucMaxArea = {0}, tucCostGroup = {1}, tucCost = {2}
	where	tucID = {3}", LandscapeDBDataContext.ToSql(this.tucMaxArea), LandscapeDBDataContext.ToSql(this.tucCostGroup), LandscapeDBDataContext.ToSql(this.tucCost), LandscapeDBDataContext.ToSql(this.tucID));
        }

        #endregion

        #region OnCreated and Collection Key Mappings

        private void OnCreated()
        {
            LandscapeDBDataContext.Default.Subscribe(this);
        }

        #endregion

        #region Convenience Methods

        /// <summary>For internal use only.</summary>
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            // References are removed first, then the row is queued for deletion on the given
            // context.
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>For internal use only.</summary>
        public override void Update(LightBindingDataSource other)
        {
            // A different runtime type throws InvalidCastException; Identity_ and tucID are not
            // copied, only the three data columns.
            TCIUnitCost o = (TCIUnitCost)other;
            this.tucMaxArea = o.tucMaxArea;
			this.tucCostGroup = o.tucCostGroup;
			this.tucCost = o.tucCost;
			}

        #endregion
        #region Constructor and Dispose
        /// <summary>
        /// Constructs an instance of TCIUnitCost
        /// </summary>
        public TCIUnitCost() : this(true) { }

        /// <summary>
		/// Constructs an instance of TCIUnitCost
		/// </summary>
        /// <param name="subscribeToChanges">If true, the created instance of TCIUnitCost will automatically receive changes made elsewhere;
        /// otherwise the created instance of TCIUnitCost will be independent and self-contained.</param>
        public TCIUnitCost(bool subscribeToChanges)
        {
            // Passing false leaves the instance unregistered with the Default context.
            if(subscribeToChanges) OnCreated();
        }

		/// <summary>For internal use only.</summary>
		public override void Dispose()
		{
			base.Dispose();
		}

        #endregion
        #region Column Mappings
		[PropID(475)]
		[Column(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_ { get { return this._Identity_; } set { if (Converter.IsEquivalentTo(this._Identity_, value)) { return; } this._Identity_ = value; OnChange(475, value); } }

		[PropID(476)]
		[Column(Storage="_tucID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid tucID { get { return this._tucID; } set { if (Converter.IsEquivalentTo(this._tucID, value)) { return; } this._tucID = value; OnChange(476, value); } }

		/// <summary>
		/// A non-nullable double, matching CanBeNull=false.
		/// </summary>
		[PropID(477)]
		[Column(Storage="_tucMaxArea", DbType="Float", CanBeNull=false)]
		public double tucMaxArea { get { return this._tucMaxArea; } set { if (Converter.IsEquivalentTo(this._tucMaxArea, value)) { return; } this._tucMaxArea = value; OnChange(477, value); } }

		[PropID(478)]
		[Column(Storage="_tucCostGroup", DbType="Char(1) NOT NULL", CanBeNull=false)]
		public char tucCostGroup { get { return this._tucCostGroup; } set { if (Converter.IsEquivalentTo(this._tucCostGroup, value)) { return; } this._tucCostGroup = value; OnChange(478, value); } }

		[PropID(479)]
		[Column(Storage="_tucCost", DbType="Float", CanBeNull=false)]
		public double tucCost { get { return this._tucCost; } set { if (Converter.IsEquivalentTo(this._tucCost, value)) { return; } this._tucCost = value; OnChange(479, value); } }
		#endregion

    }
}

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
	/// LHAInflation is a rule defining that the maximum LHA of an appraisal is a rate over the value it had a certain number of years ago
	/// </summary>
	[Table(Name="dbo.LHAInflations")]
	public class LHAInflation : LightBindingDataSource, IDeletable, IScriptUpdate, Interfaces.ILHAInflation
    {
        #region Private Fields
        private int _Identity_;
		private System.Guid _liID;
		private int _liYearStart;
		private double _liRate;

        #endregion

        #region Public Methods

        /// <summary>For internal use only.</summary>
        public void ScriptDelete(StringBuilder output)
        {
             output.AppendFormat(@"
Delete	dbo.LHAInflations 
where	liID = {0}", LandscapeDBDataContext.ToSql(this.liID));
        }

        /// <summary>For internal use only.</summary>
        public void ScriptInsert(StringBuilder output)
        {
            // When the override hook returns true it has already written the script, and the
            // default one is skipped.
            if (OverrideScriptInsert(output)) { return; }
            // Dropping the first four characters removes the "dbo." prefix, so the procedure
            // called is Upsert_LHAInflations. A table in a schema with a name of another length
            // would produce the wrong procedure name.
            string tableName = "dbo.LHAInflations".Substring(4);

            // The arguments must stay in the procedure's parameter order: liID, liYearStart,
            // liRate. Identity_ is left out because the database generates it.
            output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}, {3}", tableName, LandscapeDBDataContext.ToSql(this.liID), LandscapeDBDataContext.ToSql(this.liYearStart), LandscapeDBDataContext.ToSql(this.liRate));
        }

        /// <summary>For internal use only.</summary>
        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output)) { return; }
            // liID is the key, so it appears only in the where clause, never in the set list.
            output.AppendFormat(@"
Update	dbo.LHAInflations
	set		liYearStart = {0}, liRate = {1}
	where	liID = {2}", LandscapeDBDataContext.ToSql(this.liYearStart), LandscapeDBDataContext.ToSql(this.liRate), LandscapeDBDataContext.ToSql(this.liID));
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
            // References are handled before this row is queued for deletion.
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>For internal use only.</summary>
        public override void Update(LightBindingDataSource other)
        {
            // The cast throws if other is not an LHAInflation.
            LHAInflation o = (LHAInflation)other;
            // Only the value columns are copied, so liID and Identity_ keep this instance's
            // identity.
            this.liYearStart = o.liYearStart;
			this.liRate = o.liRate;
			}

        #endregion
        #region Constructor and Dispose
        /// <summary>
        /// Constructs an instance of LHAInflation
        /// </summary>
        public LHAInflation() : this(true) { }

        /// <summary>
		/// Constructs an instance of LHAInflation
		/// </summary>
        /// <param name="subscribeToChanges">If true, the created instance of LHAInflation will automatically receive changes made elsewhere;
        /// otherwise the created instance of LHAInflation will be independent and self-contained.</param>
        public LHAInflation(bool subscribeToChanges)
        {
            // With false, the instance is never subscribed to the default context.
            if(subscribeToChanges) OnCreated();
        }

		/// <summary>For internal use only.</summary>
		public override void Dispose()
		{
			base.Dispose();
		}

        #endregion
        #region Column Mappings
		/// <summary>
		/// Setters skip OnChange when the new value is equivalent, so no change is raised for
		/// unchanged data.
		/// </summary>
		[PropID(442)]
		[Column(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_ { get { return this._Identity_; } set { if (Converter.IsEquivalentTo(this._Identity_, value)) { return; } this._Identity_ = value; OnChange(442, value); } }

		/// <summary>
		/// The key is excluded from update checks through UpdateCheck.Never.
		/// </summary>
		[PropID(443)]
		[Column(Storage="_liID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid liID { get { return this._liID; } set { if (Converter.IsEquivalentTo(this._liID, value)) { return; } this._liID = value; OnChange(443, value); } }

		[PropID(444)]
		[Column(Storage="_liYearStart", DbType="Int NOT NULL", CanBeNull=false)]
		public int liYearStart { get { return this._liYearStart; } set { if (Converter.IsEquivalentTo(this._liYearStart, value)) { return; } this._liYearStart = value; OnChange(444, value); } }

		[PropID(445)]
		[Column(Storage="_liRate", DbType="Float NOT NULL", CanBeNull=false)]
		public double liRate { get { return this._liRate; } set { if (Converter.IsEquivalentTo(this._liRate, value)) { return; } this._liRate = value; OnChange(445, value); } }
		#endregion

        #region Precaching & Cache-Viewing
        public static bool Cacheable = true;
        public static bool KeepInSync = false;
        public static bool PreCache = true;
        #endregion

    }
}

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
	/// LHACap is a rule defining how LHA is to be capped for a given number of bedrooms and at a specified time.
	/// </summary>
	/// <remarks>
	/// LHACap is a rule defining that the LHA of an appraisal must not
	/// exceed a certain value, given the number of bedrooms and some date.
	/// </remarks>
	[Table(Name="dbo.LHACaps")]
	public class LHACap : LightBindingDataSource, IDeletable, IScriptUpdate
    {
        #region Private Fields
        /// <summary>
        /// These fields back the column properties below. _lcCap and _lcAppliesFrom are nullable to
        /// match the nullable Float and Date columns.
        /// </summary>
        private int _Identity_;
		private System.Guid _lcID;
		private int _lcBedrooms;
		private System.Nullable<double> _lcCap;
		private System.Nullable<DateTime> _lcAppliesFrom;

        #endregion

        #region Public Methods

        /// <summary>For internal use only.</summary>
        public void ScriptDelete(StringBuilder output)
        {
             // Verbatim string: its line breaks and tabs go into the script exactly as written.
             output.AppendFormat(@"
Delete	dbo.LHACaps 
where	lcID = {0}", LandscapeDBDataContext.ToSql(this.lcID));
        }

        /// <summary>For internal use only.</summary>
        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output)) { return; }
            // Substring(4) drops "dbo.", so the procedure called is Upsert_LHACaps.
            string tableName = "dbo.LHACaps".Substring(4);

            // Argument order lcID, lcBedrooms, lcCap, lcAppliesFrom must match the procedure's
            // parameters.
            output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}, {3}, {4}", tableName, LandscapeDBDataContext.ToSql(this.lcID), LandscapeDBDataContext.ToSql(this.lcBedrooms), LandscapeDBDataContext.ToSql(this.lcCap), LandscapeDBDataContext.ToSql(this.lcAppliesFrom));
        }

        /// <summary>For internal use only.</summary>
        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output)) { return; }
            output.AppendFormat(@"
Update	dbo.LHACaps
	set		lcBedrooms = {0}, lcCap = {1}, lcAppliesFrom = {2}
	where	lcID = {3}", LandscapeDBDataContext.ToSql(this.lcBedrooms), LandscapeDBDataContext.ToSql(this.lcCap), LandscapeDBDataContext.ToSql(this.lcAppliesFrom), LandscapeDBDataContext.ToSql(this.lcID));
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
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>For internal use only.</summary>
        public override void Update(LightBindingDataSource other)
        {
            // A direct cast, so another type throws InvalidCastException. lcID and Identity_ are
            // left as they are.
            LHACap o = (LHACap)other;
            this.lcBedrooms = o.lcBedrooms;
			this.lcCap = o.lcCap;
			this.lcAppliesFrom = o.lcAppliesFrom;
			}

        #endregion

        #region Constructor and Dispose
        /// <summary>
        /// Constructs an instance of LHACap
        /// </summary>
        public LHACap() : this(true) { }

        /// <summary>
		/// Constructs an instance of LHACap
		/// </summary>
        /// <param name="subscribeToChanges">If true, the created instance of LHACap will automatically receive changes made elsewhere;
        /// otherwise the created instance of LHACap will be independent and self-contained.</param>
        public LHACap(bool subscribeToChanges)
        {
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
		/// PropIDs 437 to 441 are the change ids passed to OnChange. Each setter returns early when
		/// Converter.IsEquivalentTo reports the old and new values as equivalent.
		/// </summary>
		[PropID(437)]
		[Column(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_ { get { return this._Identity_; } set { if (Converter.IsEquivalentTo(this._Identity_, value)) { return; } this._Identity_ = value; OnChange(437, value); } }

		[PropID(438)]
		[Column(Storage="_lcID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid lcID { get { return this._lcID; } set { if (Converter.IsEquivalentTo(this._lcID, value)) { return; } this._lcID = value; OnChange(438, value); } }

		[PropID(439)]
		[Column(Storage="_lcBedrooms", DbType="Int NOT NULL", CanBeNull=false)]
		public int lcBedrooms { get { return this._lcBedrooms; } set { if (Converter.IsEquivalentTo(this._lcBedrooms, value)) { return; } this._lcBedrooms = value; OnChange(439, value); } }

		[PropID(440)]
		[Column(Storage="_lcCap", DbType="Float")]
		public System.Nullable<double> lcCap { get { return this._lcCap; } set { if (Converter.IsEquivalentTo(this._lcCap, value)) { return; } this._lcCap = value; OnChange(440, value); } }

		/// <summary>
		/// The Date column keeps no time of day, so any time part is lost once stored.
		/// </summary>
		[PropID(441)]
		[Column(Storage="_lcAppliesFrom", DbType="Date")]
		public System.Nullable<System.DateTime> lcAppliesFrom { get { return this._lcAppliesFrom; } set { if (Converter.IsEquivalentTo(this._lcAppliesFrom, value)) { return; } this._lcAppliesFrom = value; OnChange(441, value); } }
		#endregion

    }
}

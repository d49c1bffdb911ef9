/*
 * Maps one row of dbo.SensitivityScenariosInputOutputs that ties a sensitivity scenario to an
 * appraisal question by two foreign keys, plus a type, optional bounds and variation, an order and
 * a percentage flag. Each column setter ignores a value that Converter.IsEquivalentTo finds equal,
 * and otherwise stores it and calls OnChange with the same number as its PropID. The script
 * methods append T-SQL text, with values formatted by LandscapeDBDataContext.ToSql, to a caller's
 * StringBuilder and run nothing themselves. The two association properties load their entity from
 * LandscapeDBDataContext.Default on first read and keep the foreign key in step with the entity
 * assigned, so a key and its entity are never set separately.
 */
using System.Xml.Serialization;
using Landscape.Helper.ThreadedCollections.old;
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Microsoft.Win32;
using System.Reflection.Emit;
namespace Landscape.Data
{
    [Table(Name="dbo.SensitivityScenariosInputOutputs")]
	public class SensitivityScenariosInputOutput : LightBindingDataSource, IDeletable, IScriptUpdate, Interfaces.IInputOutput
    {
        #region Private Fields
        private int _Identity_;
		private System.Guid _ssioID;
		private System.Guid _ssioSensitivityScenarioID;
		private System.Guid _ssioAppraisalQuestionID;
		private short _ssioType;
		private System.Nullable<double> _ssioLowerBound;
		private System.Nullable<double> _ssioUpperBound;
		private System.Nullable<double> _ssioVariation;
		private int _ssioOrder;
		private bool _ssioIsPercentage;
		/// <summary>
		/// These references stay empty until first read or assignment; while either holds a value,
		/// writing its matching key property directly throws.
		/// </summary>
		private EntityRef<AppraisalQuestion> _AppraisalQuestion;
		private EntityRef<SensitivityScenario> _SensitivityScenario;

        #endregion

        #region Public Methods

        /// <summary>For internal use only.</summary>
        public void ScriptDelete(StringBuilder output)
        {
             // The delete is keyed only by ssioID and is appended, not run, so several scripts can
             // collect in one builder before anything executes.
             output.AppendFormat(@"
Delete	dbo.SensitivityScenariosInputOutputs 
where	ssioID = {0}", LandscapeDBDataContext.ToSql(this.ssioID));
        }

        /// <summary>For internal use only.</summary>
        public void ScriptInsert(StringBuilder output)
        {
            // When the base class's OverrideScriptInsert writes its own script and returns true,
            // nothing more is appended.
            if (OverrideScriptInsert(output)) { return; }
            // Substring(4) drops the four-character "dbo." prefix, so the procedure called is
            // Upsert_SensitivityScenariosInputOutputs.
            string tableName = "dbo.SensitivityScenariosInputOutputs".Substring(4);

            // Arguments are positional: ssioID first, then the eight other columns in the same
            // order as the Update statement, so the procedure's parameter order must match this
            // list.
            output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}", tableName, LandscapeDBDataContext.ToSql(this.ssioID), LandscapeDBDataContext.ToSql(this.ssioSensitivityScenarioID), LandscapeDBDataContext.ToSql(this.ssioAppraisalQuestionID), LandscapeDBDataContext.ToSql(this.ssioType), LandscapeDBDataContext.ToSql(this.ssioLowerBound), LandscapeDBDataContext.ToSql(this.ssioUpperBound), LandscapeDBDataContext.ToSql(this.ssioVariation), LandscapeDBDataContext.ToSql(this.ssioOrder), LandscapeDBDataContext.ToSql(this.ssioIsPercentage));
        }

        /// <summary>For internal use only.</summary>
        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output)) { return; }
            // ssioID appears only in the where clause as {8}; the key itself is never changed by
            // this script.
            output.AppendFormat(@"
Update	dbo.SensitivityScenariosInputOutputs
	set		ssioSensitivityScenarioID = {0}, ssioAppraisalQuestionID = {1}, ssioType = {2}, ssioLowerBound = {3}, ssioUpperBound = {4}, ssioVariation = {5}, ssioOrder = {6}, ssioIsPercentage = {7}
	where	ssioID = {8}", LandscapeDBDataContext.ToSql(this.ssioSensitivityScenarioID), LandscapeDBDataContext.ToSql(this.ssioAppraisalQuestionID), LandscapeDBDataContext.ToSql(this.ssioType), LandscapeDBDataContext.ToSql(this.ssioLowerBound), LandscapeDBDataContext.ToSql(this.ssioUpperBound), LandscapeDBDataContext.ToSql(this.ssioVariation), LandscapeDBDataContext.ToSql(this.ssioOrder), LandscapeDBDataContext.ToSql(this.ssioIsPercentage), LandscapeDBDataContext.ToSql(this.ssioID));
        }

        #endregion

        #region OnCreated and Collection Key Mappings

        /// <summary>
        /// Called only from the constructor when subscribeToChanges is true, registering this
        /// instance with the shared Default context.
        /// </summary>
        private void OnCreated()
        {
            LandscapeDBDataContext.Default.Subscribe(this);
        }

        #endregion

        #region Convenience Methods

        /// <summary>For internal use only.</summary>
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            // DeleteReferences runs before the row itself is queued for deletion on the given
            // context.
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>For internal use only.</summary>
        public override void Update(LightBindingDataSource other)
        {
            // A different runtime type throws InvalidCastException; every column except Identity_
            // and ssioID is copied through its setter, so only changed values raise OnChange.
            SensitivityScenariosInputOutput o = (SensitivityScenariosInputOutput)other;
            // If this instance already holds a SensitivityScenario and the incoming key differs,
            // this setter throws ForeignKeyReferenceAlreadyHasValueException; the next line
            // behaves the same for AppraisalQuestion.
            this.ssioSensitivityScenarioID = o.ssioSensitivityScenarioID;
			this.ssioAppraisalQuestionID = o.ssioAppraisalQuestionID;
			this.ssioType = o.ssioType;
			this.ssioLowerBound = o.ssioLowerBound;
			this.ssioUpperBound = o.ssioUpperBound;
			this.ssioVariation = o.ssioVariation;
			this.ssioOrder = o.ssioOrder;
			this.ssioIsPercentage = o.ssioIsPercentage;
			}

        #endregion
        #region Constructor and Dispose
        /// <summary>
        /// Constructs an instance of SensitivityScenariosInputOutput
        /// </summary>
        public SensitivityScenariosInputOutput() : this(true) { }

        /// <summary>
		/// Constructs an instance of SensitivityScenariosInputOutput
		/// </summary>
        /// <param name="subscribeToChanges">If true, the created instance of SensitivityScenariosInputOutput will automatically receive changes made elsewhere;
        /// otherwise the created instance of SensitivityScenariosInputOutput will be independent and self-contained.</param>
        public SensitivityScenariosInputOutput(bool subscribeToChanges)
        {
			// Both references start empty, so the first read of either association queries the
			// Default context.
			this._AppraisalQuestion = default(EntityRef<AppraisalQuestion>);
			this._SensitivityScenario = default(EntityRef<SensitivityScenario>);
			if(subscribeToChanges) OnCreated();
        }

		/// <summary>For internal use only.</summary>
		public override void Dispose()
		{			this._AppraisalQuestion = default(EntityRef<AppraisalQuestion>);
			// Together with the line above, this drops the cached linked entities before the base
			// class disposes.
			this._SensitivityScenario = default(EntityRef<SensitivityScenario>);
			base.Dispose();
		}

        #endregion
        #region Column Mappings
		/// <summary>
		/// Identity_ is filled in by the database and read back after each change
		/// (AutoSync.Always); the primary key is ssioID below.
		/// </summary>
		[PropID(446)]
		[Column(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_ { get { return this._Identity_; } set { if (Converter.IsEquivalentTo(this._Identity_, value)) { return; } this._Identity_ = value; OnChange(446, value); } }

		/// <summary>
		/// The primary key takes no part in update checks and is used only in the scripts' where
		/// clauses.
		/// </summary>
		[PropID(447)]
		[Column(Storage="_ssioID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid ssioID { get { return this._ssioID; } set { if (Converter.IsEquivalentTo(this._ssioID, value)) { return; } this._ssioID = value; OnChange(447, value); } }

		/// <summary>
		/// Changing this key is refused once the SensitivityScenario reference holds an entity,
		/// since key and entity would then disagree; assign through the SensitivityScenario
		/// property, which empties the reference first.
		/// </summary>
		[PropID(448)]
		[Column(Storage="_ssioSensitivityScenarioID", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
		public System.Guid ssioSensitivityScenarioID { get { return this._ssioSensitivityScenarioID; } set { if (Converter.IsEquivalentTo(this._ssioSensitivityScenarioID, value)) { return; } if (this._SensitivityScenario.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this._ssioSensitivityScenarioID = value;
					OnChange(448, value); } }

		[PropID(449)]
		[Column(Storage="_ssioAppraisalQuestionID", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
		public System.Guid ssioAppraisalQuestionID { get { return this._ssioAppraisalQuestionID; } set { if (Converter.IsEquivalentTo(this._ssioAppraisalQuestionID, value)) { return; } if (this._AppraisalQuestion.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this._ssioAppraisalQuestionID = value;
					OnChange(449, value); } }

		[PropID(450)]
		[Column(Storage="_ssioType", DbType="SmallInt NOT NULL", CanBeNull=false)]
		public short ssioType { get { return this._ssioType; } set { if (Converter.IsEquivalentTo(this._ssioType, value)) { return; } this._ssioType = value; OnChange(450, value); } }

		/// <summary>
		/// These three columns accept null, unlike ssioOrder and ssioIsPercentage, which are NOT
		/// NULL.
		/// </summary>
		[PropID(451)]
		[Column(Storage="_ssioLowerBound", DbType="Float")]
		public System.Nullable<double> ssioLowerBound { get { return this._ssioLowerBound; } set { if (Converter.IsEquivalentTo(this._ssioLowerBound, value)) { return; } this._ssioLowerBound = value; OnChange(451, value); } }

		[PropID(452)]
		[Column(Storage="_ssioUpperBound", DbType="Float")]
		public System.Nullable<double> ssioUpperBound { get { return this._ssioUpperBound; } set { if (Converter.IsEquivalentTo(this._ssioUpperBound, value)) { return; } this._ssioUpperBound = value; OnChange(452, value); } }

		[PropID(453)]
		[Column(Storage="_ssioVariation", DbType="Float")]
		public System.Nullable<double> ssioVariation { get { return this._ssioVariation; } set { if (Converter.IsEquivalentTo(this._ssioVariation, value)) { return; } this._ssioVariation = value; OnChange(453, value); } }

		[PropID(454)]
		[Column(Storage="_ssioOrder", DbType="Int NOT NULL", CanBeNull=false)]
		public int ssioOrder { get { return this._ssioOrder; } set { if (Converter.IsEquivalentTo(this._ssioOrder, value)) { return; } this._ssioOrder = value; OnChange(454, value); } }

		[PropID(455)]
		[Column(Storage="_ssioIsPercentage", DbType="Bit NOT NULL", CanBeNull=false)]
		public bool ssioIsPercentage { get { return this._ssioIsPercentage; } set { if (Converter.IsEquivalentTo(this._ssioIsPercentage, value)) { return; } this._ssioIsPercentage = value; OnChange(455, value); } }

		[Association(Name="AppraisalQuestion_SensitivityScenariosInputOutput", Storage="_AppraisalQuestion", ThisKey="ssioAppraisalQuestionID", OtherKey="aqID", IsForeignKey=true)]
		[XmlIgnore()]
		public AppraisalQuestion AppraisalQuestion
		{
			get
			{
				try
				{
					// On first read the question is looked up by ssioAppraisalQuestionID and
					// cached; if the lookup yields nothing, First throws
					// InvalidOperationException, which the catch below does not handle.
					if (!this._AppraisalQuestion.HasLoadedOrAssignedValue)
						this._AppraisalQuestion.Entity = LandscapeDBDataContext.Default.AppraisalQuestions[ssioAppraisalQuestionID].First();
					return this._AppraisalQuestion.Entity;
				}
				catch (SqlException ex)
				{
					// SQL Server error 4060 means the database could not be opened, so the
					// connection is flagged as down; any SqlException is logged and null returned,
					// leaving the reference unloaded so the next read tries again.
					if (ex.Number == 4060) Connection.ConnectionIsDown = true;
					ex.WriteToLog();
					return null;
				}
			}
			set
			{
				AppraisalQuestion previousValue = this._AppraisalQuestion.Entity;
				// The body runs when the entity differs or nothing is loaded yet, so assigning the
				// same entity to an unloaded reference still writes its key.
				if (((previousValue != value) 
							|| (this._AppraisalQuestion.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._AppraisalQuestion.Entity = null;
					}
					// The reference is emptied before the key is written because the key setter
					// throws while the reference holds a value; this order must be kept.
					this._AppraisalQuestion = default(EntityRef<AppraisalQuestion>);
					if ((value != null))
					{
						this.ssioAppraisalQuestionID = value.aqID;
					}
					else
					{
						// Assigning null writes Guid.Empty as the key.
						this.ssioAppraisalQuestionID = default(System.Guid);
					}
					// Caching the assigned entity lets the next read return it without a query.
					this._AppraisalQuestion.Entity = value;
				}
			}
		}
		
		[Association(Name="SensitivityScenario_SensitivityScenariosInputOutput", Storage="_SensitivityScenario", ThisKey="ssioSensitivityScenarioID", OtherKey="ssID", IsForeignKey=true)]
		[XmlIgnore()]
		public SensitivityScenario SensitivityScenario
		{
			get
			{
				try
				{
					// Same lazy load as AppraisalQuestion, looked up by ssioSensitivityScenarioID
					// in the SensitivityScenarios set.
					if (!this._SensitivityScenario.HasLoadedOrAssignedValue)
						this._SensitivityScenario.Entity = LandscapeDBDataContext.Default.SensitivityScenarios[ssioSensitivityScenarioID].First();
					return this._SensitivityScenario.Entity;
				}
				catch (SqlException ex)
				{
					// Flags error 4060 as a lost connection, logs the exception and returns null,
					// leaving the reference unloaded.
					if (ex.Number == 4060) Connection.ConnectionIsDown = true;
					ex.WriteToLog();
					return null;
				}
			}
			set
			{
				SensitivityScenario previousValue = this._SensitivityScenario.Entity;
				if (((previousValue != value) 
							|| (this._SensitivityScenario.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._SensitivityScenario.Entity = null;
					}
					// Emptied before the key is set so ssioSensitivityScenarioID does not throw;
					// null writes Guid.Empty, and the new entity is then cached.
					this._SensitivityScenario = default(EntityRef<SensitivityScenario>);
					if ((value != null))
					{
						this.ssioSensitivityScenarioID = value.ssID;
					}
					else
					{
						this.ssioSensitivityScenarioID = default(System.Guid);
					}
					this._SensitivityScenario.Entity = value;
				}
			}
		}
		#endregion

    }
}

/*
 * Maps one row of dbo.AppraisalQuestionSequence for LINQ to SQL. Each row places a question, or a
 * section when the question GUID is empty, inside an appraisal type, with its order, frequency, an
 * optional summary question and a byte of applies-to flags. Column setters skip unchanged values,
 * report real changes through OnChange with the column's PropID number, and refuse to alter a key
 * whose related entity is already loaded. Association getters fetch the related entity from
 * LandscapeDBDataContext.Default on first read, while the setters write the matching key column.
 * The script methods build SQL text from the current values, and the three Include properties
 * decode and re-encode aqsAppliesTo.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Interfaces;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Data
{
    /// <summary>
    /// The primary key is the combination of aqsTypeID, aqsSectionID and aqsQuestionID, so the
    /// delete and update scripts below filter on all three.
    /// </summary>
    [Table(Name = "dbo.AppraisalQuestionSequence")]
    public class AppraisalQuestionSequence : LightBindingDataSource, IDeletable, IScriptUpdate
    {
        /// <summary>
        /// Object is cacheable
        /// </summary>
        public static bool Cacheable = true;
        /// <summary>
        /// Keeps any updates already existing in the Connection.Context up
        /// to date with the one being updated
        /// </summary>
        public static bool KeepInSync = false;
        /// <summary>
        /// Cache all entries in this table when it is created.
        /// </summary>
        public static bool PreCache = true;

        private Guid _aqsTypeID;
        private Guid _aqsSectionID;
        private Guid _aqsQuestionID;
        private int _aqsOrder;
        private int _aqsFrequency;
        private Guid? _aqsQuestionSummaryID;
        /// <summary>
        /// Bit flags read and written through the three Include properties: 1 is appraisal
        /// template, 2 is unit template and 4 is appraisals.
        /// </summary>
        private byte _aqsAppliesTo;
        private EntityRef<AppraisalSection> _AppraisalSection;
        private EntityRef<AppraisalType> _AppraisalType;
        private EntityRef<AppraisalQuestion> _AppraisalQuestion;
        /// <summary>
        /// Second reference to AppraisalQuestion, joined through aqsQuestionSummaryID rather than
        /// aqsQuestionID.
        /// </summary>
        private EntityRef<AppraisalQuestion> _AppraisalQuestion1;
        /// <summary>
        /// Cached decodings of aqsAppliesTo bits; null means the next read decodes the bit again
        /// from aqsAppliesTo.
        /// </summary>
        private bool? _IncludeInAppraisalTemplate;
        private bool? _IncludeInUnitTemplate;
        private bool? _IncludeInAppraisals;

        #region IScript Members

        public void ScriptDelete(StringBuilder output)
        {
            // The placeholders pair each column name with its value: {1} = {0} is the type, {2} =
            // {3} the section, {4} = {5} the question, and {6} is the table name.
            output.AppendFormat(@"
Delete	{6} 
where	{1} = {0}
	and	{2} = {3}
	and	{4} = {5}",
                LandscapeDBDataContext.ToSql(aqsTypeID), "aqsTypeID", "aqsSectionID", LandscapeDBDataContext.ToSql(aqsSectionID), "aqsQuestionID", LandscapeDBDataContext.ToSql(aqsQuestionID),
                "dbo.AppraisalQuestionSequence");
        }

        public void ScriptInsert(StringBuilder output)
        {
            // When the override hook returns true it has produced the output itself, and nothing
            // more is appended.
            if (OverrideScriptInsert(output))
                return;
            // Stripping the four-character "dbo." prefix gives "AppraisalQuestionSequence", so the
            // call becomes Exec Upsert_AppraisalQuestionSequence with all seven columns in
            // declaration order.
            var name = "dbo.AppraisalQuestionSequence".Substring(4);
            output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}",
                name, LandscapeDBDataContext.ToSql(aqsTypeID), LandscapeDBDataContext.ToSql(aqsSectionID), LandscapeDBDataContext.ToSql(aqsQuestionID), LandscapeDBDataContext.ToSql(aqsOrder), LandscapeDBDataContext.ToSql(aqsFrequency), LandscapeDBDataContext.ToSql(aqsQuestionSummaryID), LandscapeDBDataContext.ToSql(aqsAppliesTo));
        }

        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output))
                return;
            // Only the four non-key columns are set; the three key columns identify the row in the
            // where clause.
            output.AppendFormat(@"
Update	dbo.AppraisalQuestionSequence
	set		aqsOrder = {0}, aqsFrequency = {1}, aqsQuestionSummaryID = {2}, aqsAppliesTo = {3}
	where	aqsTypeID = {4}
	and	aqsSectionID = {5}
	and	aqsQuestionID = {6}",
                                     LandscapeDBDataContext.ToSql(aqsOrder), LandscapeDBDataContext.ToSql(aqsFrequency), LandscapeDBDataContext.ToSql(aqsQuestionSummaryID), LandscapeDBDataContext.ToSql(aqsAppliesTo), LandscapeDBDataContext.ToSql(aqsTypeID), LandscapeDBDataContext.ToSql(aqsSectionID), LandscapeDBDataContext.ToSql(aqsQuestionID));
        }

        #endregion

        private void OnCreated()
        {
            // Runs only from the constructor when subscribeToChanges is true, registering this
            // instance with the shared default context.
            LandscapeDBDataContext.Default.Subscribe(this);
        }

        #region IDeletable Members

        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            // References go first, then the row itself is queued; it is removed from the database
            // only when the context submits.
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        #endregion

        /// <summary>
        /// Copies only the non-key columns, each through its setter, so OnChange fires only for
        /// values that differ. The cast throws if other is a different entity type.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            AppraisalQuestionSequence o = (AppraisalQuestionSequence)other;
            aqsOrder = o.aqsOrder;
            aqsFrequency = o.aqsFrequency;
            aqsQuestionSummaryID = o.aqsQuestionSummaryID;
            aqsAppliesTo = o.aqsAppliesTo;
            // The copied aqsAppliesTo may carry different bits, so the cached flags are cleared
            // and the next read decodes them again.
            _IncludeInAppraisalTemplate = _IncludeInUnitTemplate = _IncludeInAppraisals = null;
        }

        /// <summary>
        /// Parameterless construction, including object initialisers in Create, always subscribes
        /// to the default context.
        /// </summary>
        public AppraisalQuestionSequence() : this(true)
        {
        }

        /// <summary>
        /// Passing false builds an instance that is not subscribed to the default context.
        /// </summary>
        public AppraisalQuestionSequence(bool subscribeToChanges)
        {
            _AppraisalSection = default(EntityRef<AppraisalSection>);
            _AppraisalType = default(EntityRef<AppraisalType>);
            _AppraisalQuestion = default(EntityRef<AppraisalQuestion>);
            _AppraisalQuestion1 = default(EntityRef<AppraisalQuestion>);
            if (subscribeToChanges)
                OnCreated();
        }

        public override void Dispose()
        {
            // Resetting the references drops any loaded related entities before the base class
            // disposes.
            _AppraisalSection = default(EntityRef<AppraisalSection>);
            _AppraisalType = default(EntityRef<AppraisalType>);
            _AppraisalQuestion = default(EntityRef<AppraisalQuestion>);
            _AppraisalQuestion1 = default(EntityRef<AppraisalQuestion>);
            base.Dispose();
        }

        #region Columns

        [PropID(430)]
        [Column(Storage = "_aqsTypeID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public Guid aqsTypeID
        {
            get { return _aqsTypeID; }
            set
            {
                // An equal value returns early, so no change is reported and the foreign key guard
                // below is not reached.
                if (Converter.IsEquivalentTo((object)_aqsTypeID, (object)value))
                    return;
                // After AppraisalType has been loaded or assigned, the key can be changed only
                // through the AppraisalType property, which resets the reference first; a direct
                // change here throws.
                if (_AppraisalType.HasLoadedOrAssignedValue)
                    throw new ForeignKeyReferenceAlreadyHasValueException();
                _aqsTypeID = value;
                // 430 matches this property's PropID attribute, telling listeners which column
                // changed.
                OnChange(430, value);
            }
        }

        [PropID(431)]
        [Column(Storage = "_aqsSectionID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public Guid aqsSectionID
        {
            get { return _aqsSectionID; }
            set
            {
                if (Converter.IsEquivalentTo((object)_aqsSectionID, (object)value))
                    return;
                if (_AppraisalSection.HasLoadedOrAssignedValue)
                    throw new ForeignKeyReferenceAlreadyHasValueException();
                _aqsSectionID = value;
                OnChange(431, value);
            }
        }

        [PropID(432)]
        [Column(Storage = "_aqsQuestionID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public Guid aqsQuestionID
        {
            get { return _aqsQuestionID; }
            set
            {
                if (Converter.IsEquivalentTo((object)_aqsQuestionID, (object)value))
                    return;
                if (_AppraisalQuestion.HasLoadedOrAssignedValue)
                    throw new ForeignKeyReferenceAlreadyHasValueException();
                _aqsQuestionID = value;
                OnChange(432, value);
            }
        }

        [PropID(433)]
        [Column(Storage = "_aqsOrder", DbType = "Int NOT NULL", CanBeNull = false)]
        public int aqsOrder
        {
            get { return _aqsOrder; }
            set
            {
                // This column has no association, so there is no foreign key guard, only the
                // equality check.
                if (Converter.IsEquivalentTo(_aqsOrder, value))
                    return;
                _aqsOrder = value;
                OnChange(433, value);
            }
        }

        [PropID(434)]
        [Column(Storage = "_aqsFrequency", DbType = "Int NOT NULL", CanBeNull = false)]
        public int aqsFrequency
        {
            get { return _aqsFrequency; }
            set
            {
                if (Converter.IsEquivalentTo(_aqsFrequency, value))
                    return;
                _aqsFrequency = value;
                OnChange(434, value);
            }
        }

        [PropID(435)]
        [Column(Storage = "_aqsQuestionSummaryID", DbType = "UniqueIdentifier")]
        public Guid? aqsQuestionSummaryID
        {
            get { return _aqsQuestionSummaryID; }
            set
            {
                if (Converter.IsEquivalentTo((object)_aqsQuestionSummaryID, (object)value))
                    return;
                // The summary key is guarded by AppraisalQuestion1, the association that reads
                // this column.
                if (_AppraisalQuestion1.HasLoadedOrAssignedValue)
                    throw new ForeignKeyReferenceAlreadyHasValueException();
                _aqsQuestionSummaryID = value;
                OnChange(435, value);
            }
        }

        [PropID(436)]
        [Column(Storage = "_aqsAppliesTo", DbType = "TinyInt NOT NULL", CanBeNull = false)]
        public byte aqsAppliesTo
        {
            get { return _aqsAppliesTo; }
            set
            {
                // Set directly, or recomputed by getSet whenever one of the Include properties is
                // assigned.
                if (Converter.IsEquivalentTo((object)_aqsAppliesTo, (object)value))
                    return;
                _aqsAppliesTo = value;
                OnChange(436, value);
            }
        }

        #endregion

        #region Associations

        [Association(Name = "AppraisalSection_AppraisalQuestionSequence", Storage = "_AppraisalSection", ThisKey = "aqsSectionID", OtherKey = "asID", IsForeignKey = true)]
        [XmlIgnore]
        public AppraisalSection AppraisalSection
        {
            get
            {
                try
                {
                    // The section is fetched from the default context's AppraisalSections by
                    // aqsSectionID, and the first match is kept in the reference so later reads
                    // skip the lookup.
                    if (!_AppraisalSection.HasLoadedOrAssignedValue)
                        _AppraisalSection.Entity = LandscapeDBDataContext.Default.AppraisalSections[aqsSectionID].First();
                    return _AppraisalSection.Entity;
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught: error number 4060 also marks the connection as
                    // down, every such error is logged, and the getter returns null instead of
                    // throwing.
                    if (ex.Number == 4060)
                        Connection.ConnectionIsDown = true;
                    Converter.WriteToLog(ex);
                    return null;
                }
            }
            set
            {
                AppraisalSection previous = _AppraisalSection.Entity;
                // Runs when a different entity is given, or when nothing has been loaded yet, even
                // if the same reference is passed.
                if ((object)previous != (object)value || !_AppraisalSection.HasLoadedOrAssignedValue)
                {
                    if (previous != null)
                        _AppraisalSection.Entity = null;
                    // Resetting the reference makes HasLoadedOrAssignedValue false, so the
                    // aqsSectionID setter below does not throw its foreign key exception.
                    _AppraisalSection = default(EntityRef<AppraisalSection>);
                    // A null section stores Guid.Empty as the key.
                    if (value != null)
                        aqsSectionID = value.asID;
                    else
                        aqsSectionID = default(Guid);
                    // The new entity is attached only after the key is written, keeping the key
                    // and the reference consistent.
                    _AppraisalSection.Entity = value;
                }
            }
        }

        /// <summary>
        /// Same load and assign pattern as AppraisalSection, keyed by aqsTypeID against
        /// AppraisalTypes.
        /// </summary>
        [Association(Name = "AppraisalType_AppraisalQuestionSequence", Storage = "_AppraisalType", ThisKey = "aqsTypeID", OtherKey = "atID", IsForeignKey = true)]
        [XmlIgnore]
        public AppraisalType AppraisalType
        {
            get
            {
                try
                {
                    if (!_AppraisalType.HasLoadedOrAssignedValue)
                        _AppraisalType.Entity = LandscapeDBDataContext.Default.AppraisalTypes[aqsTypeID].First();
                    return _AppraisalType.Entity;
                }
                catch (SqlException ex)
                {
                    if (ex.Number == 4060)
                        Connection.ConnectionIsDown = true;
                    Converter.WriteToLog(ex);
                    return null;
                }
            }
            set
            {
                AppraisalType previous = _AppraisalType.Entity;
                if ((object)previous != (object)value || !_AppraisalType.HasLoadedOrAssignedValue)
                {
                    if (previous != null)
                        _AppraisalType.Entity = null;
                    _AppraisalType = default(EntityRef<AppraisalType>);
                    if (value != null)
                        aqsTypeID = value.atID;
                    else
                        aqsTypeID = default(Guid);
                    _AppraisalType.Entity = value;
                }
            }
        }

        /// <summary>
        /// Same pattern keyed by aqsQuestionID; assigning null leaves Guid.Empty, which makes
        /// IsSection true.
        /// </summary>
        [Association(Name = "AppraisalQuestion_AppraisalQuestionSequence", Storage = "_AppraisalQuestion", ThisKey = "aqsQuestionID", OtherKey = "aqID", IsForeignKey = true)]
        [XmlIgnore]
        public AppraisalQuestion AppraisalQuestion
        {
            get
            {
                try
                {
                    if (!_AppraisalQuestion.HasLoadedOrAssignedValue)
                        _AppraisalQuestion.Entity = LandscapeDBDataContext.Default.AppraisalQuestions[aqsQuestionID].First();
                    return _AppraisalQuestion.Entity;
                }
                catch (SqlException ex)
                {
                    if (ex.Number == 4060)
                        Connection.ConnectionIsDown = true;
                    Converter.WriteToLog(ex);
                    return null;
                }
            }
            set
            {
                AppraisalQuestion previous = _AppraisalQuestion.Entity;
                if ((object)previous != (object)value || !_AppraisalQuestion.HasLoadedOrAssignedValue)
                {
                    if (previous != null)
                        _AppraisalQuestion.Entity = null;
                    _AppraisalQuestion = default(EntityRef<AppraisalQuestion>);
                    if (value != null)
                        aqsQuestionID = value.aqID;
                    else
                        aqsQuestionID = default(Guid);
                    _AppraisalQuestion.Entity = value;
                }
            }
        }

        /// <summary>
        /// Summary question association; assigning null sets aqsQuestionSummaryID to null rather
        /// than an empty GUID.
        /// </summary>
        [Association(Name = "AppraisalQuestion_AppraisalQuestionSequence1", Storage = "_AppraisalQuestion1", ThisKey = "aqsQuestionSummaryID", OtherKey = "aqID", IsForeignKey = true)]
        [XmlIgnore]
        public AppraisalQuestion AppraisalQuestion1
        {
            get
            {
                try
                {
                    if (!_AppraisalQuestion1.HasLoadedOrAssignedValue)
                        _AppraisalQuestion1.Entity = LandscapeDBDataContext.Default.AppraisalQuestions[aqsQuestionSummaryID].First();
                    return _AppraisalQuestion1.Entity;
                }
                catch (SqlException ex)
                {
                    if (ex.Number == 4060)
                        Connection.ConnectionIsDown = true;
                    Converter.WriteToLog(ex);
                    return null;
                }
            }
            set
            {
                AppraisalQuestion previous = _AppraisalQuestion1.Entity;
                if ((object)previous != (object)value || !_AppraisalQuestion1.HasLoadedOrAssignedValue)
                {
                    if (previous != null)
                        _AppraisalQuestion1.Entity = null;
                    _AppraisalQuestion1 = default(EntityRef<AppraisalQuestion>);
                    if (value != null)
                        aqsQuestionSummaryID = value.aqID;
                    else
                        aqsQuestionSummaryID = default(Guid?);
                    _AppraisalQuestion1.Entity = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// No dependent rows are removed before this row is deleted.
        /// </summary>
        public override void DeleteReferences(LandscapeDBDataContext db)
        {
        }

        public override string ToString()
        {
            // Reads all three associations, so it can trigger database loads; a failed load yields
            // null, which prints as an empty part.
            return $"{AppraisalType} : {AppraisalSection} : {AppraisalQuestion}";
        }

        /// <summary>
        /// Bit values for aqsAppliesTo.
        /// </summary>
        private static int _includeInAppraisalTemplate_ = 1;
        private static int _includeInUnitTemplate_ = 2;
        private static int _includeInAppraisal_ = 4;
        /// <summary>
        /// Adds the bit of each flag that is true. For example, appraisal template true, unit
        /// template false and appraisals true give 1 + 0 + 4 = 5. Because the byte is rebuilt from
        /// these three flags alone, any other bits in aqsAppliesTo are dropped.
        /// </summary>
        private byte getSet()
        {
            return (byte)((IncludeInAppraisalTemplate ? _includeInAppraisalTemplate_ : 0) + (IncludeInUnitTemplate ? _includeInUnitTemplate_ : 0) + (IncludeInAppraisals ? _includeInAppraisal_ : 0));
        }

        public bool IncludeInAppraisalTemplate
        {
            get
            {
                // On first read bit 1 is decoded and cached; for example, aqsAppliesTo = 5 gives
                // true.
                if (!_IncludeInAppraisalTemplate.HasValue)
                    _IncludeInAppraisalTemplate = (aqsAppliesTo & _includeInAppraisalTemplate_) != 0;
                return _IncludeInAppraisalTemplate.Value;
            }
            set
            {
                // The cache is updated first so that getSet reads the new value. For example, from
                // aqsAppliesTo = 4, setting true gives 1 + 0 + 4 = 5.
                _IncludeInAppraisalTemplate = value;
                aqsAppliesTo = getSet();
            }
        }

        public bool IncludeInUnitTemplate
        {
            get
            {
                // Bit 2; aqsAppliesTo = 5 gives false, 6 gives true.
                if (!_IncludeInUnitTemplate.HasValue)
                    _IncludeInUnitTemplate = (aqsAppliesTo & _includeInUnitTemplate_) != 0;
                return _IncludeInUnitTemplate.Value;
            }
            set
            {
                _IncludeInUnitTemplate = value;
                aqsAppliesTo = getSet();
            }
        }

        public bool IncludeInAppraisals
        {
            get
            {
                // Bit 4; aqsAppliesTo = 3 gives false, 7 gives true.
                if (!_IncludeInAppraisals.HasValue)
                    _IncludeInAppraisals = (aqsAppliesTo & _includeInAppraisal_) != 0;
                return _IncludeInAppraisals.Value;
            }
            set
            {
                _IncludeInAppraisals = value;
                aqsAppliesTo = getSet();
            }
        }

        /// <summary>
        /// A row with no question GUID stands for a section; the three-argument Create leaves
        /// aqsQuestionID at Guid.Empty and so creates such a row.
        /// </summary>
        public bool IsSection { get { return aqsQuestionID == Guid.Empty; } }

        public string SummaryQuestion
        {
            get
            {
                if (aqsQuestionSummaryID.HasValue)
                {
                    // Looks the summary question up in Connection.Context, not in the default
                    // context used by the associations, and returns null when the ID is absent or
                    // nothing matches.
                    var first = Connection.Context.AppraisalQuestions.SingleEntity(q => q.aqID == aqsQuestionSummaryID.Value);
                    if (first is not null)
                        return first.ToString();
                }
                return null;
            }
        }
        public static AppraisalQuestionSequence Create(AppraisalType type, AppraisalSection section, LandscapeDBDataContext context)
        {
            // Each key is also set after its association; the equality check in the key setter
            // returns early, so this does not throw. Order, frequency and aqsAppliesTo keep their
            // zero defaults.
            var result = new AppraisalQuestionSequence { AppraisalSection = section, aqsSectionID = section.asID, AppraisalType = type, aqsTypeID = type.atID };
            // Queued for insert on the given context; nothing reaches the database until that
            // context submits.
            context.InsertOnSubmit(result);
            return result;
        }
        public static AppraisalQuestionSequence Create(AppraisalType type, AppraisalSection section, AppraisalQuestion question, LandscapeDBDataContext context)
        {
            // Same as the section overload, but also links the question, so IsSection is false.
            var result = new AppraisalQuestionSequence { AppraisalSection = section, aqsSectionID = section.asID, AppraisalQuestion = question, aqsQuestionID = question.aqID, AppraisalType = type, aqsTypeID = type.atID };
            context.InsertOnSubmit(result);
            return result;
        }

        public bool IsValidFor(AQSType type)
        {
            // Each template kind maps to its flag; All always passes and any other value fails.
            switch (type)
            {
                case AQSType.Appraisal:
                    return IncludeInAppraisals;
                case AQSType.AppraisalTemplate:
                    return IncludeInAppraisalTemplate;
                case AQSType.UnitTemplate:
                    return IncludeInUnitTemplate;
                case AQSType.All:
                    return true;
                default:
                    return false;
            }
        }
    }
}

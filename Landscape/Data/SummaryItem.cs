/*
 * Maps one row of dbo.SummaryItem for LINQ to SQL: a GUID key, a database-generated identity, and
 * display, order, section, question-name, format, function, report and show columns. Each setter
 * skips an unchanged value and reports a real change through OnChange with its PropID number. The
 * script methods turn the current values into delete, upsert and update SQL through ToSql. Update
 * copies another item's columns, and Create fills the required columns and queues a new row for
 * insert.
 */
using System;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Text;
using Interfaces;
using Landscape.Helper.ThreadedCollections.old;
using SelleRia;

namespace Landscape.Data
{
    /// <summary>
    /// Marked serializable and exposed through ISummaryItem; unlike the appraisal entity it has no
    /// associations.
    /// </summary>
    [Serializable]
    [Table(Name = "dbo.SummaryItem")]
    public class SummaryItem : LightBindingDataSource, IDeletable, IScriptUpdate, ISummaryItem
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

        /// <summary>
        /// Backing field for the database-generated column, which is not part of the key and does
        /// not appear in any script.
        /// </summary>
        private int _Identity;
        private Guid _siID;
        private string _siDisplay;
        private short _siOrder;
        private string _siSectionName;
        private string _siNumerator1QuestionName;
        private string _siNumerator2QuestionName;
        private string _siDivisor1QuestionName;
        private string _siDivisor2QuestionName;
        private string _siNumberFormat;
        private string _siCustomFunction;
        private string _siReportName;
        private bool _siShow;

        #region IScript Members

        public void ScriptDelete(StringBuilder output)
        {
            // The placeholders are {0} for the key value, {1} for the key column and {2} for the
            // table name, so the delete matches one siID.
            output.AppendFormat(@"
Delete	{2} 
where	{1} = {0}",
                LandscapeDBDataContext.ToSql(siID), "siID",
                "dbo.SummaryItem");
        }

        public void ScriptInsert(StringBuilder output)
        {
            // When the override hook returns true it has written the output itself, and nothing
            // more is appended.
            if (OverrideScriptInsert(output))
                return;
            // Removing "dbo." gives "SummaryItem", so this emits Exec Upsert_SummaryItem with the
            // twelve columns after Identity, starting with siID.
            var name = "dbo.SummaryItem".Substring(4);
            output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}",
                name, LandscapeDBDataContext.ToSql(siID), LandscapeDBDataContext.ToSql(siDisplay), LandscapeDBDataContext.ToSql(siOrder), LandscapeDBDataContext.ToSql(siSectionName), LandscapeDBDataContext.ToSql(siNumerator1QuestionName), LandscapeDBDataContext.ToSql(siNumerator2QuestionName), LandscapeDBDataContext.ToSql(siDivisor1QuestionName), LandscapeDBDataContext.ToSql(siDivisor2QuestionName), LandscapeDBDataContext.ToSql(siNumberFormat), LandscapeDBDataContext.ToSql(siCustomFunction), LandscapeDBDataContext.ToSql(siReportName), LandscapeDBDataContext.ToSql(siShow));
        }

        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output))
                return;
            // Sets every column except siID and Identity, matching the row by siID placed last as
            // {11}.
            output.AppendFormat(@"
Update	dbo.SummaryItem
	set		siDisplay = {0}, siOrder = {1}, siSectionName = {2}, siNumerator1QuestionName = {3}, siNumerator2QuestionName = {4}, siDivisor1QuestionName = {5}, siDivisor2QuestionName = {6}, siNumberFormat = {7}, siCustomFunction = {8}, siReportName = {9}, siShow = {10}
	where	siID = {11}",
                                     LandscapeDBDataContext.ToSql(siDisplay), LandscapeDBDataContext.ToSql(siOrder), LandscapeDBDataContext.ToSql(siSectionName), LandscapeDBDataContext.ToSql(siNumerator1QuestionName), LandscapeDBDataContext.ToSql(siNumerator2QuestionName), LandscapeDBDataContext.ToSql(siDivisor1QuestionName), LandscapeDBDataContext.ToSql(siDivisor2QuestionName), LandscapeDBDataContext.ToSql(siNumberFormat), LandscapeDBDataContext.ToSql(siCustomFunction), LandscapeDBDataContext.ToSql(siReportName), LandscapeDBDataContext.ToSql(siShow), LandscapeDBDataContext.ToSql(siID));
        }

        #endregion

        private void OnCreated()
        {
            // Runs only when the constructor receives true, registering the item with the shared
            // default context.
            LandscapeDBDataContext.Default.Subscribe(this);
        }

        #region IDeletable Members

        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            // DeleteReferences runs before the item is queued, and the row is removed only when
            // the context submits.
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        #endregion

        public override void Update(LightBindingDataSource other)
        {
            // The cast throws if other is not a SummaryItem; siID and Identity are not copied, so
            // the key and the generated number stay as they are.
            SummaryItem o = (SummaryItem) other;
            // Each assignment goes through its setter, so only values that differ raise OnChange.
            siDisplay = o.siDisplay;
            siOrder = o.siOrder;
            siSectionName = o.siSectionName;
            siNumerator1QuestionName = o.siNumerator1QuestionName;
            siNumerator2QuestionName = o.siNumerator2QuestionName;
            siDivisor1QuestionName = o.siDivisor1QuestionName;
            siDivisor2QuestionName = o.siDivisor2QuestionName;
            siNumberFormat = o.siNumberFormat;
            siCustomFunction = o.siCustomFunction;
            siReportName = o.siReportName;
            siShow = o.siShow;
        }

        /// <summary>
        /// The parameterless constructor always subscribes.
        /// </summary>
        public SummaryItem() : this(true)
        {
        }

        /// <summary>
        /// Create passes its own flag here, so items built through it can skip subscription.
        /// </summary>
        public SummaryItem(bool subscribeToChanges)
        {
            if (subscribeToChanges)
                OnCreated();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        #region Columns

        /// <summary>
        /// IsDbGenerated with AutoSync.Always means the database supplies this value, and LINQ to
        /// SQL reads it back after each insert or update.
        /// </summary>
        [PropID(404)]
        [Column(Storage = "_Identity", Name = "[Identity]", AutoSync = AutoSync.Always, DbType = "Int NOT NULL IDENTITY", IsDbGenerated = true, CanBeNull = false)]
        public int Identity
        {
            get { return _Identity; }
            set
            {
                if (Converter.IsEquivalentTo(_Identity, value))
                    return;
                _Identity = value;
                OnChange(404, value);
            }
        }

        [PropID(405)]
        [Column(Storage = "_siID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public Guid siID
        {
            get { return _siID; }
            set
            {
                // The primary key; Create assigns a new GUID, and the scripts and Update never
                // change it.
                if (Converter.IsEquivalentTo((object)_siID, (object)value))
                    return;
                _siID = value;
                OnChange(405, value);
            }
        }

        [PropID(406)]
        [Column(Storage = "_siDisplay", DbType = "NVarChar(50) NOT NULL", CanBeNull = false)]
        public string siDisplay
        {
            get { return _siDisplay; }
            set
            {
                // String columns pass StringComparison.InvariantCulture to the equality check
                // before deciding whether anything changed.
                if (Converter.IsEquivalentTo(_siDisplay, value, StringComparison.InvariantCulture))
                    return;
                _siDisplay = value;
                OnChange(406, value);
            }
        }

        /// <summary>
        /// Stored as SmallInt, so the order must fit in a short.
        /// </summary>
        [PropID(407)]
        [Column(Storage = "_siOrder", DbType = "SmallInt NOT NULL", CanBeNull = false)]
        public short siOrder
        {
            get { return _siOrder; }
            set
            {
                if (Converter.IsEquivalentTo((object)_siOrder, (object)value))
                    return;
                _siOrder = value;
                OnChange(407, value);
            }
        }

        [PropID(408)]
        [Column(Storage = "_siSectionName", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string siSectionName
        {
            get { return _siSectionName; }
            set
            {
                if (Converter.IsEquivalentTo(_siSectionName, value, StringComparison.InvariantCulture))
                    return;
                _siSectionName = value;
                OnChange(408, value);
            }
        }

        /// <summary>
        /// A NOT NULL column with no default, which is why Create sets it to an empty string.
        /// </summary>
        [PropID(409)]
        [Column(Storage = "_siNumerator1QuestionName", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string siNumerator1QuestionName
        {
            get { return _siNumerator1QuestionName; }
            set
            {
                if (Converter.IsEquivalentTo(_siNumerator1QuestionName, value, StringComparison.InvariantCulture))
                    return;
                _siNumerator1QuestionName = value;
                OnChange(409, value);
            }
        }

        /// <summary>
        /// This and the following columns up to siReportName allow nulls, and Create leaves all but
        /// siReportName null.
        /// </summary>
        [PropID(410)]
        [Column(Storage = "_siNumerator2QuestionName", DbType = "NVarChar(128)")]
        public string siNumerator2QuestionName
        {
            get { return _siNumerator2QuestionName; }
            set
            {
                if (Converter.IsEquivalentTo(_siNumerator2QuestionName, value, StringComparison.InvariantCulture))
                    return;
                _siNumerator2QuestionName = value;
                OnChange(410, value);
            }
        }

        [PropID(411)]
        [Column(Storage = "_siDivisor1QuestionName", DbType = "NVarChar(128)")]
        public string siDivisor1QuestionName
        {
            get { return _siDivisor1QuestionName; }
            set
            {
                if (Converter.IsEquivalentTo(_siDivisor1QuestionName, value, StringComparison.InvariantCulture))
                    return;
                _siDivisor1QuestionName = value;
                OnChange(411, value);
            }
        }

        [PropID(412)]
        [Column(Storage = "_siDivisor2QuestionName", DbType = "NVarChar(128)")]
        public string siDivisor2QuestionName
        {
            get { return _siDivisor2QuestionName; }
            set
            {
                if (Converter.IsEquivalentTo(_siDivisor2QuestionName, value, StringComparison.InvariantCulture))
                    return;
                _siDivisor2QuestionName = value;
                OnChange(412, value);
            }
        }

        [PropID(413)]
        [Column(Storage = "_siNumberFormat", DbType = "NVarChar(128)")]
        public string siNumberFormat
        {
            get { return _siNumberFormat; }
            set
            {
                if (Converter.IsEquivalentTo(_siNumberFormat, value, StringComparison.InvariantCulture))
                    return;
                _siNumberFormat = value;
                OnChange(413, value);
            }
        }

        [PropID(414)]
        [Column(Storage = "_siCustomFunction", DbType = "NVarChar(128)")]
        public string siCustomFunction
        {
            get { return _siCustomFunction; }
            set
            {
                if (Converter.IsEquivalentTo(_siCustomFunction, value, StringComparison.InvariantCulture))
                    return;
                _siCustomFunction = value;
                OnChange(414, value);
            }
        }

        /// <summary>
        /// Limited to 80 characters, shorter than the 128 allowed for the other name columns.
        /// </summary>
        [PropID(415)]
        [Column(Storage = "_siReportName", DbType = "NVarChar(80)")]
        public string siReportName
        {
            get { return _siReportName; }
            set
            {
                if (Converter.IsEquivalentTo(_siReportName, value, StringComparison.InvariantCulture))
                    return;
                _siReportName = value;
                OnChange(415, value);
            }
        }

        /// <summary>
        /// Create sets this to true, so new items start visible.
        /// </summary>
        [PropID(416)]
        [Column(Storage = "_siShow", DbType = "Bit NOT NULL", CanBeNull = false)]
        public bool siShow
        {
            get { return _siShow; }
            set
            {
                if (Converter.IsEquivalentTo((object)_siShow, (object)value))
                    return;
                _siShow = value;
                OnChange(416, value);
            }
        }

        #endregion

        /// <summary>
        /// Static factory to allow us to generate this from a lot of
        /// locations because it is very common
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="order"></param>
        /// <param name="context"></param>
        /// <param name="subscribeToChanges"></param>
        /// <returns></returns>
        public static SummaryItem Create(string sectionName, short order, LandscapeDBDataContext context, bool subscribeToChanges)
        {
            // Fills every NOT NULL column: a fresh GUID, localised default texts for the display
            // and report names, the given order and section, an empty first numerator name and
            // show set to true.
            var newItem = new SummaryItem(subscribeToChanges)
                              {
                                  siID = Guid.NewGuid(),
                                  siDisplay = "New summary item".LocalisedWithComment("Default name for a new summary item"),
                                  siOrder = order,
                                  siSectionName = sectionName,
                                  siNumerator1QuestionName = "",
                                  siReportName = "Unique name for reports".LocalisedWithComment("Default report name for a new summary item"),
                                  siShow = true
                              };
            // Queued for insert on the given context, which also assigns Identity when it submits.
            context.InsertOnSubmit(newItem);
            return newItem;
        }
    }
}

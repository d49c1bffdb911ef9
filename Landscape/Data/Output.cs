/*
 * Maps two LINQ to SQL entities, KeyOutput on dbo.KeyOutputs and vwChangesToTree on
 * dbo.vwChangesToTree, onto LightBindingDataSource change tracking. Each column setter returns
 * early when Converter.IsEquivalentTo finds no change; otherwise it stores the value and calls
 * OnChange with the number from its PropID. The Script methods append T-SQL text to a caller's
 * StringBuilder as a delete, an Exec Upsert_<table> call or an Update statement. KeyOutput also
 * keeps its short koInputBasis column and its Input enum in step. It recomputes Format from Input
 * and the linked question, and it loads its two associations lazily from
 * LandscapeDBDataContext.Default, logging SQL errors and returning null.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Landscape.Helper.ThreadedCollections.old;


namespace Landscape.Data
{
  /// <summary>
  /// A key output row linking an appraisal type to an appraisal question, with an input basis, warn
  /// and error levels, and optional benchmarking and sensitivity sequence numbers.
  /// </summary>
  [Table(Name = "dbo.KeyOutputs")]
  public class KeyOutput : LightBindingDataSource,
    IDeletable, IScriptUpdate, Interfaces.IBenchmark
  {
    /// <summary>
    /// Database-generated identity; AutoSync.Always makes LINQ to SQL read it back after each
    /// insert or update, and no script method writes it.
    /// </summary>
    private int _Identity_;
    /// <summary>
    /// Primary key; Create fills it with a new Guid, and the delete and update scripts use it as
    /// the only where condition.
    /// </summary>
    private System.Guid _koID;
    private System.Guid _koAppraisalTypeID;
    private System.Guid _koAppraisalQuestionID;
    private System.Nullable<int> _koBenchmarkingSequence;
    private System.Nullable<int> _koSensivitySequence;
    /// <summary>
    /// Stored form of Input; the two setters write each other, and the equality checks end the
    /// exchange after one round.
    /// </summary>
    private short _koInputBasis;
    private double _koWarnLevel;
    private double _koErrorLevel;
    private string _koDescription;
    /// <summary>
    /// Once either reference has loaded or been assigned, the matching id setter throws instead of
    /// changing the foreign key.
    /// </summary>
    private EntityRef<AppraisalType> _AppraisalType;
    private EntityRef<AppraisalQuestion> _AppraisalQuestion;

    /// <summary>
    /// Deletes by koID alone, so the script affects at most the one row with that key.
    /// </summary>
    public void ScriptDelete(StringBuilder output)
    {
      output.AppendFormat("\r\nDelete\tdbo.KeyOutputs \r\nwhere\tkoID = {0}",
        LandscapeDBDataContext.ToSql(koID));
    }

    public void ScriptInsert(StringBuilder output)
    {
      // If the base class writes its own script and returns true, nothing more is appended.
      if (OverrideScriptInsert(output))
        return;

      // Substring(4) drops the "dbo." prefix, so the call becomes Exec Upsert_KeyOutputs.
      var tableName = "dbo.KeyOutputs".Substring(4);

      // Arguments are koID followed by the eight data columns in declaration order; Identity_ is
      // left out because the database generates it.
      output.AppendFormat(
        "\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}",
        tableName,
        LandscapeDBDataContext.ToSql(koID),
        LandscapeDBDataContext.ToSql(koAppraisalTypeID),
        LandscapeDBDataContext.ToSql(koAppraisalQuestionID),
        LandscapeDBDataContext.ToSql(koBenchmarkingSequence),
        LandscapeDBDataContext.ToSql(koSensivitySequence),
        LandscapeDBDataContext.ToSql(koInputBasis),
        LandscapeDBDataContext.ToSql(koWarnLevel),
        LandscapeDBDataContext.ToSql(koErrorLevel),
        LandscapeDBDataContext.ToSql(koDescription));
    }

    public void ScriptUpdate(StringBuilder output)
    {
      if (OverrideScriptUpdate(output))
        return;

      // Sets every column except Identity_ and the koID key, which forms the where clause.
      output.AppendFormat(
        "\r\nUpdate\tdbo.KeyOutputs\r\n\tset\t\tkoAppraisalTypeID = {0}, koAppraisalQuestionID = {1}, koBenchmarkingSequence = {2}, koSensivitySequence = {3}, koInputBasis = {4}, koWarnLevel = {5}, koErrorLevel = {6}, koDescription = {7}\r\n\twhere\tkoID = {8}",
        LandscapeDBDataContext.ToSql(koAppraisalTypeID),
        LandscapeDBDataContext.ToSql(koAppraisalQuestionID),
        LandscapeDBDataContext.ToSql(koBenchmarkingSequence),
        LandscapeDBDataContext.ToSql(koSensivitySequence),
        LandscapeDBDataContext.ToSql(koInputBasis),
        LandscapeDBDataContext.ToSql(koWarnLevel),
        LandscapeDBDataContext.ToSql(koErrorLevel),
        LandscapeDBDataContext.ToSql(koDescription),
        LandscapeDBDataContext.ToSql(koID));
    }

    /// <summary>
    /// Rebuilds Input from the loaded column; for koInputBasis 2, Input becomes (InputBasis)2, and
    /// its setter's write-back of 2 stops at the equivalence check.
    /// </summary>
    private void OnLoaded()
    {
      Input = (Interfaces.InputBasis)(int)koInputBasis;
    }

    private void OnCreated()
    {
      // Only reached when the constructor is asked to subscribe; the entity then registers with
      // the shared Default context, not with any context passed to other methods.
      LandscapeDBDataContext.Default.Subscribe(this);
    }

    public void DeleteOnSubmit(LandscapeDBDataContext context)
    {
      // References are removed first, and then this row is queued for deletion on the given
      // context's next submit.
      this.DeleteReferences(context);
      context.DeleteOnSubmit(this);
    }

    public override void Update(LightBindingDataSource other)
    {
      // The cast throws if other is not a KeyOutput. Copying a different type or question id
      // throws ForeignKeyReferenceAlreadyHasValueException once this row's reference is loaded,
      // and copying koInputBasis also updates Input.
      var input = (KeyOutput)other;
      koAppraisalTypeID = input.koAppraisalTypeID;
      koAppraisalQuestionID = input.koAppraisalQuestionID;
      koBenchmarkingSequence = input.koBenchmarkingSequence;
      koSensivitySequence = input.koSensivitySequence;
      koInputBasis = input.koInputBasis;
      koWarnLevel = input.koWarnLevel;
      koErrorLevel = input.koErrorLevel;
      koDescription = input.koDescription;
    }

    /// <summary>
    /// Default construction subscribes to change notification, so objects built by Create are
    /// subscribed too.
    /// </summary>
    public KeyOutput()
      : this(true)
    {
    }

    public KeyOutput(bool subscribeToChanges)
    {
      this._AppraisalType = default(EntityRef<AppraisalType>);
      this._AppraisalQuestion = default(EntityRef<AppraisalQuestion>);
      if (subscribeToChanges)
      {
        OnCreated();
      }
    }

    public override void Dispose()
    {
      // Resetting the references to default clears their loaded state before the base class
      // disposes.
      _AppraisalType = default(EntityRef<AppraisalType>);
      _AppraisalQuestion = default(EntityRef<AppraisalQuestion>);
      base.Dispose();
    }

    [PropID(189)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Identity_", AutoSync = AutoSync.Always, DbType = "Int NOT NULL IDENTITY", IsDbGenerated = true, CanBeNull = false)]
    public int Identity_
    {
      get
      {
        return this._Identity_;
      }
      set
      {
        // Unchanged values return here, so no change notification is raised for them.
        if (Converter.IsEquivalentTo(this._Identity_, value)) return;
        this._Identity_ = value;
        base.OnChange(189, value);
      }
    }
    
    [PropID(190)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_koID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
    public System.Guid koID
    {
      get
      {
        return this._koID;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._koID, value)) return;
        this._koID = value;
        base.OnChange(190, value);
      }
    }
    
    [PropID(191)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_koAppraisalTypeID", DbType = "UniqueIdentifier NOT NULL", CanBeNull = false)]
    public System.Guid koAppraisalTypeID
    {
      get
      {
        return this._koAppraisalTypeID;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._koAppraisalTypeID, value)) return;
        // The foreign key cannot move under an already loaded reference; the AppraisalType setter
        // resets the reference first and so can change the id.
        if (this._AppraisalType.HasLoadedOrAssignedValue)
        {
          throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
        }
        this._koAppraisalTypeID = value;
        base.OnChange(191, value);
      }
    }
    
    [PropID(192)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_koAppraisalQuestionID", DbType = "UniqueIdentifier NOT NULL", CanBeNull = false)]
    public System.Guid koAppraisalQuestionID
    {
      get
      {
        return this._koAppraisalQuestionID;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._koAppraisalQuestionID, value)) return;
        if (this._AppraisalQuestion.HasLoadedOrAssignedValue)
        {
          throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
        }
        this._koAppraisalQuestionID = value;
        base.OnChange(192, value);
      }
    }
    
    [PropID(193)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_koBenchmarkingSequence", DbType="Int")]
    public System.Nullable<int> koBenchmarkingSequence
    {
      get
      {
        return this._koBenchmarkingSequence;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._koBenchmarkingSequence, value)) return;
        this._koBenchmarkingSequence = value;
        base.OnChange(193, value);
      }
    }
    
    [PropID(194)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_koSensivitySequence", DbType="Int")]
    public System.Nullable<int> koSensivitySequence
    {
      get
      {
        return this._koSensivitySequence;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._koSensivitySequence, value)) return;
        this._koSensivitySequence = value;
        base.OnChange(194, value);
      }
    }
    
    [PropID(195)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_koInputBasis", DbType="SmallInt NOT NULL", CanBeNull=false)]
    public short koInputBasis
    {
      get
      {
        return this._koInputBasis;
      }
      set
      {
        // Setting a new basis also pushes it into Input, which tries to write it back; the second
        // write matches and returns at once.
        if (Converter.IsEquivalentTo(this._koInputBasis, value)) return;
        this._koInputBasis = value;
        base.OnChange(195, value);
        Input = (Interfaces.InputBasis)(int)value;
      }
    }
    
    [PropID(196)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_koWarnLevel", DbType="Float NOT NULL", CanBeNull=false)]
    public double koWarnLevel
    {
      get
      {
        return this._koWarnLevel;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._koWarnLevel, value)) return;
        this._koWarnLevel = value;
        base.OnChange(196, value);
      }
    }
    
    [PropID(197)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_koErrorLevel", DbType="Float NOT NULL", CanBeNull=false)]
    public double koErrorLevel
    {
      get
      {
        return this._koErrorLevel;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._koErrorLevel, value)) return;
        this._koErrorLevel = value;
        base.OnChange(197, value);
      }
    }
    
    [PropID(198)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_koDescription", DbType="NVarChar(MAX)")]
    public string koDescription
    {
      get
      {
        return this._koDescription;
      }
      set
      {
        // Strings are compared with invariant-culture rules rather than by raw reference.
        if (Converter.IsEquivalentTo(this._koDescription, value, StringComparison.InvariantCulture)) return;
        this._koDescription = value;
        base.OnChange(198, value);
      }
    }
    
    [Association(Name="AppraisalType_KeyOutput", Storage="_AppraisalType", ThisKey="koAppraisalTypeID", OtherKey="atID", IsForeignKey=true)]
    [XmlIgnore]
    public AppraisalType AppraisalType
    {
      get
      {
        try
        {
          // If this is being loaded call to ensure the value is actually loaded.
          if (!this._AppraisalType.HasLoadedOrAssignedValue && !this._AppraisalType.HasLoadedOrAssignedValue)
          { // this is the load call
            // Nothing loaded or assigned yet, so the row is fetched from the Default context's
            // AppraisalTypes indexed by koAppraisalTypeID. First throws if the lookup is empty,
            // and that exception is not caught here.
            this._AppraisalType.Entity = LandscapeDBDataContext.Default
                .AppraisalTypes[koAppraisalTypeID].First();
          }

          return this._AppraisalType.Entity;
        }
        catch (System.Data.SqlClient.SqlException e)
        {
          if (e.Number == 4060)
          {
            // SQL error number 4060 additionally marks the shared connection as down.
            Connection.ConnectionIsDown = true;
          }

          // Every SqlException is logged and turned into a null result, so callers must allow for
          // a missing type.
          e.WriteToLog();
          return null;
        }
      }
      set
      {
        // Runs when the value differs or nothing is loaded. The reference is reset before the id
        // is written so that the id setter's loaded check passes. A null value leaves the id as
        // Guid.Empty.
        var entity = this._AppraisalType.Entity;
        if (entity != value || this._AppraisalType.HasLoadedOrAssignedValue == false)
        {
          if (entity != null)
          {
            this._AppraisalType.Entity = null;
          }
          this._AppraisalType = default(EntityRef<AppraisalType>);
          if (value != null)
            koAppraisalTypeID = value.atID;
          else koAppraisalTypeID = default(System.Guid);
          this._AppraisalType.Entity = value;
        }
      }
    }
    
    [Association(Name="AppraisalQuestion_KeyOutput", Storage="_AppraisalQuestion", ThisKey="koAppraisalQuestionID", OtherKey="aqID", IsForeignKey=true)]
    [XmlIgnore]
    public AppraisalQuestion AppraisalQuestion
    {
      get
      {
        try
        {
          // If this is being loaded call to ensure the value is actually loaded.
          if (!this._AppraisalQuestion.HasLoadedOrAssignedValue && !this._AppraisalQuestion.HasLoadedOrAssignedValue)
          { // this is the load call
            // Same lazy fetch as AppraisalType, keyed by koAppraisalQuestionID against
            // AppraisalQuestions; an empty lookup throws from First.
            this._AppraisalQuestion.Entity = LandscapeDBDataContext.Default
                .AppraisalQuestions[koAppraisalQuestionID].First();
          }

          return this._AppraisalQuestion.Entity;
        }
        catch (System.Data.SqlClient.SqlException e)
        {
          if (e.Number == 4060)
          {
            Connection.ConnectionIsDown = true;
          }

          e.WriteToLog();
          return null;
        }
      }
      set
      {
        // The reference is reset before koAppraisalQuestionID is set so that setter does not
        // throw, and only then is the new entity attached; null gives Guid.Empty.
        var entity = this._AppraisalQuestion.Entity;
        if (entity != value || this._AppraisalQuestion.HasLoadedOrAssignedValue == false)
        {
          if (entity != null)
          {
            this._AppraisalQuestion.Entity = null;
          }
          this._AppraisalQuestion = default(EntityRef<AppraisalQuestion>);
          if (value != null)
            koAppraisalQuestionID = value.aqID;
          else koAppraisalQuestionID = default(System.Guid);
          this._AppraisalQuestion.Entity = value;
        }
      }
    }

    public Interfaces.IQuestion Question
    {
      get
      {
        // Goes through the lazy getter, so it can query the database and can return null after a
        // SQL error.
        return this.AppraisalQuestion;
      }
    }

    public static KeyOutput Create(AppraisalType type, 
      AppraisalQuestion q, short input, LandscapeDBDataContext context)
    {
      // Initializers run in order: the key, then the type and question setters, which also fill
      // the two foreign key ids, then the basis, which also sets Input.
      var ko = new KeyOutput
      {
        koID = Guid.NewGuid(), AppraisalType = type, AppraisalQuestion = q,
        koInputBasis = input
      };
      // The new row is only queued; nothing reaches the database until the context submits.
      context.InsertOnSubmit(ko);
      return ko;
    }

 
    /// <summary>
    /// Not a mapped column; holds the enum form of koInputBasis.
    /// </summary>
    private Interfaces.InputBasis _Input;

    /// <summary>
    /// Same number as Input's PropID and the DependsOn argument on CalculateFormat, used as the
    /// change key for Input.
    /// </summary>
    private const int KeyOutput_Input = 76565655;

    [PropID(76565655)]
    public Interfaces.InputBasis Input
    {
      get => _Input;
      set
      {
        // This early return ends the mutual update with koInputBasis.
        if (_Input == value)
          return;
        _Input = value;
        koInputBasis = (short)Input;
        OnChange(KeyOutput_Input, value);
      }
    }

    /// <summary>
    /// Display format text computed by CalculateFormat; not stored in the table.
    /// </summary>
    private string _Format;

    [PropID(76567655)]
    public string Format
    {
      get => _Format;
      set
      {
        if (_Format == value)
          return;
        _Format = value;
        OnChange(76567655, value);
      }
    }

    /// <summary>
    /// Checks run in order: UnitCost gives a percentage format. No question, an empty question
    /// format, or one starting with "=" gives "#,0.0". Otherwise the question's own format is used;
    /// for example "=A1*2" gives "#,0.0". Each check reads AppraisalQuestion again through its lazy
    /// getter.
    /// </summary>
    [DependsOn(76565655)]
    public void CalculateFormat()
    {
      if (Input == Interfaces.InputBasis.UnitCost)
      {
        Format = "#,0.0%";
        return;
      }

      if (AppraisalQuestion == null)
      {
        Format = "#,0.0";
        return;
      }

      if (string.IsNullOrEmpty(AppraisalQuestion.Format))
      {
        Format = "#,0.0";
        return;
      }

      if (AppraisalQuestion.Format.StartsWith("="))
      {
        Format = "#,0.0";
        return;
      }

      Format = AppraisalQuestion.Format;
    }

    public override string ToString()
    {
      // Falls back to the base text when the question is missing or could not be loaded.
      return AppraisalQuestion != null ?
        this.AppraisalQuestion.aqFqName : base.ToString();
    }


    /// <summary>
    /// These statics hide base members of the same names, giving KeyOutput its own Cacheable and
    /// KeepInSync settings.
    /// </summary>
    public new static bool Cacheable = true;
    public new static bool KeepInSync = false;

  }

  /// <summary>
  /// Read model over the dbo.vwChangesToTree view, describing one change: table name,
  /// single-character action, one or two data ids, user name and time.
  /// </summary>
  [Table(Name = "dbo.vwChangesToTree")]
  public class vwChangesToTree : LightBindingDataSource, IDeletable, IScriptUpdate
  {
    private int _Identity_;
    private string _TableName;
    private char _Action;
    private System.Guid _DataID;
    private System.Nullable<System.Guid> _Data2ID;
    private string _UserName;
    private System.DateTime __ts;

    public void ScriptDelete(StringBuilder output)
    {
      output.AppendFormat("\r\nDelete\tdbo.vwChangesToTree \r\nwhere\t");
    }

    /// <summary>
    /// Upserts through Upsert_vwChangesToTree (the "dbo." prefix removed) with six columns;
    /// Identity_ is left out as database-generated.
    /// </summary>
    public void ScriptInsert(StringBuilder output)
    {
      if (OverrideScriptInsert(output))
        return;

      // Substring(4) drops "dbo.", leaving vwChangesToTree for the procedure name.
      var tableName = "dbo.vwChangesToTree".Substring(4);

      output.AppendFormat(
        "\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}",
        tableName,
        LandscapeDBDataContext.ToSql(TableName),
        LandscapeDBDataContext.ToSql(Action),
        LandscapeDBDataContext.ToSql(DataID),
        LandscapeDBDataContext.ToSql(Data2ID),
        LandscapeDBDataContext.ToSql(UserName),
        LandscapeDBDataContext.ToSql(_ts));
    }

    public void ScriptUpdate(StringBuilder output)
    {
      if (OverrideScriptUpdate(output))
        return;

      // The column list matches ScriptInsert, with _ts written in brackets as [_ts] just as in its
      // column mapping.
      output.AppendFormat(
        "\r\nUpdate\tdbo.vwChangesToTree\r\n\tset\t\tTableName = {0}, Action = {1}, DataID = {2}, Data2ID = {3}, UserName = {4}, [_ts] = {5}\r\n\twhere\t",
        LandscapeDBDataContext.ToSql(TableName),
        LandscapeDBDataContext.ToSql(Action),
        LandscapeDBDataContext.ToSql(DataID),
        LandscapeDBDataContext.ToSql(Data2ID),
        LandscapeDBDataContext.ToSql(UserName),
        LandscapeDBDataContext.ToSql(_ts));
    }

    public void DeleteOnSubmit(LandscapeDBDataContext context)
    {
      // References go first, then the row is queued for deletion on this context's submit.
      this.DeleteReferences(context);
      context.DeleteOnSubmit(this);
    }

    public override void Update(LightBindingDataSource other)
    {
      var input = (vwChangesToTree)other;
    }

    public vwChangesToTree()
      : this(true)
    {
    }

    public vwChangesToTree(bool subscribeToChanges)
    {
    }

    public override void Dispose()
    {
      base.Dispose();
    }

    /// <summary>
    /// Database-generated identity, read back after each write because of AutoSync.Always.
    /// </summary>
    [PropID(216)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Identity_", AutoSync = AutoSync.Always,
      DbType = "Int NOT NULL IDENTITY", IsDbGenerated = true, CanBeNull = false)]
    public int Identity_
    {
      get
      {
        return this._Identity_;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._Identity_, value)) return;
        this._Identity_ = value;
        base.OnChange(216, value);
      }
    }

    [PropID(217)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_TableName", DbType = "VarChar(47) NOT NULL", CanBeNull = false)]
    public string TableName
    {
      get
      {
        return this._TableName;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._TableName, value, StringComparison.InvariantCulture)) return;
        this._TableName = value;
        base.OnChange(217, value);
      }
    }

    [PropID(218)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Action", DbType = "Char(1) NOT NULL", CanBeNull = false)]
    public char Action
    {
      get
      {
        return this._Action;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._Action, value)) return;
        this._Action = value;
        base.OnChange(218, value);
      }
    }

    [PropID(219)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DataID", DbType = "UniqueIdentifier NOT NULL", CanBeNull = false)]
    public System.Guid DataID
    {
      get
      {
        return this._DataID;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._DataID, value)) return;
        this._DataID = value;
        base.OnChange(219, value);
      }
    }

    [PropID(220)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Data2ID", DbType = "UniqueIdentifier")]
    public System.Nullable<System.Guid> Data2ID
    {
      get
      {
        return this._Data2ID;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._Data2ID, value)) return;
        this._Data2ID = value;
        base.OnChange(220, value);
      }
    }

    [PropID(221)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_UserName", DbType = "NVarChar(64) NOT NULL", CanBeNull = false)]
    public string UserName
    {
      get
      {
        return this._UserName;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._UserName, value, StringComparison.InvariantCulture)) return;
        this._UserName = value;
        base.OnChange(221, value);
      }
    }

    /// <summary>
    /// The column is named [_ts]; new hides a member of the same name in the base class, and
    /// setting this property does not change that base member.
    /// </summary>
    [PropID(222)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "__ts", Name = "[_ts]", DbType = "DateTime NOT NULL", CanBeNull = false)]
    public new System.DateTime _ts
    {
      get
      {
        return this.__ts;
      }
      set
      {
        if (Converter.IsEquivalentTo(this.__ts, value)) return;
        this.__ts = value;
        base.OnChange(222, value);
      }
    }
  }
}

/*
 * Maps one row of dbo.Globals, a named setting whose value is stored in an sql_variant column.
 * Besides the mapped gName and gValue, four unmapped properties (Type, ValueString, ValueBoolean,
 * ValueDate) give a typed view of the value. OnLoaded fills them from gValue, and the ValueString,
 * ValueBoolean and ValueDate setters write back into gValue through their matching Changed
 * methods. Create and ValueBoolChanged store booleans as the strings "Yes" and "No", which
 * OnLoaded reads back as booleans. The Script methods write SQL text keyed on the identity
 * gPrimaryKey_.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using SelleRia;
using Landscape.Helper.ThreadedCollections.old;
using System.Data.SqlClient;
using Interfaces;
using System.Text;
using System.Xml.Serialization;
using System.Globalization;
using System.Windows;

namespace Landscape.Data
{
  [Table(Name="dbo.Globals")]
  public class Global : LightBindingDataSource, IDeletable, IScriptUpdate
  {
    public static bool Cacheable = true;

    /// <summary>
    /// There are no dependent rows, so deleting a Global queues only its own row.
    /// </summary>
    public override void DeleteReferences(LandscapeDBDataContext db)
    {
    }

    public override string ToString()
    {
      return string.Format("{0}={1}", gName, gValue);
    }

    /// <summary>
    /// Turns a bool value into "Yes" or "No" before queuing the insert, so Create("x", true, ctx)
    /// stores "Yes"; other values are kept as given. Nothing is submitted here.
    /// </summary>
    public static Global Create(string name, object value, LandscapeDBDataContext context)
    {
      Global result = new Global()
      {
        gName = name,
        gValue = value
      };

      if (result.gValue != null)
      {
        if (result.gValue.Equals(false))
          result.gValue = "No";
        if (result.gValue.Equals(true))
          result.gValue = "Yes";
      }

      context.InsertOnSubmit(result);

      return result;
    }

    /// <summary>
    /// Property ids for the unmapped view properties, passed to OnChange and named in the DependsOn
    /// attributes below.
    /// </summary>
    private const int Global_Type_PropId = 345689785;
    private const int Global_ValueString_PropId = 345689786;
    private const int Global_ValueBoolean_PropId = 345689787;
    private const int Global_ValueDate_PropId = 345689788;

    private GlobalTypes _Type;

    /// <summary>
    /// Type of variable property
    /// </summary>
    [PropIDAttribute(Global_Type_PropId)]
    public GlobalTypes Type
    {
      get { return _Type; }
      // Only raises OnChange; gValue is rewritten by ValueTypeChanged, which is tied to this id
      // through DependsOn.
      set
      {
        if (_Type == value)
          return;

        _Type = value;
        base.OnChange(Global_Type_PropId, value);
      }
    }

    private string _ValueString;

    /// <summary>
    /// string value of the property
    /// </summary>
    [PropIDAttribute(Global_ValueString_PropId)]
    public string ValueString
    {
      get { return _ValueString; }
      set
      {
        if (_ValueString == value)
          return;

        _ValueString = value;
        base.OnChange(Global_ValueString_PropId, value);
        // Called right after OnChange, so gValue follows the new text at once.
        ValueStringChanged();
      }
    }

    private bool _ValueBoolean;

    /// <summary>
    /// bool value of the property
    /// </summary>
    [PropIDAttribute(Global_ValueBoolean_PropId)]
    public bool ValueBoolean
    {
      get { return _ValueBoolean; }
      set
      {
        if (_ValueBoolean == value)
          return;

        _ValueBoolean = value;
        base.OnChange(Global_ValueBoolean_PropId, value);
        // Called right after OnChange, so gValue becomes "Yes" or "No" at once.
        ValueBoolChanged();
      }
    }

    private DateTime _ValueDate;

    /// <summary>
    /// date value of the property
    /// </summary>
    [PropIDAttribute(Global_ValueDate_PropId)]
    public DateTime ValueDate
    {
      get { return _ValueDate; }
      set
      {
        if (_ValueDate == value)
          return;

        _ValueDate = value;
        base.OnChange(Global_ValueDate_PropId, value);
        // Called right after OnChange, so gValue takes the new date at once.
        ValueDateChanged();
      }
    }

    /// <summary>
    /// Copies the view matching the new Type into gValue. For Number, ValueString goes through
    /// Converter.TryConvert with 0.0, and ValueString is then rewritten from the converted value,
    /// which in turn runs ValueStringChanged. For Boolean the bool itself is stored, while
    /// ValueBoolChanged stores "Yes" or "No". Types without a case leave gValue as it is.
    /// </summary>
    [DependsOn(Global_Type_PropId)]
    public void ValueTypeChanged()
    {
      switch (Type)
      {
        default:
          break;
        case GlobalTypes.String:
          this.gValue = ValueString;
          break;
        case GlobalTypes.Number:
          gValue = Converter.TryConvert(ValueString, 0.0);
          ValueString = gValue == null ? null : gValue.ToString();
          break;
        case GlobalTypes.Date:
          this.gValue = ValueDate;
          break;
        case GlobalTypes.Boolean:
          this.gValue = ValueBoolean;
          break;
      }
    }

    /// <summary>
    /// Empty or null text sets gValue to an empty string whatever the Type. Otherwise only the
    /// String and Number types take the text, and Date or Boolean leave gValue unchanged.
    /// </summary>
    [DependsOn(Global_ValueString_PropId)]
    public void ValueStringChanged()
    {
      if (string.IsNullOrEmpty(ValueString))
      {
        this.gValue = "";
        return;
      }

      switch (Type)
      {
        case GlobalTypes.String:
          this.gValue = ValueString;
          break;
        case GlobalTypes.Number:
          this.gValue = Converter.TryConvert(ValueString, 0.0);
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Stores the DateTime itself; OnLoaded recognises both a DateTime value and text in its date
    /// pattern.
    /// </summary>
    [DependsOn(Global_ValueDate_PropId)]
    public void ValueDateChanged()
    {
      this.gValue = ValueDate;
    }

    [DependsOn(Global_ValueBoolean_PropId)]
    public void ValueBoolChanged()
    {
      this.gValue = ValueBoolean ? "Yes" : "No";
    }

    /// <summary>
    /// Deletes by the identity key gPrimaryKey_.
    /// </summary>
    public void ScriptDelete(StringBuilder output)
    {
      output.AppendFormat(@"
Delete	dbo.Globals 
where	gPrimaryKey_ = {0}",
        LandscapeDBDataContext.ToSql(gPrimaryKey_));
    }

    public void ScriptInsert(StringBuilder output)
    {
      if (OverrideScriptInsert(output))
        return;

      // The key is not passed; gPrimaryKey_ is a database-generated identity, so Upsert_Globals
      // receives only the name and value.
      string spName = "dbo.Globals".Substring(4);

      output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}",
        spName,
        LandscapeDBDataContext.ToSql(gName),
        LandscapeDBDataContext.ToSql(gValue)
        );
    }

    public void ScriptUpdate(StringBuilder output)
    {
      if (OverrideScriptUpdate(output))
        return;

      // Updates both name and value, matching the row on gPrimaryKey_.
      output.AppendFormat(@"
Update	dbo.Globals
	set		gName = {0}, gValue = {1}
	where	gPrimaryKey_ = {2}",
        LandscapeDBDataContext.ToSql(gName),
        LandscapeDBDataContext.ToSql(gValue),
        LandscapeDBDataContext.ToSql(gPrimaryKey_
        ));
    }

    /// <summary>
    /// Derives the view properties from gValue by writing their backing fields, so no OnChange and
    /// no Changed method runs. ValueDate defaults to the current time, and a null gValue leaves the
    /// view properties at their defaults.
    /// </summary>
    private void OnLoaded()
    {
      _ValueDate = DateTime.Now;
      if (this.gValue != null)
      {
        var s = this.gValue.ToString();

        DateTime buffer = DateTime.MinValue;
        // Text in the exact form yyyy/MM/dd HH:mm:ss is taken as a date before any other check;
        // the "/" in the pattern matches the current culture's date separator.
        if (DateTime.TryParseExact(s, "yyyy/MM/dd HH:mm:ss", CultureInfo.CurrentCulture, DateTimeStyles.None, out buffer))
        {
          this._Type = GlobalTypes.Date;
          this._ValueDate = buffer;
          return;
        }

        var type = this.gValue.GetType();
        if (type == typeof(string))
        {
          // "Yes" and "No" are matched case-sensitively; any other string becomes the String type
          // with its text in ValueString.
          if (s == "Yes" || s == "No")
          {
            this._Type = GlobalTypes.Boolean;
            this._ValueBoolean = (s == "Yes");
          }
          else
          {
            this._Type = GlobalTypes.String;
            this._ValueString = this.gValue.ToString();
          }
        }
        else if (type == typeof(double) || type == typeof(int) || type == typeof(decimal) || type == typeof(short) || type == typeof(byte))
        {
          // Numeric types become Number with their ToString text in ValueString; types not listed
          // fall through to String with ValueString left unset.
          this._Type = GlobalTypes.Number;
          this._ValueString = this.gValue.ToString();
        }
        else if (type == typeof(DateTime))
        {
          this._Type = GlobalTypes.Date;
          this._ValueDate = (DateTime)this.gValue;
        }
        else if (type == typeof(bool))
        {
          this._Type = GlobalTypes.Boolean;
          this._ValueBoolean = (bool)this.gValue;
        }
        else this._Type = GlobalTypes.String;
      }
    }

    /// <summary>
    /// Subscribes to the shared default context.
    /// </summary>
    private void OnCreated()
    {
      // Instruct the connection to subscribe to changes in this object.
      LandscapeDBDataContext.Default.Subscribe(this);
    }

    public void DeleteOnSubmit(LandscapeDBDataContext context)
    {
      DeleteReferences(context);
      context.DeleteOnSubmit(this);
    }

    /// <summary>
    /// Copies gName and gValue only; the view properties are not recomputed here.
    /// </summary>
    public override void Update(LightBindingDataSource other)
    {
      Global source = (Global)other;
      gName = source.gName;
      gValue = source.gValue;
    }

#pragma warning disable 1591
    public Global() : this(true)
    {
    }

    public Global(bool subscribeToChanges)
    {
      if (subscribeToChanges) OnCreated();
    }

    private int _gPrimaryKey_;

    private string _gName;

    private object _gValue;

    public override void Dispose()
    {
      base.Dispose();
    }

    /// <summary>
    /// Identity primary key filled in by the database; AutoSync.OnInsert reads it back after
    /// insert, so it stays 0 until the first submit.
    /// </summary>
    [PropIDAttribute(186)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_gPrimaryKey_", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
    public int gPrimaryKey_
    {
      get
      {
        return this._gPrimaryKey_;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._gPrimaryKey_, value))
          return;
        this._gPrimaryKey_ = value;
        base.OnChange(186, value);
      }
    }

		[PropIDAttribute(187)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_gName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
    public string gName
    {
      get
      {
        return this._gName;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._gName, value, StringComparison.InvariantCulture))
          return;
        this._gName = value;
        base.OnChange(187, value);
      }
    }

		/// <summary>
		/// sql_variant column, so gValue may hold a string, number, DateTime or bool; it is left
		/// out of optimistic-concurrency checks.
		/// </summary>
		[PropIDAttribute(188)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_gValue", DbType="Variant NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
    public object gValue
    {
      get
      {
        return this._gValue;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._gValue, value))
          return;
        this._gValue = value;
        base.OnChange(188, value);
      }
    }
    #pragma warning restore 1591
  }
}

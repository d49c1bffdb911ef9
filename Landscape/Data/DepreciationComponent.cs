/*
 * Maps one row of dbo.DepreciationComponents through LINQ to SQL. A row is a named share
 * (dcPercent) of a depreciation set's cost, written off evenly over dcLife years. Each mapped
 * setter stores a value only when it differs, then reports it to the base class through OnChange
 * with the property's PropID. The DepreciationSet association and the raw dcDepreciationSet key
 * are kept in step, so the parent link should be changed through the association. GetTotalByYear
 * gives one year's charge for the component, and DepreciationSet adds these up over its
 * components; the Script methods write SQL text for the row into a StringBuilder.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using Interfaces;
using SelleRia;
using System.Text;
using System.Xml.Serialization;
using Landscape.Helper.ThreadedCollections.old;
using System.Data.SqlClient;

namespace Landscape.Data
{
  [Table(Name = "dbo.DepreciationComponents")]
  public class DepreciationComponent : LightBindingDataSource, IDeletable, IScriptUpdate
  {
    public static bool Cacheable = true;
    public static bool KeepInSync = false;

    /// <summary>
    /// Tolerance below which a percentage counts as zero in GetTotalByYear.
    /// </summary>
    private const double EPSILON = 0.00001;

    /// <summary>
    /// Builds a component with a new Guid key and links it to ds, which also sets
    /// dcDepreciationSet, then inserts and submits it at once. With a null context nothing is
    /// stored and null is returned, so callers get either a persisted object or null.
    /// </summary>
    public static DepreciationComponent Create(DepreciationSet ds, string name, double percent, int life, LandscapeDBDataContext context)
    {
      DepreciationComponent result = new DepreciationComponent()
      {
        dcID = Guid.NewGuid(),
        DepreciationSet = ds,
        dcName = name,
        dcPercent = percent,
        dcLife = life
      };
      if (context != null)
      {
        context.InsertOnSubmit(result);
        context.SubmitChanges();
        return result;
      }
      return null;
    }
    public void Delete(LandscapeDBDataContext context)
    {
      // Goes through DeleteOnSubmit so references are queued first; nothing is submitted here.
      DeleteOnSubmit(context);
    }

    public override string ToString()
    {
      return dcName;
    }

    /// <summary>
    /// True when dcName equals the localised default-component text. Setting true writes that text;
    /// setting false replaces the name with the localised text for "Other", so the previous name is
    /// lost.
    /// </summary>
    public bool IsDefault
    {
      get
      {
        return dcName == SelleRia.International.LocalisedWithComment("Build", "default depreciation component");
      }
      set
      {
        if(value)
          dcName = SelleRia.International.LocalisedWithComment("Build", "default depreciation component");
        else
          dcName = SelleRia.International.LocalisedWithComment("Other", "");
      }
    }

    /// <summary>
    /// Gets the depreciation value of the depreciation component.
    /// </summary>
    /// <param name="year">The year for calculating the amount of depreciation.</param>
    internal decimal GetTotalByYear(byte year, bool isFreehold, decimal grant, decimal tsc, decimal acq)
    {
      // A zero tsc gives no charge, and this also keeps the later division by tsc from running.
      if (tsc == 0)
        return 0;

      // if the life of this component is shorter than the current year, no depreciation
      // should be applied to it.
      if (dcLife < year)
        return 0;


      // A missing or near-zero percentage gives no charge.
      if (!dcPercent.HasValue || Math.Abs(dcPercent.Value) < EPSILON)
        return 0;

      // dcPercent is used as a fraction, not divided by 100: tsc 1000, acq 200 and percent 0.5
      // give (1000 - 200) * 0.5 = 400.
      decimal percentageTotal = (tsc - acq) * Converter.AsDecimal(dcPercent,0);

        decimal otherTotal;


      otherTotal = acq;

      // Freehold cases add nothing back; otherwise acq is added back, but only for the default
      // component.
      if (isFreehold)
        otherTotal = 0;

        // The grant is deducted in proportion to the component's share of tsc. Continuing with
        // grant 100, life 10, not freehold: the default component gives (400 + 200) / 1000 = 0.6,
        // deduction 60, result (400 - 60) / 10 = 34; any other component gives 0.4, deduction 40,
        // result 36.
        decimal divided_Val = (percentageTotal + (IsDefault ? otherTotal : 0)) / tsc;
        decimal grant_Deduct = (grant) * divided_Val;
      decimal result = (percentageTotal - grant_Deduct)  / dcLife;
      return result;
    }

    /// <summary>
    /// Writes a DELETE keyed on dcID, with values formatted by LandscapeDBDataContext.ToSql.
    /// </summary>
    public void ScriptDelete(StringBuilder output)
    {
      output.AppendFormat(@"
Delete	dbo.DepreciationComponents 
where	dcID = {0}",
        LandscapeDBDataContext.ToSql(dcID));
    }

    public void ScriptInsert(StringBuilder output)
    {
      // When OverrideScriptInsert returns true it has supplied the script, and the default one is
      // skipped.
      if (OverrideScriptInsert(output))
        return;

      // Strips the "dbo." prefix, so the call becomes Exec Upsert_DepreciationComponents with the
      // key and every column.
      string spName = "dbo.DepreciationComponents".Substring(4);

      output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}, {3}, {4}, {5}",
        spName,
        LandscapeDBDataContext.ToSql(dcID),
        LandscapeDBDataContext.ToSql(dcDepreciationSet),
        LandscapeDBDataContext.ToSql(dcName),
        LandscapeDBDataContext.ToSql(dcPercent),
        LandscapeDBDataContext.ToSql(dcLife)
        );
    }

    /// <summary>
    /// Writes an UPDATE of all editable columns keyed on dcID, unless OverrideScriptUpdate handles
    /// it.
    /// </summary>
    public void ScriptUpdate(StringBuilder output)
    {
      if (OverrideScriptUpdate(output))
        return;

      output.AppendFormat(@"
Update	dbo.DepreciationComponents
	set		dcDepreciationSet = {0}, dcName = {1}, dcPercent = {2}, dcLife = {3}
	where	dcID = {4}",
       LandscapeDBDataContext.ToSql(dcDepreciationSet),
       LandscapeDBDataContext.ToSql(dcName),
       LandscapeDBDataContext.ToSql(dcPercent),
       LandscapeDBDataContext.ToSql(dcLife),
       LandscapeDBDataContext.ToSql(dcID)
        );
    }

    /// <summary>
    /// Subscribes to the shared default context, not to whichever context later tracks the object.
    /// </summary>
    private void OnCreated()
    {
      // Instruct the connection to subscribe to changes in this object.
      LandscapeDBDataContext.Default.Subscribe(this);
    }

    /// <summary>
    /// Queues dependent rows through DeleteReferences before queuing this row; the deletes happen
    /// on the context's next SubmitChanges.
    /// </summary>
    public void DeleteOnSubmit(LandscapeDBDataContext context)
    {
      DeleteReferences(context);
      context.DeleteOnSubmit(this);
    }

    /// <summary>
    /// Copies the mapped columns from another DepreciationComponent, leaving dcID and Identity_ as
    /// they are; any other type makes the cast throw.
    /// </summary>
    public override void Update(LightBindingDataSource other)
    {
      DepreciationComponent source = (DepreciationComponent)other;
      dcDepreciationSet = source.dcDepreciationSet;
      dcName = source.dcName;
      dcPercent = source.dcPercent;
      dcLife = source.dcLife;
    }

#pragma warning disable 1591
    /// <summary>
    /// The parameterless constructor always subscribes to the default context.
    /// </summary>
    public DepreciationComponent() : this(true)
    {
    }

    public DepreciationComponent(bool subscribeToChanges)
    {
      this._DepreciationSet = default(EntityRef<DepreciationSet>);
      // Passing false skips the subscription to the default context.
      if (subscribeToChanges) OnCreated();
    }
 
    private int _Identity_;

    private System.Guid _dcID;

    private System.Guid _dcDepreciationSet;

    private string _dcName;

    private System.Nullable<double> _dcPercent;

    private int _dcLife;

    private EntityRef<DepreciationSet> _DepreciationSet;

    public override void Dispose()
    {
      // Drops the reference to the loaded parent before the base cleanup.
      this._DepreciationSet = default(EntityRef<DepreciationSet>);
      base.Dispose();
    }

    /// <summary>
    /// Database-generated identity column; AutoSync.Always reads it back after every insert and
    /// update. It is not the key; dcID is.
    /// </summary>
    [PropIDAttribute(360)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
    public int Identity_
    {
      get
      {
        return this._Identity_;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._Identity_, value))
          return;
        this._Identity_ = value;
        base.OnChange(360, value);
      }
    }

		/// <summary>
		/// Primary key, given a new Guid in Create; UpdateCheck.Never leaves it out of the
		/// optimistic-concurrency check.
		/// </summary>
		[PropIDAttribute(361)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_dcID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
    public System.Guid dcID
    {
      get
      {
        return this._dcID;
      }
      set
      {
        if ((this._dcID != value))
        {
          this._dcID = value;
          base.OnChange(361, value);
        }
      }
    }

		[PropIDAttribute(362)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_dcDepreciationSet", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
    public System.Guid dcDepreciationSet
    {
      get
      {
        return this._dcDepreciationSet;
      }
      set
      {
        if ((this._dcDepreciationSet != value))
        {
          // Once the parent has been loaded or assigned, changing the raw key throws
          // ForeignKeyReferenceAlreadyHasValueException, so change the DepreciationSet property
          // instead.
          if (this._DepreciationSet.HasLoadedOrAssignedValue)
          {
            throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
          }
          this._dcDepreciationSet = value;
          base.OnChange(362, value);
        }
      }
    }

		[PropIDAttribute(363)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_dcName", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
    public string dcName
    {
      get
      {
        return this._dcName;
      }
      set
      {
        // Compared through Converter.IsEquivalentTo with the invariant culture; an equivalent name
        // raises no change.
        if (Converter.IsEquivalentTo(this._dcName, value, StringComparison.InvariantCulture))
          return;
        this._dcName = value;
        base.OnChange(363, value);
      }
    }

		/// <summary>
		/// Nullable; null or near zero makes GetTotalByYear return 0.
		/// </summary>
		[PropIDAttribute(364)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_dcPercent", DbType="Float")]
    public System.Nullable<double> dcPercent
    {
      get
      {
        return this._dcPercent;
      }
      set
      {
        if ((this._dcPercent != value))
        {
          this._dcPercent = value;
          base.OnChange(364, value);
        }
      }
    }

		/// <summary>
		/// Life in years: years beyond it get no charge, and it is the divisor of the yearly
		/// amount.
		/// </summary>
		[PropIDAttribute(365)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_dcLife", DbType="Int NOT NULL", CanBeNull=false)]
    public int dcLife
    {
      get
      {
        return this._dcLife;
      }
      set
      {
        if ((this._dcLife != value))
        {
          this._dcLife = value;
          base.OnChange(365, value);
        }
      }
    }

    [global::System.Data.Linq.Mapping.AssociationAttribute(Name="DepreciationSet_DepreciationComponent", Storage="_DepreciationSet", ThisKey="dcDepreciationSet", OtherKey="dsID", IsForeignKey=true)]
    [XmlIgnore]
    public DepreciationSet DepreciationSet
    {
      get
      {
        try
        {
          // Loads the parent on first use from the default context's DepreciationSets keyed by
          // dcDepreciationSet, and keeps it in the EntityRef.
          if ((!this._DepreciationSet.HasLoadedOrAssignedValue && (!this._DepreciationSet.HasLoadedOrAssignedValue)))
            this._DepreciationSet.Entity = LandscapeDBDataContext.Default.DepreciationSets[this.dcDepreciationSet].First();

          return this._DepreciationSet.Entity;
        }
        catch (SqlException ex)
        {
          // A SqlException numbered 4060 flags the connection as down; every SqlException is
          // logged and null is returned.
          if (ex.Number == 4060)
          {
            Connection.ConnectionIsDown = true;
          }
          Converter.WriteToLog(ex);
          return null;
        }
      }
      
      set
      {
        // The EntityRef is reset before dcDepreciationSet is written, because that setter throws
        // while a value is loaded or assigned; the new entity is attached only afterwards. A null
        // value sets the key to Guid.Empty.
        DepreciationSet previousValue = this._DepreciationSet.Entity;
        if(((previousValue != value) 
                    || (this._DepreciationSet.HasLoadedOrAssignedValue == false)))
        {
          if ((previousValue != null))
          {
            this._DepreciationSet.Entity = null;
          }
          this._DepreciationSet = default(EntityRef<DepreciationSet>);
          if ((value != null))
          {
            this.dcDepreciationSet = value.dsID;
          }
          else
          {
            this.dcDepreciationSet = default(System.Guid);
          }
          this._DepreciationSet.Entity = value;
        }
      }
    }
    #pragma warning restore 1591
  }
}

/*
 * Maps one row of dbo.DepreciationSets, a named group of DepreciationComponent rows linked through
 * their dcDepreciationSet key. Components reads those rows from Connection.Context, GetTotalByYear
 * adds up their yearly charges, and BuildComponent finds or creates the default one. Deleting a
 * set queues deletion of its components and of matching SecurityLogs rows before the set itself.
 * Setters report changes to the base class through OnChange, and the Script methods write SQL text
 * for the row.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using SelleRia;
using Landscape.Helper.ThreadedCollections.old;
using Interfaces;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Media.Effects;
using System.Xml.Serialization;
using System.Windows;


namespace Landscape.Data
{
  [Table(Name = "dbo.DepreciationSets")]
  public class DepreciationSet : LightBindingDataSource, IDepreciationSet, IDeletable, IScriptUpdate
  {
    public static bool Cacheable = true;
    public static bool KeepInSync = false;

    /// <summary>
    /// Appends the current local time, in the current culture's default format, to the given name.
    /// The insert is only queued, not submitted, unlike DepreciationComponent.Create.
    /// </summary>
    public static DepreciationSet Create(string name, LandscapeDBDataContext context)
    {
      DateTime now = DateTime.Now;
      name += " " + now.ToString();

      DepreciationSet result = new DepreciationSet()
      {
        dsID = Guid.NewGuid(),
        dsName = name
      };
      context.InsertOnSubmit(result);
      return result;
    }

    /// <summary>
    /// Deletes each component through its own Delete, then queues the set. DeleteOnSubmit runs
    /// DeleteReferences, which queues components by key and the SecurityLogs entries whose DataID
    /// is this set's key.
    /// </summary>
    public void Delete(LandscapeDBDataContext context)
    {
      foreach (var depreciationComponent in context.DepreciationComponents.Filter(dc => dc.DepreciationSet == this))
      {
        depreciationComponent.Delete(context);
      }

      DeleteOnSubmit(context);
    }

    public override void DeleteReferences(LandscapeDBDataContext db)
    {
      // Matches components by the raw key, so their DepreciationSet association does not need to
      // be loaded.
      foreach (var component in db.DepreciationComponents.Filter(dc => dc.dcDepreciationSet == dsID))
        component.DeleteOnSubmit(db);

      foreach (var change in db.SecurityLogs.Filter(s => s.DataID == dsID))
        change.DeleteOnSubmit(db);
    }

    public IEnumerable<DepreciationComponent> Components
    {
      get
      {
        // Loads every DepreciationComponent from Connection.Context into a list on each get, then
        // filters that list in memory by dsID; the filter runs lazily as the result is enumerated.
        return Connection.Context.DepreciationComponents.ToList().Where(dc => dc.dcDepreciationSet == dsID);
      }
    }

    /// <summary>
    /// Returns the first component whose IsDefault is true. If there is none, it creates and
    /// submits one named "Build" with percent 1 (the whole tsc - acq) and life 100. Any exception
    /// is logged and gives null, as does a null Connection.Context through Create.
    /// </summary>
    public DepreciationComponent BuildComponent
    {
      get
      {
        try
        {
          DepreciationComponent result = null;
          foreach (var depreciationComponent in Components)
          {
            if (depreciationComponent.IsDefault)
            {
              result = depreciationComponent;
              break;
            }
          }

          if (result == null)
            result = DepreciationComponent.Create(this, "Build", 1, 100, Connection.Context);

          return result;
        }
        catch (Exception ex)
        {
          Converter.WriteToLog(() => ex.ToString());
          return null;
        }
      }
    }

    public override string ToString()
    {
      return string.Format("{0}", dsName);
    }

    /// <summary>
    /// Passes the same arguments to each component and adds the results, so an empty set gives 0;
    /// components yielding 34 and 36 give 70.
    /// </summary>
    public decimal GetTotalByYear(byte year, bool isFreehold, decimal grant, decimal tsc, decimal acq)
    {
      decimal result = 0;
      foreach (DepreciationComponent depComp in Components)
      {
        result += depComp.GetTotalByYear(year, isFreehold,  grant, tsc, acq);
      }
      return result;
    }

    public void ScriptDelete(StringBuilder output)
    {
      output.AppendFormat(@"
Delete	dbo.DepreciationSets 
where	dsID = {0}",
        LandscapeDBDataContext.ToSql(dsID));
    }

    public void ScriptInsert(StringBuilder output)
    {
      if (OverrideScriptInsert(output))
        return;

      // Strips "dbo." so the call becomes Exec Upsert_DepreciationSets with the key and name.
      string spName = "dbo.DepreciationSets".Substring(4);

      output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}",
        spName,
        LandscapeDBDataContext.ToSql(dsID),
        LandscapeDBDataContext.ToSql(dsName)
        );
    }

    /// <summary>
    /// Only dsName is editable; the row is matched on dsID.
    /// </summary>
    public void ScriptUpdate(StringBuilder output)
    {
      if (OverrideScriptUpdate(output))
        return;

      output.AppendFormat(@"
Update	dbo.DepreciationSets
	set		dsName = {0}
	where	dsID = {1}",
        LandscapeDBDataContext.ToSql(dsName),
        LandscapeDBDataContext.ToSql(dsID)
        );
    }

    /// <summary>
    /// Subscribes to the shared default context, not to the context that inserts the object.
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
    /// Copies only dsName; any type other than DepreciationSet makes the cast throw.
    /// </summary>
    public override void Update(LightBindingDataSource other)
    {
      DepreciationSet source = (DepreciationSet)other;
      dsName = source.dsName;
    }

#pragma warning disable 1591
    public DepreciationSet() : this(true)
    {
    }

    /// <summary>
    /// Passing false skips the subscription to the default context.
    /// </summary>
    public DepreciationSet(bool subscribeToChanges)
    {
      if (subscribeToChanges) OnCreated();
    }

    private int _Identity_;

    private System.Guid _dsID;

    private string _dsName;

    public override void Dispose()
    {
      base.Dispose();
    }

    /// <summary>
    /// Database-generated identity, read back after every insert and update; the key is dsID.
    /// </summary>
    [PropIDAttribute(366)]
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
        base.OnChange(366, value);
      }
    }

    [PropIDAttribute(367)]
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_dsID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
    public System.Guid dsID
    {
      get
      {
        return this._dsID;
      }
      set
      {
        if ((this._dsID != value))
        {
          this._dsID = value;
          base.OnChange(367, value);
        }
      }
    }
			
		[PropIDAttribute(368)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_dsName", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
    public string dsName
    {
      get
      {
        return this._dsName;
      }
      set
      {
        if (Converter.IsEquivalentTo(this._dsName, value, StringComparison.InvariantCulture))
          return;
        this._dsName = value;
        base.OnChange(368, value);
      }
    }

#pragma warning restore 1591
  }
}

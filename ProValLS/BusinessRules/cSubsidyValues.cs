/*
 * Holds the subsidy values of one unit type as a thread-safe collection and adds new entries with
 * default source, type and year. PrepareInitialisation ties the collection to its cUnitType
 * parent. ChangesMade later uses that parent to signal the appraisal when the watched properties
 * change. AddNew without arguments picks the next unused source and type pair through
 * GetNextAvailable, and both AddNew overloads give the new value a ToYear one above the highest
 * present. GetItemsBy filters entries by source and type, ignoring case.
 */
namespace ProValLS.BusinessRules
{
 using System;
 using System.Collections.Generic;
 using System.Linq;
 using DRABETRO.BL.Core;

 [System.Xml.Serialization.XmlInclude(typeof(cSubsidyValues)), System.Xml.Serialization.XmlInclude(typeof(cSubsidyValue))]
 public class cSubsidyValues : ThreadSafeCollection<cSubsidyValue>
 {
  #region Fields

  private cUnitType Unit;

  #endregion

  #region Queue Nodes

  public QueueNode QueueNode_ChangesMade { get; set; }


  #endregion

  #region Instantiation

  public cSubsidyValues(ICalculator parent, int propID) : this(parent, null, propID) {}
  public cSubsidyValues(ICalculator parent, System.Reflection.PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID)
  {
  }

  protected override void PrepareInitialisation(ICalculator parent)
  {
   // The parent must be a cUnitType because ChangesMade reaches the appraisal through it; any
   // other parent fails here during set-up.
   this.Unit = parent as cUnitType;
   if (this.Unit == null)
   {
    throw new ArgumentException("I expected \"parent.ParentElement\" to be a cUnitType.");
   }
  }
  #endregion

  #region Rules

  /* >>>>>>>>>>>>>>>>>> _ChangesMade (QueueNode_ChangesMade) <<<<<<<<<<<<<<<<<<<<*/
  [DependsOn(5344)]
  [DependsOn(5344, 6434)]
  [DependsOn(5344, 6435)]
  public void ChangesMade()
  {
   // Inverts the flag instead of setting it, so its value differs after every run and each change
   // here shows up as a change there.
   Unit.Appraisal.TriggerSubsidyUpdate.SetValue(!Unit.Appraisal.TriggerSubsidyUpdate.GetValue());
  }

  #endregion

  public cSubsidyValue AddNew()
  {
   SourceType st = GetNextAvailable();
   if (st == null)
   {
    // Null means every source already has all three types.
    return null;
   }
   return AddNew(st.Source, st.Type);
  }
  public cSubsidyValue AddNew(string source, string type)
  {
   // Locking keeps the year choice and the Add together, so two concurrent AddNew calls can't both
   // read the same highest year.
   lock (this)
   {
    short nextYear = GetNextYear();
    cSubsidyValue newSubsidyValue = new cSubsidyValue(this, Identity.Create(typeof(cSubsidyValue)));
    newSubsidyValue.ToYear.SetValue(nextYear);
    if (!string.IsNullOrEmpty(source))
    {
     newSubsidyValue.Source.SetValue(source);
    }
    if (!string.IsNullOrEmpty(type))
    {
     newSubsidyValue.Type.SetValue(type);
    }
    this.Add(newSubsidyValue);
    return newSubsidyValue;
   }
  }

  private SourceType GetNextAvailable()
  {
   // Get all sources in order
   List<string> sources = cProValBase.AllSubsidySources.Values.OrderBy(s => s.ssOrder).Select(s => s.ssName).ToList();
   // The order here sets preference: per unit first, then per person, then per m2.
   List<string> types = new List<string>() { cProValBase.PER_UNIT, cProValBase.PER_PERSON, cProValBase.PER_M2 };

   // Get a list of source-type pairs which we already have
   List<SourceType> chosen = new List<SourceType>();
   foreach (cSubsidyValue v in this)
   {
    chosen.Add(new SourceType() { Source = v.Source, Type = v.Type });
   }

   // Find the first source which doesn't have any types delimited
   foreach (string source in sources)
   {
    // First pass: a source counts as unused only if none of its three pairs exists. For example,
    // with sources A then B, where A has per unit and B has nothing, B per unit is returned.
    bool hasTypes = false;
    foreach (string type in types)
    {
     SourceType sourceType = new SourceType() { Source = source, Type = type };
     if (chosen.Contains(sourceType))
     {
      hasTypes = true;
     }
    }
    if (!hasTypes)
    {
     return new SourceType() { Source = source, Type = cProValBase.PER_UNIT };
    }
   }

   // Otherwise find the first source type pair which isn't already chosen
   foreach (string source in sources)
   {
    // Second pass, reached only when every source has at least one type: returns the first missing
    // pair in source-then-type order, so if A and B both have only per unit, A per person comes
    // back.
    foreach (string type in types)
    {
     SourceType sourceType = new SourceType() { Source = source, Type = type };
     if (!chosen.Contains(sourceType))
     {
      return sourceType;
     }
    }
   }

   return null;
  }

  private short GetNextYear()
  {
   // Starts at zero, so an empty collection yields year 1 and entries with ToYear 5 and 10 yield
   // 11. An entry with no ToYear fails the comparison and is skipped.
   int highest = 0;
   foreach (cSubsidyValue v in this)
   {
    if (v.ToYear.GetValue() > highest)
    {
     highest = v.ToYear.GetValue().GetValueOrDefault();
    }
   }
   return (byte)(highest + 1);
  }

  public IList<cSubsidyValue> GetItemsBy(string source, string type)
  {
   List<cSubsidyValue> list = new List<cSubsidyValue>();
   foreach (cSubsidyValue v in this)
   {
    // Matching ignores case using invariant culture rules, and an empty list comes back when
    // nothing matches.
    if (string.Equals(v.Source.GetValue(), source, StringComparison.InvariantCultureIgnoreCase) &&
     string.Equals(v.Type.GetValue(), type, StringComparison.InvariantCultureIgnoreCase))
    {
     list.Add(v);
    }
   }
   return list;

  }

  #region SourceType

  private class SourceType
  {
   public string Source { get; set; }
   public string Type { get; set; }

   public override bool Equals(object other)
   {
    return (other is SourceType) && this.Equals((SourceType)other);
   }
   public bool Equals(SourceType other)
   {
    if (other == null) return false;
    // Plain string equality, so case matters here, unlike in GetItemsBy.
    return this.Source == other.Source && this.Type == other.Type;
   }
   public override int GetHashCode()
   {
    // Equal pairs give equal concatenations, so the hash agrees with Equals.
    return (Source + Type).GetHashCode();
   }
  }

  #endregion
 }
}

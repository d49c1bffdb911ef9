/*
 * Represents one subsidy source as a set of calculated answers, linking the text name in Source to
 * an entry from cProValBase.AllSubsidySources. CalculateSource runs when Source changes and looks
 * up the matching entry into SubsidySource. SubsidySourceChanged then runs off SubsidySource,
 * copying the entry's ID, name and set-aside flags back and starting a new empty unit list.
 * ResetTotals zeroes the totals, and units are tracked through AddUnit and DeleteUnit. An instance
 * can be marked as a duplicate of another through DuplicateOf, in which case Unique returns that
 * other and Serialize writes nothing.
 */
using System;
namespace ProValLS.BusinessRules
{
 public  class cSubsidySource : cProValBase, System.IComparable, DRABETRO.BL.Core.INamed
 {
  #region Fields

  /// <summary>
  /// Created afresh by SubsidySourceChanged and set to null by Dispose; until that rule has run,
  /// AddUnit and DeleteUnit have no list to work on.
  /// </summary>
  private System.Collections.Generic.List<cUnitType> UnitTypes;
  [System.Xml.Serialization.XmlIgnore]
  [Newtonsoft.Json.JsonIgnoreAttribute]
  public cSubsidySource DuplicateOf;

  #endregion

  #region Queue Nodes

  public DRABETRO.BL.Core.QueueNode QueueNode_CalculateSource { get; set; }
  public DRABETRO.BL.Core.QueueNode QueueNode_SubsidySourceChanged { get; set; }

  #endregion

  #region Instantiation

  public cSubsidySource(DRABETRO.BL.Core.ICalculator parent, int propID) : this(parent, (System.Reflection.PropertyInfo)null, propID) { }
  public cSubsidySource(DRABETRO.BL.Core.ICalculator parent, System.Reflection.PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID, (DRABETRO.BL.Core.CalculationWorker)null, (System.Collections.Generic.Dictionary<int, object>)null)
  {
   // Starts with a fresh Guid so the key answer has a value before any source is chosen;
   // SubsidySourceChanged replaces it with the chosen entry's ssID.
   ID.SetValue(System.Guid.NewGuid());
  }
  #endregion

  #region Answers / Calcs

  [DRABETRO.BL.Core.PropID(6417)]
  [System.Xml.Serialization.XmlIgnore]
  [Newtonsoft.Json.JsonIgnoreAttribute]
  public DRABETRO.BL.Core.Answer<Interfaces.ISubsidySource> SubsidySource { get; internal set; }

  [DRABETRO.BL.Core.KeyID()]
  [DRABETRO.BL.Core.PropID(6415)]
  public DRABETRO.BL.Core.AnswerLight<System.Guid> ID { get; internal set; }

  [DRABETRO.BL.Core.PropID(6427)]
  public DRABETRO.BL.Core.AnswerLight<bool> IsFixed { get; internal set; }

  [DRABETRO.BL.Core.PropID(6419)]
  public DRABETRO.BL.Core.Answer<string> Source { get; internal set; }

  [DRABETRO.BL.Core.PropID(6420)]
  public DRABETRO.BL.Core.AnswerLight<bool> RequiresSetAside { get; internal set; }

  [DRABETRO.BL.Core.PropID(6421)]
  public DRABETRO.BL.Core.AnswerLight<bool> InflateSetAside { get; internal set; }

  [DRABETRO.BL.Core.PropID(6422)]
  public DRABETRO.BL.Core.Answer<decimal> Total { get; internal set; }

  [DRABETRO.BL.Core.PropID(6423)]
  public DRABETRO.BL.Core.Answer<decimal> TotalPerUnit { get; internal set; }

  [DRABETRO.BL.Core.PropID(6424)]
  public DRABETRO.BL.Core.Answer<decimal> TotalPerM2 { get; internal set; }

  [DRABETRO.BL.Core.PropID(6425)]
  public DRABETRO.BL.Core.Answer<decimal> TotalPerPerson { get; internal set; }

  [DRABETRO.BL.Core.PropID(6426)]
  public DRABETRO.BL.Core.Answer<decimal> TotalPerTSC { get; internal set; }

  #endregion

  #region Rules

  /* >>>>>>>>>>>>>>>>>> _Calculates_Source (QueueNode_CalculateSource) <<<<<<<<<<<<<<<<<<<<*/
  [DRABETRO.BL.Core.DependsOn(6419)]
  [DRABETRO.BL.Core.ExternalDependency(DRABETRO.BL.Core.ExternalDependency.Sources.PropVal, DataLinkEnum.Questions.Unit_GrantSubsidySource_Text)]
  public void CalculateSource()
  {
   string curName = Source.GetValue();

   // With no name there is nothing to look up, so the chosen source is cleared rather than left
   // pointing at an old entry.
   if (string.IsNullOrEmpty(curName))
   {
    SubsidySource.SetValue(null);
    return;
   }
   // Looks up again only when nothing is chosen or the chosen entry's name no longer matches.
   // SubsidySourceChanged writes ssName back into Source, and this check keeps that round trip
   // from replacing an entry that already matches.
   if (SubsidySource.GetValue() == null || !SubsidySource.GetValue().ssName.IsEquivalentTo(curName))
   {
    SubsidySource.SetValue(cProValBase.AllSubsidySources[curName]);
    // When the name gives no entry, a second fixed lookup is used in its place.
    if (SubsidySource.GetValue() == null)
    {
     SubsidySource.SetValue(cProValBase.AllSubsidySources[""]);
    }
   }
  }


  /* >>>>>>>>>>>>>>>>>> _SubsidySourceChanged (QueueNode_SubsidySourceChanged) <<<<<<<<<<<<<<<<<<<<*/
  [DRABETRO.BL.Core.DependsOn(6417)]
  public void SubsidySourceChanged()
  {
   // The unit list is rebuilt empty on every change of source, even when the source was cleared,
   // so units added under an earlier source are dropped.
   UnitTypes = new System.Collections.Generic.List<cUnitType>();

   if (SubsidySource.GetValue() != null)
   {
    // Copies the entry's fields so ID, Source and the set-aside flags follow the chosen source;
    // when the source is null they keep their last values.
    ID.SetValue(SubsidySource.GetValue().ssID);
    Source.SetValue(SubsidySource.GetValue().ssName);
    RequiresSetAside.SetValue(SubsidySource.GetValue().ssRequiresSetAside);
    InflateSetAside.SetValue(SubsidySource.GetValue().ssInflateSetAside);
   }
  }

  #endregion

  #region Destructors

  public override void Dispose()
  {
   // The null check lets Dispose run before SubsidySourceChanged has created the list, or run a
   // second time.
   if (UnitTypes != null)
   {
    UnitTypes.Clear();
    UnitTypes = null;
   }
   base.Dispose();
  }

  #endregion

  public void ResetTotals()
  {
   // Sets all five totals to zero together, so callers can rebuild them from a clean start.
   Total.SetValue(System.Decimal.Zero);
   TotalPerUnit.SetValue(System.Decimal.Zero);
   TotalPerM2.SetValue(System.Decimal.Zero);
   TotalPerPerson.SetValue(System.Decimal.Zero);
   TotalPerTSC.SetValue(System.Decimal.Zero);
  }

  public void AddUnit(cUnitType unit)
  {
   this.UnitTypes.Add(unit);
   Recalculate();
  }
  public void DeleteUnit(cUnitType unit)
  {
   RemoveUnit(unit);
   Recalculate();
  }
  private void RemoveUnit(cUnitType unit)
  {
   this.UnitTypes.Remove(unit);
  }

  private void Recalculate()
  {
  }

  public int CompareTo(object obj)
  {
   return 0;
  }

  #region INamed

  public string GetName()
  {
   return Source.GetValue();
  }

  #endregion

  #region Unique

  /// <summary>
  /// If this is a duplicate, return the original
  /// else return this.
  /// </summary>
  [System.Xml.Serialization.XmlIgnore]
  [Newtonsoft.Json.JsonIgnoreAttribute]
  public cSubsidySource Unique
  {
   get
   {
    // An instance with no DuplicateOf is its own unique copy.
    return DuplicateOf ?? this;
   }
  }
  #endregion

  #region Serialisation

  public override void Serialize(DRABETRO.BL.Core.DRABETRO_XmlWriter writer, string nodeName)
  {
   // Only the unique instance writes its node, so a source shared through duplicates appears once
   // in the output.
   if (DuplicateOf == null)
   {
    base.Serialize(writer, nodeName);
   }
  }

  #endregion
 }
}

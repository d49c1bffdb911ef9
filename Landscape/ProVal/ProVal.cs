/*
 * Defines what a window holding an appraisal exposes: a read-only current appraisal, a settable
 * appraisal, tab, key and map handling, and five appraisal action codes.
 */
using ProValLS.BusinessRules;
using System.Xml.Serialization;

namespace Landscape.ProVal
{
  public interface IProValWindow
  {
    [XmlIgnore]
    IHaveAppraisal CurrentAppraisal { get; }

    bool CloseTab(MibeTo.ICloseButton close);

    void KeyDownCombination(Landscape.Plugin.KeyDownCombinations combination);

    void ExpandSectionMap();

    cBusinessAppraisal Appraisal { get; set; }
  }

  public enum AppraisalAuditActionCode
  {
    Open, Save, Discard, Create, Copy
  }
}

/*
 * Enumerates four analysis kinds: Total, Unit, Person and Notes.
 */
namespace ProValPlugin.Sections
{
  public enum AnalysisType
  {
    Total,
    Unit,
    Person,
    Notes
  }
}

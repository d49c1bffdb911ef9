using System.Collections.Generic;

namespace Landscape.Data
{
	/// <summary>
	/// A Dictionary of multiple consolidated Appraisals/// </summary>
    public class ConsolidatedAppraisalDictionary : Dictionary<int, ConsolidatedAppraisal>
    {
    }
}

using System;
using System.Collections.Generic;

namespace Landscape.Data
{
	/// <summary>
	/// Stores the Appraisals inside a Landscape.ProjectDataModel
	/// </summary>
    public class AppraisalDictionary : Dictionary<Guid, Appraisal>
    {
    }
}

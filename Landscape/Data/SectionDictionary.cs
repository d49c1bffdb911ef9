using System;
using System.Collections.Generic;

namespace Landscape.Data
{
	/// <summary>
	/// Stores the Sections inside a Landscape.ProjectDataModel
	/// </summary>
    public class SectionDictionary : Dictionary<Guid, AppraisalSection>
    {
    }
}

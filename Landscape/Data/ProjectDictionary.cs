using System;
using System.Collections.Generic;

namespace Landscape.Data
{
	/// <summary>
	/// Stores the Projects inside a Landscape.ProjectDataModel
	/// </summary>
    public class ProjectDictionary : Dictionary<Guid, Project>
    {
    }
}

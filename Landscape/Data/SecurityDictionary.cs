using System;
using System.Collections.Generic;

namespace Landscape.Data
{
	/// <summary>
	/// Stores the Securities inside a Landscape.ProjectDataModel
	/// </summary>
    public class SecurityDictionary : Dictionary<Guid, Security>
    {
    }
}

using LandscapeHelper;
using System;

namespace Landscape.Data
{
	/// <summary>
	/// Stores the Linked Projects inside a Landscape.ProjectDataModel
	/// </summary>
    public class ProjectLinkDictionary : MultipleKeyDictionary<Guid, Guid, byte, ProjectLink>
    {
    }
}

using System;
using LandscapeHelper;

namespace Landscape.Data
{
	/// <summary>
	/// Stores the links between projects and appraisals
	/// </summary>
    public class ProjectAppraisalLinkDictionary : MultipleKeyDictionary<Guid, Guid, byte, ProjectAppraisalLink>
    {
    }
}

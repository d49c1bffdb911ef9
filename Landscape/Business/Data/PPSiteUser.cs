using Landscape.Data;

namespace Landscape.Business.Data
{
	/// <summary>
	/// Wrapper around a Site object for a user's site check list.
	/// </summary>
	public class PPSiteUser
	{
		public Site data;
		public LandscapeDBDataContext context;

		public PPSiteUser(Site s, LandscapeDBDataContext ctx) {
			data = s;
			context = ctx;
		}

		/// <summary>
		/// List controls show the site by its sName.
		/// </summary>
		public override string ToString() {
			return data.sName;
		}
	}
}

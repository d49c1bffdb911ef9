using Landscape.Data;

namespace Landscape.Business.Data
{
	/// <summary>
	/// Wrapper around a Role object for the role check lists.
	/// </summary>
	public class PPRole
	{
		public Role data;
		public LandscapeDBDataContext context;

		public PPRole(Role r, LandscapeDBDataContext ctx) {
			data = r;
			context = ctx;
		}

		public string RoleName {
			get { return data.rName; }
		}

		/// <summary>
		/// List controls show the role by its rName.
		/// </summary>
		public override string ToString() {
			return RoleName;
		}
	}
}

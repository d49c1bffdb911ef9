using Landscape.Data;

namespace Landscape.Business.Data
{
	/// <summary>
	/// Wrapper around a User object for the user check lists.
	/// </summary>
	public class PPUser
	{
		public User data;
		public LandscapeDBDataContext context;

		public PPUser(User u, LandscapeDBDataContext ctx) {
			data = u;
			context = ctx;
		}

		/// <summary>
		/// List controls show the user by its uName.
		/// </summary>
		public override string ToString() {
			return data.uName;
		}
	}
}

/*
 * Wraps a Security row for a role and exposes its element's name and help text, which are null
 * when no element is linked. It also exposes read-only and hidden flags as an Access value.
 */
using Landscape.Data;

namespace Landscape.Business.Data
{
	public class PPRoleSecurity
	{
		public Security data;

		public LandscapeDBDataContext context;
		public PPRoleSecurity(Security rs, LandscapeDBDataContext ctx) {
			data = rs;
			context = ctx;
		}

		public string Name {
			get { return data.SecurityElement != null ? data.SecurityElement.seName : null; }
		}
		public Users.Access Access {
			get { return new Users.Access(data.sReadOnly, data.sHidden); }
			// Each flag is stored as a byte level produced by Users.Access.ToLevel.
			set {
				data.sReadOnly = (byte)Users.Access.ToLevel(value.IsReadOnly);
				data.sHidden = (byte)Users.Access.ToLevel(value.IsHidden);
			}
		}
		public string Comments {
			get { return data.SecurityElement != null ? data.SecurityElement.seContextHelp : null; }
		}

		public override string ToString() {
			return Name;
		}
	}
}

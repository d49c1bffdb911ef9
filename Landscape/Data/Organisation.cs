/*
 * Gives an organisation row its display name, the licensed products and sites that refer to it by
 * ID, and the clean-up its deletion needs: child organisations are unlinked, while its sites,
 * licences and security-log rows are deleted on submit.
 */
using System.Collections.Generic;

namespace Landscape.Data
{
	public partial class Organisation
	{
		public override string ToString()
		{
			return oName;
		}

		/// <summary>
		/// The products the organisation holds a licence for.
		/// </summary>
		public IEnumerable<LicensedProduct> LicensedProducts
		{
			// Filter copies the matches into a list, so later changes to the table don't show in
			// the result.
			get { return Connection.Context.LicensedProducts.Filter(lp => lp.lpOrganisationID == oID); }
		}

		/// <summary>
		/// The organisation's sites.
		/// </summary>
		public IEnumerable<Site> Sites
		{
			get { return Connection.Context.Sites.Filter(s => s.sOrganisationID == oID); }
		}

		public override void DeleteReferences(LandscapeDBDataContext db)
		{
			foreach (var child in db.Organisations.Filter(o => o.oParentID == oID))
				child.oParentID = null;
			foreach (var site in db.Sites.Filter(s => s.sOrganisationID == oID))
				site.DeleteOnSubmit(db);
			foreach (var product in db.LicensedProducts.Filter(lp => lp.lpOrganisationID == oID))
				product.DeleteOnSubmit(db);
			foreach (var log in db.SecurityLogs.Filter(s => s.DataID == oID))
				log.DeleteOnSubmit(db);
		}
	}
}

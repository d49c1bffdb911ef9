/*
 * Wraps a Product row with the data context it came from, exposing its name and comments for
 * display; ToString gives the name.
 */
using Landscape.Data;

namespace Landscape.Business.Data
{
	public class PPProduct
	{
		public Product data;
		public LandscapeDBDataContext context;
		public PPProduct(Product p, LandscapeDBDataContext ctx) {
			data = p;
			context = ctx;
		}

		public string Name { get { return data.pName; } }
		public string Comments { get { return data.pComments; } }

		public override string ToString() {
			return Name;
		}
	}
}

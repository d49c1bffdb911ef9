using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Interfaces;

namespace Landscape.Data
{
	public partial class ProductType : IProductType
	{
		public override string ToString()
		{
			return ptName;
		}

		/// <summary>
		/// The regions in which the product type is allowed.
		/// </summary>
		public IEnumerable<RegionalProduct> RegionalProducts
		{
			// Filtered again on every read; nothing is cached.
			get { return Connection.Context.RegionalProducts.Filter(rp => rp.rpProductType == ptID); }
		}

		/// <summary>
		/// Whether the product type is open for editing on the products page (a new one is).
		/// </summary>
		public bool IsEditable { get; set; }

		/// <summary>
		/// The colour of the product type (ptColor, "#RRGGBB" or a colour name); transparent when it has none.
		/// </summary>
		public Brush BackgroundColour
		{
			get
			{
				// A blank or missing colour returns transparent without parsing.
				if (string.IsNullOrWhiteSpace(ptColor))
					return Brushes.Transparent;
				try
				{
					// Only FormatException becomes transparent. Any other failure from
					// ColorConverter propagates.
					return new SolidColorBrush((Color)ColorConverter.ConvertFromString(ptColor));
				}
				catch (FormatException)
				{
					return Brushes.Transparent;
				}
			}
		}

		/// <summary>
		/// The colour of the product type of the given name; transparent when there is none.
		/// </summary>
		public static Brush GetBackgroundColour(string productTypeName)
		{
			// Names are compared ignoring case. When names repeat, the first match wins.
			var productType = Connection.Context.ProductTypes.FirstOrDefault(pt => string.Equals(pt.ptName, productTypeName, StringComparison.InvariantCultureIgnoreCase));
			return productType != null ? productType.BackgroundColour : Brushes.Transparent;
		}

		/// <summary>
		/// Queues deletion of the regional products, sensitivity scenarios and security logs that
		/// hold ptID.
		/// </summary>
		public override void DeleteReferences(LandscapeDBDataContext db)
		{
			foreach (var regionalProduct in db.RegionalProducts.Filter(rp => rp.rpProductType == ptID))
				regionalProduct.DeleteOnSubmit(db);
			foreach (var scenario in db.SensitivityScenariosProductTypes.Filter(s => s.ssptProductTypeID == ptID))
				scenario.DeleteOnSubmit(db);
			foreach (var log in db.SecurityLogs.Filter(s => s.DataID == ptID))
				log.DeleteOnSubmit(db);
		}
	}
}

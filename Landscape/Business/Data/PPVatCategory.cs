/*
 * Wraps a VAT category row so that a bound view can edit its name and learn of the change through
 * the standard property-changed event.
 */
using System.ComponentModel;
using Landscape.Data;

namespace Landscape.Business.Data
{
	/// <summary>
	/// Wrapper around a VatCategory object for the VAT property pages.
	/// </summary>
	public class PPVatCategory : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public LandscapeDBDataContext context;
		public VatCategory data;

		public PPVatCategory(VatCategory vc, LandscapeDBDataContext ctx) {
			data = vc;
			context = ctx;
		}

		public string Name {
			get { return data.vcName; }
			set {
				// An equal name raises no event, so rebinding the same text causes no change
				// notification.
				if (data.vcName == value) return;
				data.vcName = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
			}
		}

		public override string ToString() {
			return Name;
		}
	}
}

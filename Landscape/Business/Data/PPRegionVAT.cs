/*
 * Builds a tree of regions for editing VAT rates, each node holding its child regions, and turns
 * the stored regional rates into a table of dates against tax categories. All nodes share one data
 * context, which is passed down from the root. The table's columns are built from the categories
 * first, and its rows are then filled by looking up one rate per date and category.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Landscape.Data;

namespace Landscape.Business.Data
{
	public class PPRegionVAT
	{
		public Region data;
		LandscapeDBDataContext context;
		/// <summary>
		/// Recursion builds the whole subtree at construction: each region's children are those
		/// whose rParentID equals its rID, and each child is wrapped the same way.
		/// </summary>
		public PPRegionVAT(Region r, LandscapeDBDataContext dc) {
			data = r;
			context = dc;
			var reg = context.Regions.Where(re => re.rParentID == r.rID);
			Regions = new List<PPRegionVAT>();
			foreach(Region re2 in reg) {
				Regions.Add(new PPRegionVAT(re2, dc));
			}
		}

		public string Name {
			get { return data.Name; }
		}

		public List<PPRegionVAT> Regions {
			get;
			set;
		}

		/// <summary>
		/// Built anew on every get, with one "Date" column, one column per category named by its
		/// ID, and a final column named by the empty Guid that has no category. A cell shows the
		/// rate as a percentage: a stored 0.2 becomes Math.Round(20, 2) and then "20%".
		/// </summary>
		public DataTable VatRates {
			get {
				var result = new DataTable();
				result.Columns.Add("Date", typeof(DateTime));
				DGColumn col = null;
				foreach (VatCategory category in context.VatCategories) {
					col = new DGColumn(category.vcID.ToString());
					col.Caption = category.vcName;
					col.VatCategory = category;
					result.Columns.Add(col);
				}
				Guid blank = Guid.Empty;
				col = new DGColumn(blank.ToString());
				col.Caption = "Click to Add New Tax Category";
				col.VatCategory = null;
				result.Columns.Add(col);

				DataRow row = null;
				// Rows come from dates across every region's rates, so a date this region has no
				// rate for gives a row with empty cells.
				foreach (DateTime date in getListDates()) {
					row = result.NewRow();
					row["Date"] = date;
					foreach(DataColumn c in result.Columns) {
						if (c.ColumnName != "Date") {
							if(c.ColumnName != blank.ToString()) {
								try {
									var dc = (DGColumn)c;
									// First throws when no rate matches the date, region and
									// category; the catch then leaves that cell unset.
									var rvr = context.RegionalVatRates.First(rv => rv.rvrDate == date && rv.rvrRegionID == data.rID && rv.rvrVatCategoryID == dc.VatCategory.vcID);
									row[dc.ColumnName] = Math.Round(rvr.rvrVatRate * 100, 2).ToString() +"%";
								}
								catch (Exception)
								{
									LandscapeHelper.DebugOnlyBase.Break();
								}
							}
						}
					}
					result.Rows.Add(row);
				}

				// Marks all rows as unchanged, so later edits can be told apart from the loaded
				// values.
				result.AcceptChanges();
				return result;
			}
		}

		/// <summary>
		/// Each get makes new wrappers over the shared context, so handlers are attached to fresh
		/// objects every time.
		/// </summary>
		public List<PPVatCategory> VatCategories {
			get {
				var result = new List<PPVatCategory>();
				foreach(var vc in context.VatCategories) {
					var ppvc = new PPVatCategory(vc, context);
					ppvc.PropertyChanged += pvc_PropertyChanged;
					result.Add(ppvc);
				}
				return result;
			}
		}

		/// <summary>
		/// Collects each distinct rvrDate from all regional rates, in any region, and sorts them
		/// ascending.
		/// </summary>
		public List<DateTime> getListDates()
		{
			var dates = new List<DateTime>();
			foreach(var rvr in context.RegionalVatRates) {
				if(!dates.Contains(rvr.rvrDate)) {
					dates.Add(rvr.rvrDate);
				}
			}
			dates.Sort();
			return dates;
		}

		public override string ToString()
		{
			return Name;
		}

		void pvc_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {

		}

		class DateTimeColumn
		{
			public DateTime Date { get; set; }

			public DateTimeColumn(DateTime date) {
				Date = date;
			}

			public override string ToString()
			{
				return Date.ToShortDateString();
			}
		}
	}

	/// <summary>
	/// A DataColumn that carries the category it shows, so a cell can be matched back to its
	/// VatCategory; the add-new column has null.
	/// </summary>
	public class DGColumn : DataColumn
	{
		public VatCategory VatCategory { get; set; }

		public DGColumn()
		{}

		public DGColumn(string columnName)
			: base(columnName)
		{}
	}
}

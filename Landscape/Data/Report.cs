/*
 * Exposes a report row's name, tag and XSLT texts through IReport and says which outputs exist. It
 * also keeps state in memory: a checked flag that notifies bindings, a compiling flag and the two
 * compiled transforms.
 */
using System.Xml.Xsl;
using Interfaces;

namespace Landscape.Data
{
	public partial class Report : IReport
	{
		public override string ToString()
		{
			return rName;
		}

		public string Name
		{
			get { return rName; }
		}

		private bool _IsChecked;

		public bool IsChecked
		{
			get { return _IsChecked; }
			// Raising the change lets bound check boxes follow code that sets it.
			set { _IsChecked = value; RaisePropertyChanged(nameof(IsChecked)); }
		}

		public bool IsCompiling { get; set; }

		public string XsltHtml
		{
			get { return rXsltHtml; }
		}

		public string XsltExcel
		{
			get { return rXsltExcel; }
		}

		public string TagName
		{
			get { return rTagName; }
		}

		public bool HasHtmlReport
		{
			get { return !string.IsNullOrEmpty(XsltHtml); }
		}

		public bool HasExcelReport
		{
			get { return !string.IsNullOrEmpty(XsltExcel); }
		}

		XslCompiledTransform IReport.HtmlTransformer { get; set; }

		XslCompiledTransform IReport.ExcelTransformer { get; set; }
	}
}

namespace LandscapeHelper.APIs.ExcelWorkBook
{
	/// <summary>
	/// Marks a tree node whose object can be exported.
	/// </summary>
	public interface IExport
	{
	}
}

namespace LandscapeHelper
{
	/// <summary>
	/// Marks a tree node that stands for a ProVal project (folder of appraisals).
	/// </summary>
	public interface IProValProject
	{
	}
}

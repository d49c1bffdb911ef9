namespace LandscapeHelper
{
	/// <summary>
	/// Marks a tree node that stands for a ProVal project (folder of appraisals).
	/// </summary>
	public interface IProValProject
	{
	}

	/// <summary>
	/// Marks a tree node that stands for a ProVal appraisal (or consolidation).
	/// </summary>
	public interface IProValAppraisal
	{
	}

	/// <summary>
	/// Marks a tree node that stands for a tenure of a ProVal appraisal.
	/// </summary>
	public interface IProValTenure
	{
	}
}

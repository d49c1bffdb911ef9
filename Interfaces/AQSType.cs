namespace Interfaces
{
	/// <summary>
	/// All is -1, outside the spaced values 0, 10 and 20 used by real kinds.
	/// </summary>
	public enum AQSType
	{
		Appraisal = 0,
		AppraisalTemplate = 10,
		UnitTemplate = 20,
		/// <summary>
		/// Any of the above (the sequences of every kind).
		/// </summary>
		All = -1
	}
}

namespace Interfaces
{
	public enum AQSType
	{
		Appraisal = 0,
		AppraisalTemplate = 10,
		UnitTemplate = 20
	}
}

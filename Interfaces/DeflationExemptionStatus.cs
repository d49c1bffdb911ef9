/*
 * Four statuses with implicit values 0–3; None is zero, so it is the default.
 */
namespace Interfaces
{
	public enum DeflationExemptionStatus
	{
		None,
		Partial,
		Exempt,
		NotExempt
	}
}

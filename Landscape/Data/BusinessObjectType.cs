/*
 * Defines byte report-kind codes, a short-backed enum of step kinds labelled through
 * LocalizableDescription attributes, and a measurement-unit enum.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Landscape.Data.Helper;
using LandscapeHelper;

namespace Landscape.Data
{
	public struct ReportType
	{
		public const byte APPRAISAL = 0;
		public const byte CONSOLIDATION = 1;
		public const byte APPRAISAL_AND_CONSOLIDATION = 2;
		public const byte ADMIN = 100;
	}

	/// <summary>
	/// Backed by short, so values cast from wider integer columns must fit 16 bits.
	/// </summary>
	public enum StepTypes : short
	{
		[LocalizableDescription("Lump sum")]
		LumpSum = 0,

		[LocalizableDescription("Percentage")]
		Percentage = 1,

		[LocalizableDescription("Months")]
		Months = 2,

		[LocalizableDescription("Years")]
		Years = 3
	}

}
namespace Landscape.Data.Helper
{
	public enum MyMeasurementUnit
	{
		None = 0,
		Area = 1
	}
}

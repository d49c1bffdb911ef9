using System.Collections.Generic;

namespace LandscapeHelper
{
	public enum SeriesType
	{
		Line,
		Column,
		Bar,
		/// <summary>
		/// A loan-to-value ratio, drawn against the right-hand axis.
		/// </summary>
		ltv
	}

	public enum YAxis
	{
		Primary,
		Secondary,
		right,
		Primary1,
		Primary2
	}

	/// <summary>
	/// One point of a chart series.
	/// </summary>
	public class SeriesPoint
	{
		public SeriesPoint(double x, double y)
		{
			X = x;
			YValue = y;
		}

		/// <summary>
		/// X is fixed when the point is made; only YValue can change afterwards.
		/// </summary>
		public double X { get; private set; }

		public double YValue { get; set; }
	}

	/// <summary>
	/// One series of a chart: its points, how it is drawn and against which axis.
	/// </summary>
	public class SeriesInfo
	{
		public SeriesInfo()
		{
			// Points starts empty and is never replaced, since its setter is private; callers add
			// to this list.
			Points = new List<SeriesPoint>();
		}

		public bool IsVisible { get; set; }

		public string DisplayName { get; set; }

		public SeriesType Type { get; set; }

		public string XFormat { get; set; }

		public string YFormat { get; set; }

		public YAxis YAxis { get; set; }

		public List<SeriesPoint> Points { get; private set; }
	}
}

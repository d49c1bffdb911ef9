/*
 * Product choices; Init turns the chosen name into the server folder segment.
 */
using System.Resources;

namespace SelleRia {
	public enum DRABETROProductIdentifier {
		ProValLS,
		Sequel,
		StockProfiler,
		Unknown
	}
}

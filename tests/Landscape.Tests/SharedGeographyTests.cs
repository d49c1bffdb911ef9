/*
 * Runs the Connect client against a local SgdServer that serves sgd-data.json from the test output
 * folder. xUnit makes a new instance for each test, so each test gets its own server and a
 * configuration whose global SGDBaseUrl is that server's Url. Dispose then disposes the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ConfigurationSettings;
using SGD;
using Xunit;
using ZenveVel.Interfaces;

namespace Landscape.Tests
{
	/// <summary>
	/// The shared geography database client (ZenveVel.Interfaces.Connect) against the SGD stand-in
	/// (stubs/SGD) on localhost, which the setting SGDBaseUrl points at.
	/// </summary>
	public class SharedGeographyTests : IDisposable
	{
		private readonly SgdServer server = new SgdServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sgd-data.json"));
		private readonly Connect sgd;

		public SharedGeographyTests()
		{
			var configuration = new OfflineConfiguration();
			// The setting has to be in place before Connect is constructed with this
			// configuration.
			Assert.True(configuration.SetGlobal("SGDBaseUrl", server.Url));
			sgd = new Connect(configuration);
		}

		public void Dispose() => server.Dispose();

		[Fact]
		public async Task GetPostcodesFindsThePostcodeWithItsBrmaAndPosition()
		{
			// Of the two requested codes only the first is expected back; it is sent lower-case
			// without a space and comes back as "EH1 1YZ".
			var found = (await sgd.GetPostcodes("gb", new List<string> { "eh11yz", "ZZ9 9ZZ" })).ToList();

			var postcode = Assert.Single(found);
			Assert.Equal("EH1 1YZ", postcode.postcode);
			Assert.Equal("Lothian", postcode.BRMA.Name);
			Assert.Equal(55.952591, postcode.Latitude);
			Assert.Equal(-3.188982, postcode.Longitude);
			Assert.Equal(820.0, postcode.LivingRent.TwoBed);
			Assert.Equal("S92000003", postcode.Parents["ctry"]);
		}

		[Fact]
		public async Task GetBRMAsGivesEachAreaWithItsCountryAndRates()
		{
			var brmas = (await sgd.GetBRMAs("gb")).ToList();

			Assert.Equal(4, brmas.Count);
			// Single also fails if no area, or more than one, is named Cardiff.
			var cardiff = brmas.Single(b => b.Name == "Cardiff");
			Assert.Equal("Wales", cardiff.Country);
			Assert.Equal(86.30, cardiff.Room);
			Assert.Equal(207.12, cardiff.ThreeBed);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Catalyst;
using Landscape.Data;
using ProValPlugin;
using Xunit;

namespace Landscape.Tests
{
	public class ProValPluginTests
	{
		[Fact]
		public void CatalystsProductTypesComeFromTheServiceThatTheSettingNames()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			using (var catalyst = new CatalystStandIn(port))
			{
				catalyst.ProductTypes.AddRange(new[] { "Social Rent", "Shared Ownership" });
				var globals = (Dictionary<string, object>)typeof(Connection).GetField("_Globals", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				lock (globals)
					globals["Catalyst URL"] = catalyst.Url;

				Assert.Equal(new[] { "Social Rent", "Shared Ownership" }, CatalystImporter.GetCatalystProductTypes());
				Assert.Equal("LISTPRODUCTTYPES", Assert.Single(catalyst.Received).Key);
			}
		}
	}
}

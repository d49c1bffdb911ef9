using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Catalyst;
using Landscape.Data;
using ProValPlugin;
using ProValPlugin.WebServer;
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

		[Fact]
		public void TheReportWebServerAnswersAReportRequestOnThisMachine()
		{
			LSWebServer.SetupWebServer();
			var server = LSWebServer.currentWebServer;
			try
			{
				using (var client = new WebClient())
				{
					// a request whose parameters don't parse gets the server's error page (rendering a report needs WPF)
					var page = client.DownloadString(string.Format("http://localhost:{0}/REPORT?type=REPORT&appraisals", server.Port));
					Assert.Contains("<h1>Error generating report</h1>", page);
					Assert.Contains(typeof(WrongUrlParamsException).FullName, page);
				}
			}
			finally
			{
				server.Dispose();
				LSWebServer.currentWebServer = null;
			}
		}
	}
}

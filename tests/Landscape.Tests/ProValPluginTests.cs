using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Linq;
using Catalyst;
using Landscape.Data;
using ProValPlugin;
using ProValPlugin.WebServer;
using Xunit;

namespace Landscape.Tests
{
	[Collection("The session of Connection")] // sets LandscapeDBDataContext.Default and Connection.CurrentUser, as DataLayerTests do
	public class ProValPluginTests
	{
		/// <summary>
		/// WebClient has no timeout setting of its own, so each request gets 10 seconds. A server
		/// that never answers then fails the test instead of hanging it.
		/// </summary>
		private class TimedWebClient : WebClient
		{
			protected override WebRequest GetWebRequest(Uri address)
			{
				var request = base.GetWebRequest(address);
				request.Timeout = 10000;
				return request;
			}
		}

		[Fact]
		public void CatalystAtTheSettingsAddressGivesItsProductTypesAndTakesTheExportOfAUserWithAnAccountButNotAWrongPassword()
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

				// UploadAppraisals maps the product types (ProductType, which has a WPF member, does not load under Mono): the
				// test posts its IMPORTAPPRAISALS request of the export file itself, through CatalystImporter's own fetch
				var appraisal = new Appraisal(false) { aID = Guid.NewGuid(), aName = "Mill Lane" };
				appraisal.SetAppraisalXml("<cBusinessAppraisal><Name Value=\"Mill Lane\" /></cBusinessAppraisal>");
				var session = LandscapeDBDataContext.Default;
				var sessionUser = Connection.CurrentUser;
				// The connection names this machine, but the tables used are filled through Rows.
				var context = new LandscapeDBDataContext(new System.Data.SqlClient.SqlConnection("Server=" + Environment.MachineName + ";Database=Working;Integrated Security=true"));
				// With empty question and sequence tables, the export carries no user-defined
				// questions.
				Rows(context.AppraisalQuestions);
				Rows(context.AppraisalQuestionSequences);
				LandscapeDBDataContext.Default = context;
				Connection.CurrentUser = new User(false) { uID = Guid.NewGuid(), uName = "alice", uPassword = new System.Data.Linq.Binary(new byte[] { 0xab, 0x01 }), Address = new Address(false) { aID = Guid.NewGuid(), aEmail = "alice@example.org" } };
				catalyst.Users["alice@example.org"] = "ab01";
				// fetch is private, so it is called by reflection. An exception it throws arrives
				// wrapped in TargetInvocationException, which is why the inner exception is
				// checked.
				var fetch = typeof(CatalystImporter).GetMethod("fetch", BindingFlags.NonPublic | BindingFlags.Static);
				// Username and Password are read on each call of the lambda. The test expects the
				// second call to send the changed password.
				Func<string> importAppraisals = () => (string)fetch.Invoke(null, new object[] { Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, string>
				{
					{ "content", AppraisalTools.Export(appraisal, Formats.XML) }, { "email", CatalystImporter.Username }, { "password", CatalystImporter.Password },
				}), CatalystImporter.BASE_WEBSITE_URL + "IMPORTAPPRAISALS" });
				try
				{
					var answer = Newtonsoft.Json.Linq.JObject.Parse(importAppraisals());
					Assert.Equal("validated", (string)answer["Mill Lane"]["status"]);

					Connection.CurrentUser.uPassword = new System.Data.Linq.Binary(new byte[] { 0xab, 0x02 });
					Assert.IsType<WrongCredentialsException>(Assert.Throws<TargetInvocationException>(importAppraisals).InnerException);
					Assert.Equal(new[] { "LISTPRODUCTTYPES", "IMPORTAPPRAISALS", "IMPORTAPPRAISALS" }, catalyst.Received.ConvertAll(r => r.Key));
				}
				finally
				{
					// Restores the session's context and user even when an assertion fails, so
					// later tests see the shared state unchanged.
					LandscapeDBDataContext.Default = session;
					Connection.CurrentUser = sessionUser;
				}
			}
		}

		/// <summary>
		/// Replaces the private row list of a CachedTable with the given rows. With no rows given,
		/// the table is empty.
		/// </summary>
		private static void Rows<T>(CachedTable<T> table, params T[] rows) where T : LightBindingDataSource
		{
			typeof(CachedTable<T>).GetField("_Rows", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(table, new List<T>(rows));
		}

		[Fact]
		public void AnAppraisalIsExportedToAnAppraisalFileWithTheUserDefinedQuestions()
		{
			// The ampersand here, and the angle brackets in the question, check that the export
			// escapes XML and that the values read back intact.
			var appraisal = new Appraisal(false) { aID = Guid.NewGuid(), aName = "Mill & Lane" };
			appraisal.SetAppraisalXml("<cBusinessAppraisal><Name Value=\"Mill Lane\" /></cBusinessAppraisal>");
			var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sdsappraisal");
			var session = LandscapeDBDataContext.Default;
			var sessionUser = Connection.CurrentUser;
			var context = new LandscapeDBDataContext(new System.Data.SqlClient.SqlConnection("Server=" + Environment.MachineName + ";Database=Working;Integrated Security=true"));
			// the rows the tables would give from the database (SQL Server is not on this machine)
			Rows(context.AppraisalQuestions,
				new AppraisalQuestion(false) { aqID = Guid.NewGuid(), aqFqName = "cBusinessAppraisal.UserDefined.Grant", aqQuestion = "Grant <agreed>", aqProtected = false },
				new AppraisalQuestion(false) { aqID = Guid.NewGuid(), aqFqName = "cBusinessAppraisal.Name", aqProtected = true });
			Rows(context.AppraisalQuestionSequences);
			LandscapeDBDataContext.Default = context;
			Connection.CurrentUser = new User(false) { uID = Guid.NewGuid(), uName = "alice" };
			try
			{
				// This overload writes to the file and returns success as a bool.
				Assert.True(AppraisalTools.Export(appraisal, file, Formats.XML));

				var export = XElement.Load(file);
				Assert.Equal("alice", (string)export.Attribute("currentUser"));
				// Of the two question rows, only the one named under UserDefined and not protected
				// is exported.
				var question = Assert.Single(export.Element("UserDefinedQuestions").Elements("Question"));
				Assert.Equal("Grant <agreed>", (string)question.Attribute("aqQuestion"));
				var exported = Assert.Single(export.Element("Appraisals").Elements("Appraisal"));
				Assert.Equal("Mill & Lane", (string)exported.Attribute("Name"));
				// The appraisal's own XML is embedded unchanged as the only child of its Appraisal
				// element.
				Assert.True(XNode.DeepEquals(appraisal.aAppraisal, Assert.Single(exported.Elements())));
			}
			finally
			{
				LandscapeDBDataContext.Default = session;
				Connection.CurrentUser = sessionUser;
				File.Delete(file);
			}
		}

		[Fact]
		public void TheRequiredAnswerFormulaOfAUserDefinedQuestionIsExportedUnderTheNameTheImportReads()
		{
			var appraisal = new Appraisal(false) { aID = Guid.NewGuid(), aName = "Mill Lane" };
			appraisal.SetAppraisalXml("<cBusinessAppraisal><Name Value=\"Mill Lane\" /></cBusinessAppraisal>");
			var session = LandscapeDBDataContext.Default;
			var sessionUser = Connection.CurrentUser;
			var context = new LandscapeDBDataContext(new System.Data.SqlClient.SqlConnection("Server=" + Environment.MachineName + ";Database=Working;Integrated Security=true"));
			Rows(context.AppraisalQuestions,
				new AppraisalQuestion(false) { aqID = Guid.NewGuid(), aqFqName = "cBusinessAppraisal.UserDefined.Grant", aqQuestion = "Grant", aqAnswerRequiredFormula = "=true", aqProtected = false });
			Rows(context.AppraisalQuestionSequences);
			LandscapeDBDataContext.Default = context;
			Connection.CurrentUser = new User(false) { uID = Guid.NewGuid(), uName = "alice" };
			try
			{
				// Without a file, Export returns the XML as a string.
				var export = XElement.Parse(AppraisalTools.Export(appraisal, Formats.XML));
				var question = Assert.Single(export.Element("UserDefinedQuestions").Elements("Question"));
				Assert.Equal("=true", (string)question.Attribute("aqAnswerRequiredFormula"));
			}
			finally
			{
				LandscapeDBDataContext.Default = session;
				Connection.CurrentUser = sessionUser;
			}
		}

		[Fact]
		public void TheReportWebServerAnswersAReportRequestOnThisMachine()
		{
			// it takes port 1234 (or the first free one below); where another process on this machine (another test run)
			// holds 1234, Mono fails with a SocketException, not the HttpListenerException that moves it on: wait for the port
			var watch = System.Diagnostics.Stopwatch.StartNew();
			// The for loop calls SetupWebServer, then retries every 100 ms until a server is set
			// or 20 seconds pass.
			for (LSWebServer.SetupWebServer(); LSWebServer.currentWebServer == null && watch.ElapsedMilliseconds < 20000; LSWebServer.SetupWebServer())
				System.Threading.Thread.Sleep(100);
			var server = LSWebServer.currentWebServer;
			Assert.NotNull(server);
			try
			{
				using (var client = new TimedWebClient())
				{
					// a request whose parameters don't parse gets the server's error page (rendering a report needs WPF)
					var page = client.DownloadString(string.Format("http://localhost:{0}/REPORT?type=REPORT&appraisals", server.Port));
					Assert.Contains("<h1>Error generating report</h1>", page);
					Assert.Contains(typeof(WrongUrlParamsException).FullName, page);

					// the XML of the last report, asked for before any report was made
					var xml = client.DownloadString(string.Format("http://localhost:{0}/REPORTXML?type=REPORT", server.Port));
					// No report has been made yet, so the buffer the REPORTXML request reads is
					// empty.
					Assert.Contains("Cannot generate the report. Report buffer is null.", xml);
				}
			}
			finally
			{
				// The static is cleared after disposal, so a later SetupWebServer does not find a
				// disposed server.
				server.Dispose();
				LSWebServer.currentWebServer = null;
			}
		}

		[Fact]
		public void ATreeNodeCanBeLockedOnlyByAUserForWhomItsItemIsNotReadOnly()
		{
			var folder = Guid.NewGuid(); // a tree node's WhatID: the ID of its item, which the permission rows are keyed by
			var alice = new User(false) { uID = Guid.NewGuid(), uName = "alice" };
			var editors = new Role(false) { rID = Guid.NewGuid(), rName = "Editors" };
			var session = LandscapeDBDataContext.Default;
			var sessionUser = Connection.CurrentUser;
			var context = new LandscapeDBDataContext(new System.Data.SqlClient.SqlConnection("Server=" + Environment.MachineName + ";Database=Working;Integrated Security=true"));
			// the rows the tables would give from the database (SQL Server is not on this machine): the folder is read-only for the editors
			Rows(context.Users, alice);
			Rows(context.Roles, editors, new Role(false) { rID = Guid.NewGuid(), rName = "All Users" });
			Rows(context.UserRoles, new UserRole(false) { urUserID = alice.uID, urRoleID = editors.rID });
			// The security row ties the folder to the Editors role, and alice belongs to that role
			// through UserRoles. Through that membership the folder is read-only for her.
			Rows(context.Securities, new Security(false) { sID = Guid.NewGuid(), sWhoID = editors.rID, sRoleID = editors.rID, sWhatID = folder, sReadOnly = 1 });
			LandscapeDBDataContext.Default = context;
			Connection.CurrentUser = alice;
			try
			{
				// The folder's read-only row denies alice full access.
				Assert.False(Landscape.Plugin.Permissions.IsFullAccess(folder, alice.uID));
				// An item with no security rows gives full access.
				Assert.True(Landscape.Plugin.Permissions.IsFullAccess(Guid.NewGuid(), alice.uID));
			}
			finally
			{
				LandscapeDBDataContext.Default = session;
				Connection.CurrentUser = sessionUser;
			}
		}
	}
}

using System;
using System.Text;
using System.Xml.Linq;
using Landscape.Data;
using Xunit;

namespace Landscape.Tests
{
	[Collection("The session of Connection")] // its tests set LandscapeDBDataContext.Default, as ProValPluginTests do: not side by side
	public class DataLayerTests
	{
		private static readonly Guid ProjectID = new Guid("11111111-2222-3333-4444-555555555555");
		private static readonly Guid ParentID = new Guid("66666666-7777-8888-9999-000000000000");

		[Fact]
		public void ToSqlWritesTSqlLiterals()
		{
			Assert.Equal("NULL", LandscapeDBDataContext.ToSql(null));
			Assert.Equal("N'O''Brien'", LandscapeDBDataContext.ToSql("O'Brien"));
			Assert.Equal("N''''", LandscapeDBDataContext.ToSql('\''));
			Assert.Equal("1", LandscapeDBDataContext.ToSql(true));
			Assert.Equal("0", LandscapeDBDataContext.ToSql(false));
			Assert.Equal("'11111111-2222-3333-4444-555555555555'", LandscapeDBDataContext.ToSql(ProjectID));
			Assert.Equal("'2024-02-29T13:05:09.120'", LandscapeDBDataContext.ToSql(new DateTime(2024, 2, 29, 13, 5, 9, 120)));
			Assert.Equal("1234.5", LandscapeDBDataContext.ToSql(1234.5m));
			Assert.Equal("0.1", LandscapeDBDataContext.ToSql(0.1));
			Assert.Equal("2", LandscapeDBDataContext.ToSql(AppraisalKind.Second));
			Assert.Equal("0x00FF10", LandscapeDBDataContext.ToSql(new System.Data.Linq.Binary(new byte[] { 0, 255, 16 })));
			Assert.Equal("N'<a b=\"1\" />'", LandscapeDBDataContext.ToSql(XElement.Parse("<a b='1'/>")));
		}

		[Fact]
		public void ToSqlIgnoresTheCurrentCulture()
		{
			var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			try
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
				Assert.Equal("1234.5", LandscapeDBDataContext.ToSql(1234.5m));
				Assert.Equal("'2024-02-29T13:05:09.000'", LandscapeDBDataContext.ToSql(new DateTime(2024, 2, 29, 13, 5, 9)));
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		private enum AppraisalKind { First = 1, Second = 2 }

		private static Project NewProject()
		{
			return new Project(false) { pID = ProjectID, pName = "Phase 1", pParentID = ParentID, pIsSystemFolder = false };
		}

		[Fact]
		public void AProjectScriptsItsInsertUpdateAndDelete()
		{
			var project = NewProject();

			var insert = new StringBuilder();
			project.ScriptInsert(insert);
			Assert.Equal("\r\n\tExec Upsert_Projects '11111111-2222-3333-4444-555555555555', N'Phase 1', '66666666-7777-8888-9999-000000000000', NULL, NULL, NULL, NULL, 0", insert.ToString());

			var update = new StringBuilder();
			project.ScriptUpdate(update);
			Assert.Equal("\r\nUpdate\tdbo.Projects\r\n\tset\t\tpName = N'Phase 1', pParentID = '66666666-7777-8888-9999-000000000000', pOwnerID = NULL, pRegionID = NULL, pMimeType = NULL, pContent = NULL, pIsSystemFolder = 0\r\n\twhere\tpID = '11111111-2222-3333-4444-555555555555'", update.ToString());

			var delete = new StringBuilder();
			project.ScriptDelete(delete);
			Assert.Equal("\r\nDelete\tdbo.Projects \r\nwhere\tpID = '11111111-2222-3333-4444-555555555555'", delete.ToString());
		}

		[Fact]
		public void ARowThatIsStillToBeInsertedScriptsAnUpdateAsAnInsertAndADeleteOnceDeleted()
		{
			var context = new LandscapeDBDataContext(new System.Data.SqlClient.SqlConnection("Server=" + Environment.MachineName + ";Database=Working;Integrated Security=true"));
			var session = LandscapeDBDataContext.Default;
			LandscapeDBDataContext.Default = context;
			try
			{
				AScriptFollowsTheRowsState(context);
			}
			finally
			{
				LandscapeDBDataContext.Default = session;
			}
		}

		private static void AScriptFollowsTheRowsState(LandscapeDBDataContext context)
		{
			var project = NewProject();
			context.InsertOnSubmit(project);

			var inserting = new StringBuilder();
			project.ScriptUpdate(inserting);
			Assert.StartsWith("\r\n\tExec Upsert_Projects '11111111-2222-3333-4444-555555555555'", inserting.ToString());

			context.DeleteOnSubmit(project);
			var deleting = new StringBuilder();
			project.ScriptUpdate(deleting);
			Assert.Equal("\r\nDelete\tdbo.Projects \r\nwhere\tpID = '11111111-2222-3333-4444-555555555555'", deleting.ToString());
			Assert.Empty(context.GetChangeSet().Inserts);
		}

		[Fact]
		public void ARowWithATwoColumnKeyScriptsItsDeleteOnBothColumns()
		{
			var source = new Guid("aaaaaaaa-0000-0000-0000-000000000001");
			var control = new SourceControl(false) { scUserID = ParentID, scDataID = source, scLastEdit = new DateTime(2020, 1, 2), scIsCheckedOut = true };

			var delete = new StringBuilder();
			control.ScriptDelete(delete);
			Assert.Equal("\r\nDelete\tdbo.SourceControl \r\nwhere\tscUserID = '66666666-7777-8888-9999-000000000000' and scDataID = 'aaaaaaaa-0000-0000-0000-000000000001'", delete.ToString());

			var update = new StringBuilder();
			control.ScriptUpdate(update);
			Assert.Contains("scIsCheckedOut = 1", update.ToString());
			Assert.EndsWith("where\tscUserID = '66666666-7777-8888-9999-000000000000' and scDataID = 'aaaaaaaa-0000-0000-0000-000000000001'", update.ToString());
		}

		[Fact]
		public void AnAppraisalHandsOnItsXml()
		{
			var appraisal = new Appraisal(false) { aID = ProjectID, aName = "Scheme" };
			Assert.Null(appraisal.GetAppraisalXml(false));

			appraisal.SetAppraisalXml("<Appraisal><Name>Scheme</Name></Appraisal>");
			Assert.Equal("<Appraisal><Name>Scheme</Name></Appraisal>", appraisal.GetAppraisalXml(false));
			Assert.Contains("\"Name\":\"Scheme\"", appraisal.GetAppraisalJson(false));

			var insert = new StringBuilder();
			appraisal.ScriptInsert(insert);
			Assert.Contains("N'<Appraisal><Name>Scheme</Name></Appraisal>'", insert.ToString());
		}

		[Fact]
		public void AnAppraisalIsFromATemplateOnlyWhenItNamesOne()
		{
			var appraisal = new Appraisal(false) { aID = ProjectID };
			Assert.False(appraisal.IsCreatedFromTemplate);
			appraisal.aDefaultID = Guid.Empty;
			Assert.False(appraisal.IsCreatedFromTemplate);
			appraisal.aDefaultID = ParentID;
			Assert.True(appraisal.IsCreatedFromTemplate);
		}

		[Fact]
		public void AQuestionSplitsItsFullyQualifiedName()
		{
			var question = new AppraisalQuestion(false) { aqFqName = "DRABETROLongTermCashflowItem.Units.PRA" };
			Assert.Equal("DRABETROLongTermCashflowItem.Units", question.FqNameHeader);
			Assert.Equal("PRA", question.FqNameProperty);

			question.aqFqName = "Name";
			Assert.Equal("", question.FqNameHeader);
			Assert.Equal("Name", question.FqNameProperty);
		}

		[Fact]
		public void AQuestionKeepsItsAnswerTypeInTheColumn()
		{
			var question = new AppraisalQuestion(false);
			Assert.Equal(Interfaces.AnswerType.Text, question.AnswerType);
			question.AnswerType = Interfaces.AnswerType.Currency;
			Assert.Equal((byte?)1, question.aqAnswerType);
		}

		[Fact]
		public void AQuestionIsAlwaysReadOnlyOnlyWhenItsFormulaIsTheConstantTrue()
		{
			var question = new AppraisalQuestion(false);
			Assert.False(question.IsAlwaysReadOnly);
			question.aqReadOnlyFormula = " =TRUE ";
			Assert.True(question.IsAlwaysReadOnly);
			question.aqReadOnlyFormula = "=Units > 0";
			Assert.False(question.IsAlwaysReadOnly);
		}

		[Fact]
		public void AConnectionStringIsReadAndWrittenBack()
		{
			string host = Environment.MachineName;
			var read = new fcSqlConnectionString("Data Source=" + host + ",1500\\SQLEXPRESS;Initial Catalog=Working;User ID=alice;Password=\"p;w\";MultipleActiveResultSets=True");

			Assert.Equal(host, read.Server);
			Assert.Equal("SQLEXPRESS", read.Instance);
			Assert.Equal(1500, read.Port);
			Assert.Equal("Working", read.Database);
			Assert.Equal("alice", read.UserName);
			Assert.Equal("p;w", read.Password);
			Assert.True(read.MultipleActiveResultSets);

			var again = new fcSqlConnectionString(read.ConnectionString);
			Assert.Equal(read.Address, again.Address);
			Assert.Equal("Working", again.Database);
			Assert.Equal("alice", again.UserName);
			Assert.Equal("p;w", again.Password);
			Assert.True(again.MultipleActiveResultSets);
		}

		[Fact]
		public void AConnectionStringTakesTheLoginOrWindowsAuthentication()
		{
			string host = Environment.MachineName;
			bool useSSPI = Connection.UseSSPI;
			try
			{
				Connection.UseSSPI = false;
				var login = new fcSqlConnectionString(Connection.GetConnectionString(host, "Working", "alice", "secret"));
				Assert.Equal(host, login.Server);
				Assert.Equal("alice", login.UserName);
				Assert.Equal("secret", login.Password);
				Assert.False(login.TrustedConnection);

				Connection.UseSSPI = true;
				var windows = new fcSqlConnectionString(Connection.GetConnectionString(host, "Working", "alice", "secret"));
				Assert.True(windows.TrustedConnection);
				Assert.Null(windows.UserName);
				Assert.Null(windows.Password);
			}
			finally
			{
				Connection.UseSSPI = useSSPI;
			}
		}
	}
}

/*
 * Tests for the data layer: projects scripting their own SQL, a question dictionary's prefix
 * lookup, reading and rewriting connection strings, a region's compound inflation and the order of
 * setting a multiplier's keys. Most tests build objects in memory. One swaps the shared
 * LandscapeDBDataContext.Default and restores it, which is why the class sits in a collection
 * whose tests do not run side by side.
 */
using System;
using System.Text;
using Landscape.Data;
using Xunit;

namespace Landscape.Tests
{
	[Collection("The session of Connection")] // its tests set LandscapeDBDataContext.Default, as ProValPluginTests do: not side by side
	public class DataLayerTests
	{
		/// <summary>
		/// Fixed IDs, so the expected SQL text can spell them out in full.
		/// </summary>
		private static readonly Guid ProjectID = new Guid("11111111-2222-3333-4444-555555555555");
		private static readonly Guid ParentID = new Guid("66666666-7777-8888-9999-000000000000");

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
			// An insert goes through the Upsert_Projects procedure, with the columns in order: the
			// name as an N'' literal, each unset column as NULL and the false flag as 0.
			Assert.Equal("\r\n\tExec Upsert_Projects '11111111-2222-3333-4444-555555555555', N'Phase 1', '66666666-7777-8888-9999-000000000000', NULL, NULL, NULL, NULL, 0", insert.ToString());

			var update = new StringBuilder();
			project.ScriptUpdate(update);
			// An update sets every column but the key and picks the row by pID.
			Assert.Equal("\r\nUpdate\tdbo.Projects\r\n\tset\t\tpName = N'Phase 1', pParentID = '66666666-7777-8888-9999-000000000000', pOwnerID = NULL, pRegionID = NULL, pMimeType = NULL, pContent = NULL, pIsSystemFolder = 0\r\n\twhere\tpID = '11111111-2222-3333-4444-555555555555'", update.ToString());

			var delete = new StringBuilder();
			project.ScriptDelete(delete);
			Assert.Equal("\r\nDelete\tdbo.Projects \r\nwhere\tpID = '11111111-2222-3333-4444-555555555555'", delete.ToString());
		}

		[Fact]
		public void ARowThatIsStillToBeInsertedScriptsAnUpdateAsAnInsertAndADeleteOnceDeleted()
		{
			var context = new LandscapeDBDataContext(new System.Data.SqlClient.SqlConnection("Server=" + Environment.MachineName + ";Database=Working;Integrated Security=true"));
			// The session in place is kept, and the finally block puts it back, so later tests in
			// the collection see it again even if an assertion fails.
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
			// While the row is pending insertion, ScriptUpdate writes the same Upsert_Projects
			// call that ScriptInsert writes, not an Update.
			project.ScriptUpdate(inserting);
			Assert.StartsWith("\r\n\tExec Upsert_Projects '11111111-2222-3333-4444-555555555555'", inserting.ToString());

			context.DeleteOnSubmit(project);
			var deleting = new StringBuilder();
			project.ScriptUpdate(deleting);
			// Once the pending row is also deleted, ScriptUpdate writes a Delete.
			Assert.Equal("\r\nDelete\tdbo.Projects \r\nwhere\tpID = '11111111-2222-3333-4444-555555555555'", deleting.ToString());
			// Deleting a row that was never submitted drops it from the pending inserts.
			Assert.Empty(context.GetChangeSet().Inserts);
		}

		[Fact]
		public void AQuestionDictionaryFindsTheNamesWithAPrefix()
		{
			var questions = new QuestionDictionary();
			questions.Add("Unit.Rent", Guid.NewGuid(), 0, null);
			questions.Add("Unit.Size", Guid.NewGuid(), 0, null);
			questions.Add("Scheme.Name", Guid.NewGuid(), 0, null);

			// Only the two "Unit." names come back, in the order they were added; the sequence
			// comparison checks that order too.
			Assert.Equal(new[] { "Unit.Rent", "Unit.Size" }, questions.GetAllQuestionsStartingWidth("Unit."));
		}

		[Fact]
		public void AConnectionStringIsReadAndWrittenBack()
		{
			string host = Environment.MachineName;
			// The port comes after the comma, the instance after the backslash, and the quoted
			// password keeps its semicolon.
			var read = new fcSqlConnectionString("Data Source=" + host + ",1500\\SQLEXPRESS;Initial Catalog=Working;User ID=alice;Password=\"p;w\";MultipleActiveResultSets=True");

			Assert.Equal(host, read.Server);
			Assert.Equal("SQLEXPRESS", read.Instance);
			Assert.Equal(1500, read.Port);
			Assert.Equal("Working", read.Database);
			Assert.Equal("alice", read.UserName);
			Assert.Equal("p;w", read.Password);
			Assert.True(read.MultipleActiveResultSets);

			// Writing the string back and reading it again must give the same values.
			var again = new fcSqlConnectionString(read.ConnectionString);
			Assert.Equal(read.Address, again.Address);
			Assert.Equal("Working", again.Database);
			Assert.Equal("alice", again.UserName);
			Assert.Equal("p;w", again.Password);
			Assert.True(again.MultipleActiveResultSets);

			// a port that is no number: the default port
			Assert.Equal(1433, new fcSqlConnectionString("Server=" + host + ",abc;Database=Working").Port);
		}

		[Fact]
		public void ARegionsInflationRunsFromTheFirstYearToTheLastYear()
		{
			// 2018 and 2019 of a deflation-exempt region: 2% and 4%, the years that Region.GetInflation(year) gives without data
			Assert.Equal(1.02 * 1.04, new Region(false).GetInflation(2018, 2019, Interfaces.DeflationExemptionStatus.Exempt), 9);
		}

		[Fact]
		public void AMultipliersIDIsSetAfterItsGroupButItsGroupIDIsNot()
		{
			// Setting Group first fills the foreign key from the group's mgID.
			var multiplier = new TCIMultiplier(false) { Group = new MultiplierGroup(false) { mgID = ParentID } };
			multiplier.tmID = ProjectID;

			Assert.Equal(ProjectID, multiplier.tmID);
			// With the group reference already set, LINQ to SQL refuses a direct change to the
			// foreign key column.
			Assert.Throws<System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException>(() => multiplier.tmGroup = ProjectID);
		}

		[Fact]
		public void AConnectionStringWithSpacesAndYesIsRead()
		{
			var read = new fcSqlConnectionString("Server=db1; Database=Working; Trusted_Connection=yes; Min Pool Size=100");

			Assert.Equal("Working", read.Database);
			Assert.True(read.TrustedConnection);
			// Spaces after the semicolons are trimmed, and the key is written back in lower case
			// with a trailing semicolon.
			Assert.Contains("min pool size=100;", read.ConnectionString);
		}
	}
}

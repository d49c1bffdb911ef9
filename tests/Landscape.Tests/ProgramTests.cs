/*
 * Tests two behaviours: the password strength rule, and that a key output added to BSRows resolves
 * its appraisal question through the default data context. The second test builds a context and
 * fills its cached tables by reflection. It then swaps that context in as
 * LandscapeDBDataContext.Default and puts the earlier one back in a finally block, so later tests
 * in the same collection get their own session back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Landscape.Data;
using Xunit;

namespace Landscape.Tests
{
	[Collection("The session of Connection")] // sets LandscapeDBDataContext.Default, as DataLayerTests do
	public class ProgramTests
	{
		[Fact]
		public void TheLogOnAsksForAStrongerPasswordUnlessItHasTenCharactersOfEveryKind()
		{
			// Fourteen characters with a capital, small letters, digits and '#' pass; each case
			// below takes away one of those.
			Assert.True(PasswordStrength.isPasswordStrongEnough("Landscape#2024"));
			Assert.False(PasswordStrength.isPasswordStrongEnough("Land#2024"));       // nine characters
			Assert.False(PasswordStrength.isPasswordStrongEnough("landscape#2024"));  // no capital
			Assert.False(PasswordStrength.isPasswordStrongEnough("LANDSCAPE#2024"));  // no small letter
			Assert.False(PasswordStrength.isPasswordStrongEnough("Landscape#Two"));   // no digit
			Assert.False(PasswordStrength.isPasswordStrongEnough("Landscape2024"));   // no other sign
		}

		[Fact]
		public void ABenchmarkingSensitivityRowKeepsTheQuestionOfItsKeyOutput()
		{
			var session = LandscapeDBDataContext.Default;
			var context = new LandscapeDBDataContext(new System.Data.SqlClient.SqlConnection("Server=" + Environment.MachineName + ";Database=Working;Integrated Security=true"));
			// The question is kept in a variable so Assert.Same can later check object identity
			// rather than equal values.
			var question = new AppraisalQuestion(false) { aqID = Guid.NewGuid(), aqFqName = "cBusinessAppraisal.NPV", aqQuestion = "Net present value" };
			// the rows the tables would give from the database (SQL Server is not on this machine)
			typeof(CachedTable<AppraisalQuestion>).GetField("_Rows", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(context.AppraisalQuestions, new List<AppraisalQuestion>
			{
				new AppraisalQuestion(false) { aqID = Guid.NewGuid(), aqFqName = "cBusinessAppraisal.IRR", aqQuestion = "Internal rate of return" },
				question,
			});
			// AppraisalTypes gets an empty list so that this table, like AppraisalQuestions, reads
			// preset rows.
			typeof(CachedTable<AppraisalType>).GetField("_Rows", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(context.AppraisalTypes, new List<AppraisalType>());
			// The swap must come before the KeyOutput is built, since its AppraisalQuestion lookup
			// goes through Default.
			LandscapeDBDataContext.Default = context;
			try
			{
				var output = new KeyOutput(false) { koID = Guid.NewGuid(), koAppraisalQuestionID = question.aqID };
				var rows = new BSRows();
				rows.AddNew(output);

				// The resolved question must be the very instance placed in the list, not an equal
				// copy.
				Assert.Same(question, output.AppraisalQuestion);
				Assert.Equal(question.aqID, output.koAppraisalQuestionID);
				// Assert.Single fails unless AddNew made exactly one row, and that row's QName
				// must appear in QuestionNames.
				Assert.Contains(Assert.Single(rows).QName, rows.QuestionNames);
			}
			finally
			{
				LandscapeDBDataContext.Default = session;
			}
		}
	}
}

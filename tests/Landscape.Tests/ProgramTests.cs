using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

namespace Landscape.Tests
{
	public class ProgramTests
	{
		[Fact]
		public void DroppingAProjectOnAnotherMovesItThereAndReportsTheNewParent()
		{
			var root = new TreeItemCol(System.Guid.NewGuid(), "Schemes", "DRABETROLandscape/Folder");
			var a = new TreeItemCol(System.Guid.NewGuid(), "North", "DRABETROLandscape/Folder") { Parent = root };
			var b = new TreeItemCol(System.Guid.NewGuid(), "South", "DRABETROLandscape/Folder") { Parent = root };
			string reported = null;
			a.PropertyChanged += (s, e) => reported = e.PropertyName;

			a.Parent = b;   // PPTreeView's drop, which PPProject passes on to ProjectsCollection.changeParent

			Assert.Equal("Parent", reported);
			Assert.Equal(new[] { b }, root.Children.ToArray());
			Assert.Equal(new[] { a }, b.Children.ToArray());
			Assert.True(root.Holds(a));      // so root may not be dropped on a
			Assert.False(a.Holds(root));
		}

		[Fact]
		public void TheLogOnAsksForAStrongerPasswordUnlessItHasTenCharactersOfEveryKind()
		{
			Assert.True(PasswordStrength.isPasswordStrongEnough("Landscape#2024"));
			Assert.False(PasswordStrength.isPasswordStrongEnough("Land#2024"));       // nine characters
			Assert.False(PasswordStrength.isPasswordStrongEnough("landscape#2024"));  // no capital
			Assert.False(PasswordStrength.isPasswordStrongEnough("LANDSCAPE#2024"));  // no small letter
			Assert.False(PasswordStrength.isPasswordStrongEnough("Landscape#Two"));   // no digit
			Assert.False(PasswordStrength.isPasswordStrongEnough("Landscape2024"));   // no other sign
		}

		[Fact]
		public void TheThreadMonitorDropsAThreadThatIsNoLongerFound()
		{
			var process = Process.GetCurrentProcess();
			var results = new ThreadResults(process);
			var ended = new Thread(() => { }) { Name = "ended" };
			results.Add(new ThreadResultManaged(results, Thread.CurrentThread));
			results.Add(new ThreadResultManaged(results, ended));

			results.Update(process);   // the next round of WMonitor.UpdateResults finds only the current thread
			results[Thread.CurrentThread.ManagedThreadId].Update(new ThreadResultManaged(results, Thread.CurrentThread));
			results.Update();

			Assert.Equal(new[] { Thread.CurrentThread.ManagedThreadId }, results.Select(r => r.ID).ToArray());
		}
	}
}

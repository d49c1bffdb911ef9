using Xunit;

namespace Landscape.Tests
{
	public class ProgramTests
	{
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
	}
}

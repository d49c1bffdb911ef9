/*
 * Accepts a password only if it has at least ten characters and, by ASCII code, at least one
 * digit, uppercase letter, lowercase letter and other character.
 */
using LandscapeHelper;


namespace Landscape
{
	public class PasswordStrength
	{
		public static bool isPasswordStrongEnough(string password)
		{
			if (string.IsNullOrWhiteSpace(password)) return false;
			if (password.Length < 10) return false;
			bool hasNum = false;
			bool hasSpecialChar = false;
			bool hasCapital = false;
			bool hasLower = false;

			// Non-ASCII characters become '?' here, so they count as special characters.
			byte[] v = System.Text.Encoding.ASCII.GetBytes(password);
			foreach (byte b in v)
			{
				if ((b >= 48) && b <= 57) hasNum = true;
				else if ((b >= 65) && b <= 90) hasCapital = true;
				else if ((b >= 97) && b <= 122) hasLower = true;
				else hasSpecialChar = true;
			}
			return hasNum && hasCapital && hasLower && hasSpecialChar;
		}
	}
}

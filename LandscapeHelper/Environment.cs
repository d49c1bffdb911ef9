using System;
using System.Linq;
using Microsoft.Win32;

namespace LandscapeHelper
{
	public static class EnvironmentHelper
	{
		/// <summary>
		/// The release number of .NET Framework 4.8, under which the program is built.
		/// </summary>
		private const int NetFramework48Release = 528040;

		/// <summary>
		/// Null when .NET Framework 4.8 or later is installed; otherwise the message that tells the user what to install.
		/// </summary>
		public static string HasTheRightVersionOfNet()
		{
			int release = 0;
			try
			{
				// A missing key, a value that isn't an integer, or a failed read leaves release at
				// 0, so the install message is returned.
				using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
				{
					object value = key == null ? null : key.GetValue("Release");
					if (value is int)
						release = (int)value;
				}
			}
			catch (Exception ex)
			{
				Converter.WriteToLog(ex);
			}
			if (release >= NetFramework48Release)
				return null;
			return SelleRia.International.LocalisedWithComment("ProVal LS needs the Microsoft .NET Framework 4.8 or later. Please install it and start ProVal LS again.", "Message shown at start-up when the .NET Framework is too old");
		}
	}

	/// <summary>
	/// Tells whether the program runs under a unit-test runner (set from the command line with "testing").
	/// </summary>
	public static class UnitTestDetector
	{
		private static bool? _isInUnitTest;

		public static bool IsInUnitTest
		{
			get
			{
				// The assemblies are searched once, at the first read. A runner loaded later is
				// seen only if the setter is used.
				if (!_isInUnitTest.HasValue)
					_isInUnitTest = AppDomain.CurrentDomain.GetAssemblies().Any(a =>
					{
						string name = a.GetName().Name;
						return name.StartsWith("xunit", StringComparison.OrdinalIgnoreCase)
							|| name.StartsWith("nunit", StringComparison.OrdinalIgnoreCase)
							|| name.StartsWith("Microsoft.VisualStudio.TestPlatform", StringComparison.OrdinalIgnoreCase)
							|| name.StartsWith("Microsoft.VisualStudio.QualityTools.UnitTestFramework", StringComparison.OrdinalIgnoreCase);
					});
				return _isInUnitTest.Value;
			}
			set { _isInUnitTest = value; }
		}
	}
}

/*
 * Code-behind for a window whose content comes entirely from its XAML; the constructor only loads
 * that markup through InitializeComponent.
 */
using Theme.Controls;
using LandscapeHelper;
using Landscape;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DRABETRO.BL.Core;
using DRABETRO.UI.Controls;

namespace Landscape
{
	/// <summary>
	/// Interaction logic for wCommandLineArgumentsHelp.xaml
	/// </summary>
	public partial class wCommandLineArgumentsHelp : RootWindow
	{
		public wCommandLineArgumentsHelp()
		{
			this.InitializeComponent();
		}
	}
}

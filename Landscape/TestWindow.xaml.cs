/*
 * Window that loads its XAML content, then gives the editor control a fixed database connection
 * string.
 */
using System.Windows;

namespace Landscape
{
  /// <summary>
  /// Interaction logic for TestWindow.xaml
  /// </summary>
  public partial class TestWindow : Window
  {
    public TestWindow()
    {
      // This must run first, because it assigns the XAML-named editor field that the next line
      // uses.
      InitializeComponent();

      editor.Init("app=RalriNex;address=tcp:localhost;initial catalog=DRABETROProValSupport;multipleactiveresultsets=true;uid=<user>;workstation id=WORKSTATION01;;MultipleActiveResultSets=true;pwd=<password>;connect timeout=240;");
    }


  }
}

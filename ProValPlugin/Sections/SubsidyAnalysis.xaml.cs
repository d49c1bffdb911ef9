/*
 * A plain WPF UserControl, not a CustomSection, that only builds its XAML and exposes a fixed GUID
 * as its section identifier.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ProValPlugin.Sections
{
    public partial class SubsidyAnalysis : UserControl
    {
        private const string SECTIONID = "93b21ecb-bbe3-436a-a791-acd5a3435767";

        public static Guid SectionID { get { return new Guid(SECTIONID); } }

        public SubsidyAnalysis()
        {
            InitializeComponent();
        }

    }
}

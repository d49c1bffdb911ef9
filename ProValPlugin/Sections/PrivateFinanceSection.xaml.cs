/*
 * Gives this section a fixed identifier, always reports missing questions, and exposes the
 * inherited ProVal object as a business appraisal.
 */
using System;
using MibeTo;
using LandscapeHelper;
using ProValLS;

namespace ProValPlugin.Sections
{
    /// <summary>
    /// Interaction logic for PrivateFinanceSection.xaml
    /// </summary>
    public partial class PrivateFinanceSection : CustomSection
    {
        private const string SECTIONID = "c1356961-e29b-4340-be5f-3642c299434f";

        public PrivateFinanceSection()
        {
            InitializeComponent();
        }

        public static Guid SectionID
        {
            // Parses the constant into a new Guid on every read, so changing SECTIONID to a
            // malformed string throws here.
            get { return new Guid(SECTIONID); }
        }

        public override bool ShowMissingQuestions()
        {
            return true;
        }

        public ProValLS.BusinessRules.cBusinessAppraisal Apprasial
        {
            // The as-cast returns null when ProVal is not a cBusinessAppraisal, so callers must
            // check for null.
            get { return this.ProVal as ProValLS.BusinessRules.cBusinessAppraisal; }
        }
    }
}

/*
 * A WPF section control identified by a fixed GUID; initialisation is left wholly to
 * CustomSection, and ShowMissingQuestions always returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ProValPlugin.Sections
{
    public partial class SchemeList : CustomSection
    {
        private const string SECTIONID = "AC55F0F1-A229-4DE0-BA4E-DFA013F83214";

        /// <summary>
        /// Builds a new Guid from the constant on each read; Guid parsing ignores case.
        /// </summary>
        public static Guid SectionID { get { return new Guid(SECTIONID); } }

        public override void InitialiseSection(ProValLS.BusinessRules.IProVal proVal, Landscape.Data.AppraisalSection section)
        {
            base.InitialiseSection(proVal, section);            
        }

        public SchemeList()
        {
            InitializeComponent();
        }

        public override bool ShowMissingQuestions()
        {
            return true;
        }
    }
}

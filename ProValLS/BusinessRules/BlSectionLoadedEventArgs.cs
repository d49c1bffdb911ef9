/*
 * Event data naming a section that has been loaded, with an optional progress value that stays
 * null when the one-argument constructor is used.
 */
using System;

namespace ProValLS.BusinessRules
{
    public class BLSectionLoadedEventArgs : EventArgs
    {
        public BLSectionLoadedEventArgs(String sectionName)
        {
            SectionName = sectionName;
            CurrentProgress = null;
        }
        public BLSectionLoadedEventArgs(String sectionName, int? progress)
        {
            SectionName = sectionName;
            CurrentProgress = progress;
        }
        public string SectionName { get; set; }

        public int? CurrentProgress { get; set; }
    }
}

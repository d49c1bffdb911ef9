/*
 * Reports section-loading progress: the name of the section just handled, the total number of
 * sections and how many have loaded so far. All three values are set once by the constructor and
 * can only be read afterwards.
 */
namespace Landscape.Plugin
{
    using System;

    public class SectionLoadedEventArgs : EventArgs
    {
        private String _SectionName;
        private Int32 _NumSections;
        private Int32 _NumSectionsLoaded;

        public SectionLoadedEventArgs(String sectionName, Int32 numSections, Int32 numSectionsLoaded)
        {
            _SectionName = sectionName;
            _NumSections = numSections;
            _NumSectionsLoaded = numSectionsLoaded;
        }

        public virtual String SectionName
        {
            get
            {
                return _SectionName;
            }
        }

        public virtual Int32 NumSections
        {
            get
            {
                return _NumSections;
            }
        }

        public virtual Int32 NumSectionsLoaded
        {
            get
            {
                return _NumSectionsLoaded;
            }
        }
    }
}

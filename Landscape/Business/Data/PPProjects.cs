/*
 * Wraps one Project record so that edits made through its properties are written straight onto
 * that record and announced to PPPropertyChanged subscribers. Each setter first assigns the record
 * field and then raises the event with a fixed name, the wrapper itself and the project's pID, so
 * handlers already see the new value. Nothing here saves to the database; the context passed in is
 * only kept alongside the record.
 */
using System;
using Landscape.Data;

namespace Landscape.Business.Data
{
    public class PPProjects : IPPNotifyPropertyChanged
    {
        public Project data;
        LandscapeDBDataContext context;

        #region NotifyPropertyChanged

        public event PPPropertyChangedEventHandler PPPropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached. The name passed is a project-prefixed
        /// string such as "ProjectName", not the C# property name, so subscribers must match on
        /// those strings.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName,object item, Guid id)
        {
            if (PPPropertyChanged != null)
            {
                PPPropertyChanged(this, new PPPropertyChangedEventArgs(propertyName, item, id));
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Only one way to create this class and that is from a Project record
        /// </summary>
        public PPProjects(Project prj, LandscapeDBDataContext dc)
        {
            data = prj;
            context = dc;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The id sent with every change notification, read live from the wrapped record.
        /// </summary>
        private Guid ID
        {
            get { return data.pID; }
        }

        public string Name
        {
            get { return data.pName; }
            set 
            {
                data.pName = value; 
                NotifyPropertyChanged("ProjectName", this, this.ID); 
            }
        }

        /// <summary>
        /// Despite its name, this gets and sets the parent Project record itself through the
        /// record's Project1 link, not a name string.
        /// </summary>
        public Project ParentName
        {
            get { return data.Project1; }
            set 
            {
                data.Project1 = value; 
                NotifyPropertyChanged("ProjectParent", this, this.ID); 
            }
        }

        public User Owner
        {
            get { return data.User; }
            set 
            {
                data.User = value;
                NotifyPropertyChanged("ProjectOwner", this, this.ID); 
            }
        }

        public Region Region
        {
            get { return data.Region; }
            set 
            {
                data.Region = value; 
                NotifyPropertyChanged("ProjectRegion", this, this.ID); 
            }
        }

        public string MimeType
        {
            get { return data.pMimeType; }
            set
            {
                data.pMimeType = value; 
                NotifyPropertyChanged("ProjectMimeType", this, this.ID); 
            }
        }

        public bool IsSystemFolder
        {
            get { return data.pIsSystemFolder; }
            set
            {
                data.pIsSystemFolder = value; 
                NotifyPropertyChanged("ProjectIsSystemFolder", this, this.ID); 
            }
        }

        #endregion

        #region ToString
        /// <summary>
        /// Returns the project's name, so any display that relies on ToString shows the project by
        /// name.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
        #endregion
    }
}

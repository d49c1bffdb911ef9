using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Landscape
{
    /// <summary>
    /// An item of a PPTreeView: its ID, name and type (the key of the tree's TypesMapping), its parent and children.
    /// Every change is reported by name (Name, Parent, Children, IsChecked), which the tree passes on as TreeItemColPropertyChanged.
    /// </summary>
    public class TreeItemCol : INotifyPropertyChanged
    {
        /// <summary>
        /// Null means the check box's third state; a new item starts unchecked.
        /// </summary>
        private string _name;
        private TreeItemCol _parent;
        private bool? _isChecked = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public TreeItemCol(Guid id, string name, string type)
        {
            ID = id;
            _name = name;
            Type = type;
            Children = new ObservableCollection<TreeItemCol>();
            // Adding or removing a child is reported as a "Children" change of this item, so
            // moving an item through Parent notifies both the old and the new parent.
            Children.CollectionChanged += (s, e) => OnPropertyChanged("Children");
        }

        public Guid ID { get; private set; }

        public string Type { get; set; }

        public ObservableCollection<TreeItemCol> Children { get; private set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public bool? IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; OnPropertyChanged("IsChecked"); }
        }

        /// <summary>
        /// The item above; setting it moves the item under the new parent (null: to the root, which the tree's owner handles).
        /// </summary>
        public TreeItemCol Parent
        {
            get { return _parent; }
            set
            {
                // Removal comes before adding. Setting the same parent again takes the item out
                // and puts it back last among its siblings.
                if (_parent != null)
                    _parent.Children.Remove(this);
                _parent = value;
                if (_parent != null)
                    _parent.Children.Add(this);
                OnPropertyChanged("Parent");
            }
        }

        /// <summary>
        /// Whether item is this one or lies below it.
        /// </summary>
        public bool Holds(TreeItemCol item)
        {
            // Walks up from item through its parents. A null item gives false.
            for (var i = item; i != null; i = i.Parent)
                if (i == this) return true;
            return false;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

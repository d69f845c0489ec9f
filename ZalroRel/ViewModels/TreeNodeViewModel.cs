/*
 * A bindable tree node with optional data, a name, children and display state. Children passed to
 * a constructor are copied into the node's own collection but get no Parent; only AddChild links a
 * child back. Expanding a node marks each direct child as a match. GetDepth and GetIndex walk
 * Parent links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace ZalroRel.ViewModels
{
    public class TreeNodeViewModel : ViewModel
    {
        /// <summary>
        /// Created once per node. Outside code reaches it only through Children, AddChild and
        /// ChildAt.
        /// </summary>
        private readonly ObservableCollection<TreeNodeViewModel> _children;
        private string _name;
        private bool _expanded;
        private bool _selected;
        private bool _match = true;

        private FontWeight _FontWeight;
        private Brush _DefaultForeground = SystemColors.WindowTextBrush;
        private Brush _Foreground = SystemColors.WindowTextBrush;
        private Visibility _Visibility;

        public TreeNodeViewModel(object datum, string name, IEnumerable<TreeNodeViewModel> children)
        {
            Data = datum;
            Name = name;
            // The sequence is copied, and these children are not given a Parent.
            _children = new ObservableCollection<TreeNodeViewModel>(children);
        }

        public TreeNodeViewModel(object datum, string name)
            : this(datum, name, Enumerable.Empty<TreeNodeViewModel>()) { }

        public TreeNodeViewModel(string name, IEnumerable<TreeNodeViewModel> children)
            : this(null, name, children) { }
        
        public TreeNodeViewModel(string name)
            : this(name, Enumerable.Empty<TreeNodeViewModel>()) { }
        
        public object Data { get; private set; }

        public TreeNodeViewModel Parent { get; set; }

        public IEnumerable<TreeNodeViewModel> Children
        {
            get
            {
                return _children;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            // Does not raise PropertyChanged, so a bound view won't refresh after a rename.
            set
            {
                _name = value;
            }
        }

        public override string ToString() { return Name; }

        public bool IsExpanded
        {
            get
            {
                return _expanded;
            }

            set
            {
                // The guard skips both the notification and the child reset when nothing changes.
                if (value == _expanded)
                    return;

                _expanded = value;
                // Only direct children are reset, and only on expanding; collapsing leaves IsMatch
                // as it is.
                if (_expanded)
                    foreach (var child in Children)
                        child.IsMatch = true;
                NotifyPropertyChanged("IsExpanded");
            }
        }

        public bool IsMatch
        {
            get { return _match; }
            set
            {
                if (value == _match) 
                    return;
                _match = value;
                NotifyPropertyChanged("IsMatch");
            }
        }

        public bool IsSelected
        {
            get { return _selected; }

            set
            {
                // Notifies even when the value is unchanged, unlike IsMatch and IsExpanded.
                _selected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        public FontWeight FontWeight
        {
            get { return _FontWeight; }
            set { _FontWeight = value; NotifyPropertyChanged("FontWeight"); }
        }

        public Brush Foreground
        {
            get { return _Foreground; }
            set { _Foreground = value; NotifyPropertyChanged("Foreground"); }
        }

        public Visibility Visibility
        {
            get { return _Visibility; }
            set { if (value == _Visibility) return; _Visibility = value; NotifyPropertyChanged("Visibility"); }
        }

        public void AddChild(TreeNodeViewModel child)
        {
            _children.Add(child);
            // This link is what GetDepth and GetIndex rely on.
            child.Parent = this;
        }

        public bool IsLeaf { get { return !Children.Any(); } }

        public bool HasParent { get { return Parent != null; } }

        public TreeNodeViewModel ChildAt(int index)
        {
            // ElementAt throws ArgumentOutOfRangeException for an index outside the children.
            return _children.ElementAt(index);
        }

        public int GetDepth()
        {
            int depth = 0;
            // Counts ancestors: a root is 0, and a root's child is 1.
            for (var node = this; node.Parent != null; node = node.Parent)
            {
                depth++;
            }
            return depth;
        }

        public int GetIndex()
        {
            // Without a parent: -2 for a node named "Standard Menu", -1 otherwise. With a parent,
            // IndexOf gives -1 if the node is not in the parent's collection, for example when
            // Parent was set without AddChild.
            int n = (Name == "Standard Menu") ? -2 : -1;
            if (Parent != null)
            {
                n = Parent._children.IndexOf(this);
            }
            return n;
        }

        public bool IsStandardMenu { get { return (Name == "Standard Menu"); } }
    }
}

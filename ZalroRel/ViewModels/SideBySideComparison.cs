/*
 * Two bindable view models built on ViewModel. One describes a serial port by name, description,
 * port object and selection state, and the other holds a pair of parameter items with an icon
 * string for each side. Every property setter stores the value and then calls
 * NotifyPropertyChanged so bound views can update.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ZalroRel.ViewModels.Items;

namespace ZalroRel.ViewModels
{
    public class COMPortView : ViewModel
    {
        private System.IO.Ports.SerialPort _Port;
        /// <summary>
        /// The port object is kept apart from Name; the constructors set only Name and Description
        /// and leave Port null.
        /// </summary>
        public System.IO.Ports.SerialPort Port
        {
            get { return _Port; }
            set
            {
                _Port = value;
                NotifyPropertyChanged();
            }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                NotifyPropertyChanged();
            }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                NotifyPropertyChanged();
            }
        }

        private string _Description;
        public string Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                NotifyPropertyChanged();
            }
        }


        /// <summary>
        /// Chains down to the two-argument constructor, so a default instance has null Name and
        /// Description, and each assignment still raises a change notification.
        /// </summary>
        public COMPortView() : this(null)
        {
        }

        public COMPortView(string port) : this(port, null)
        {

        }

        public COMPortView(string port, string description)
        {
            Name = port;
            Description = description;
        }
    }

    public class SideBySideComparison : ViewModel
    {

        private ParItem _Left;
        public ParItem Left
        {
            get { return _Left; }
            set
            {
                _Left = value;
                NotifyPropertyChanged();
            }
        }

        private ParItem _Right;
        public ParItem Right
        {
            get { return _Right; }
            set
            {
                _Right = value;
                NotifyPropertyChanged();
            }
        }

        private string _LeftIcon;
        public string LeftIcon
        {
            get { return _LeftIcon; }
            set
            {
                _LeftIcon = value;
                NotifyPropertyChanged();
            }
        }

        private string _RightIcon;
        public string RightIcon
        {
            get { return _RightIcon; }
            set
            {
                _RightIcon = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The parameterless form leaves both sides null, to be assigned later.
        /// </summary>
        public SideBySideComparison() : this(null, null)
        {
        }

        /// <summary>
        /// Assigns through the properties, so Left and Right both raise their notifications during
        /// construction.
        /// </summary>
        public SideBySideComparison(ParItem left, ParItem right)
        {
            Left = left;
            Right = right;
        }
    }
}

/*
 * Bindable pairing of a drive with a display name. IsSelected and Name raise change notifications,
 * but Drive does not.
 */
using System;
using ParLib;
using ParLib.Drives;

namespace ZalroRel.ViewModels
{
    public class DriveView : ViewModel
    {
        public DriveView()
        { 
        }

        public DriveView(Drive drive, String name)
        {
            Drive = drive;
            Name = name;
        }

        private Drive _Drive;
        public Drive Drive { get { return _Drive; } set { _Drive = value; } }

        private bool _IsSelected;
        public bool IsSelected { get { return _IsSelected; } set { _IsSelected = value; NotifyPropertyChanged("IsSelected"); } }

        private String _Name;
        /// <summary>
        /// Each assignment also writes the new name to the console.
        /// </summary>
        public String Name { get { return _Name; } set { _Name = value; NotifyPropertyChanged("Name"); Console.WriteLine(_Name); } }
    }
}

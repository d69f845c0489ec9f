/*
 * Path box with a browse button. Choosing a file in the open-file dialog sets Path, which
 * refreshes the text box and, unless events are switched off, raises PropertyChanged for Path so
 * an owner can react to the new file.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace ZalroRel.View
{
    /// <summary>
    /// Interaction logic for FileSelectionControl.xaml
    /// </summary>
    public partial class FileSelectionControl : UserControl, INotifyPropertyChanged
    {
         private string _path;

         public string Path
         {
             get { return this._path; }
             set
             {
                 this._path = value;
                 // Refreshes the text box from its binding so it shows the new value. This runs
                 // even while events are disabled.
                 this.PathTextBox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                 if (this.IsPropertyChangedEventsEnabled)
                 {
                     this.OnPropertyChanged("Path");
                 }
                  
             }
         }

         /// <summary>
         /// Lets an owner set Path without getting its own change callback back. ParFileDiff turns
         /// it off while it mirrors a file it has already opened.
         /// </summary>
         public bool IsPropertyChangedEventsEnabled { get; set; }

         public event PropertyChangedEventHandler PropertyChanged;

         public OpenFileDialog Dialog { get; set; }

        public FileSelectionControl()
        {
            InitializeComponent();
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }


        /// <summary>
        /// The dialog is created on first click if none was supplied, and is then reused. A
        /// cancelled or closed dialog leaves Path unchanged.
        /// </summary>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Dialog == null)
            {
                this.Dialog = new OpenFileDialog();
            }
            var success = this.Dialog.ShowDialog();
            if (success.HasValue && success.Value)
            {
                this.Path = this.Dialog.FileName;
            }
        }
    }
}

/*
 * Shows a list of upload errors with commands to select, clear and copy them. The window is its
 * own DataContext, so the XAML binds to ErrorList, the monospace font name and the four command
 * properties. Each command property builds a fresh CommandRunner on every read, and that runner's
 * handler acts directly on ErrorListView.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;
using ParLib.Protocols.UploadDownload.Messages.MemoBus.ErrorStrings;

namespace ZalroRel.Dialogs
{
    /// <summary>
    /// Interaction logic for UploadLogWindow.xaml
    /// </summary>
    public partial class UploadLogWindow : Window
    {
        public string monospace
        {
            get {
                // Name of the system's generic monospace family from System.Drawing, offered to
                // the XAML as a font name.
                return System.Drawing.FontFamily.GenericMonospace.Name;
            }
        }

        public List<ErrorString> ErrorList { get; set; } 

        public UploadLogWindow(List<ErrorString> errorList)
        {
            this.ErrorList = errorList;
            InitializeComponent();
            // DataContext is set after ErrorList is assigned; ErrorList raises no change
            // notification, so bindings pick up the list supplied here.
            this.DataContext = this;
        }



        public ICommand deselectAll
        {
            get
            {
                CommandRunner command = new CommandRunner();
                command.execute += (p =>
                {
                    // An index of -1 clears the selection.
                    ErrorListView.SelectedIndex = -1;
                });
                return command;
                
            }
        }

        public ICommand selectAll
        {
            get
            {

                CommandRunner command = new CommandRunner();
                command.execute += (p =>
                {
                    ErrorListView.SelectAll();
                });
                return command;
                
            }
        }

        public ICommand copy
        {
            get
            {
                CommandRunner command = new CommandRunner();
                command.execute += (p =>
                {
                    string selected = string.Empty;

                    foreach (ErrorString errorsel in ErrorListView.SelectedItems)
                    {
                        // Each entry ends with a newline, so entries A and B give "A\nB\n"
                        // including the trailing break.
                        selected += errorsel.ToString() + "\n";
                    }

                    // The string is empty only when no entries were iterated, and then the
                    // clipboard is left untouched.
                    if (selected != "")
                    {
                        Clipboard.SetText(selected);
                    }

                });
                return command;
            }
        }

        public ICommand copyAll
        {

            get
            {
                CommandRunner command = new CommandRunner();
                command.execute += (p =>
                {
                    string selected = string.Empty;

                    // Items covers every entry, selected or not.
                    foreach (ErrorString errorsel in ErrorListView.Items)
                    {
                        selected += errorsel.ToString() + "\n";
                    }

                    if (selected != "")
                    {
                        Clipboard.SetText(selected);
                    }

                });
                return command;
            }
                
        }

    }
}

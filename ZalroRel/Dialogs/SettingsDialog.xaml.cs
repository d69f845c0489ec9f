/*
 * Shows a window bound to whatever object the caller passes, set before the XAML loads; OK just
 * closes it.
 */
using System.Windows;

namespace ZalroRel.Dialogs
{
    /// <summary>
    /// Interaction logic for SettingsDialog.xaml
    /// </summary>
    public partial class SettingsDialog : Window
    {
        public SettingsDialog(object obj)
        {
            DataContext = obj;

            InitializeComponent();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * A simple error window: its button closes it, and a hyperlink in its XAML opens its NavigateUri
 * through Process.Start, which hands the address to the system's default handler.
 */
using System.Diagnostics;
using System.Windows;

namespace ZalroRel.Dialogs
{
    /// <summary>
    /// Interaction logic for DetectionErrorBox.xaml
    /// </summary>
    public partial class DetectionErrorBox : Window
    {

        public DetectionErrorBox()
        {
            InitializeComponent();

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RoutedEventArgs e)
        {
            // Events whose source is not a Hyperlink are ignored.
            var hyperlink = e.Source as System.Windows.Documents.Hyperlink;
            if (hyperlink != null)
                Process.Start(hyperlink.NavigateUri.ToString());
        }
    }
}

/*
 * Window that prints the flow document shown inside its element named Content. It works with
 * either a FlowDocumentReader or a FlowDocumentScrollViewer.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalroRel.View
{
    /// <summary>
    /// Interaction logic for PrintPreviewWindow.xaml
    /// </summary>
    public partial class PrintPreviewWindow : Window
    {
        public PrintPreviewWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any other content makes the button do nothing. Each viewer's Print shows its own print
        /// dialog.
        /// </summary>
        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Content.Content is FlowDocumentReader)
            {
                ((FlowDocumentReader)this.Content.Content).Print();
            }
            else if (this.Content.Content is FlowDocumentScrollViewer)
            {
                ((FlowDocumentScrollViewer)this.Content.Content).Print();
            }

        }
    }
}

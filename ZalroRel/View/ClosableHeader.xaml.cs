/*
 * Tab header that shows a title label beside a close button, for use by ClosableTab.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalroRel.View
{
    /// <summary>
    /// Interaction logic for ClosableHeader.xaml
    /// </summary>
    public partial class ClosableHeader : UserControl
    {
        private string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            // The setter writes the label content directly, so no binding or change notification
            // is involved.
            set
            {
                _title = value;
                this.TitleLabel.Content = this._title;
            }
        }

        public ClosableHeader()
        {
            InitializeComponent();
        }

        
    }
}

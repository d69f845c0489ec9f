/*
 * Tab item whose header is a ClosableHeader. The close button removes the tab from its TabControl
 * only when the tab holds a ParFileComparison. The button stays just to the right of the title as
 * the title changes size.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZalroRel.View
{
    class ClosableTab : TabItem
    {
        /// <summary>
        /// Chains to the parameterless constructor first, so the header exists before its Title is
        /// set.
        /// </summary>
        public ClosableTab(ContentControl content, string title) : this ()
        {
            this.Content = content;
            ((ClosableHeader)this.Header).Title = title;
        }

        public ClosableTab ()
        {
            ClosableHeader header = new ClosableHeader();
            this.Header = header;

            header.CloseButton.Click += this.CloseIfComparisonTab;
            header.TitleLabel.SizeChanged += this.TitleLabel_SizeChanged;
        }


        private void CloseIfComparisonTab(Object sender, RoutedEventArgs e)
        {
            if (this.Content is ParFileComparison)
            {
                ((TabControl)this.Parent).Items.Remove(this);
            }
        }

        public void CloseButton_Click(Object sender, RoutedEventArgs e)
        {
            ((TabControl)this.Parent).Items.Remove(this);
        }

        /// <summary>
        /// Example: a title 80 pixels wide puts the button's left margin at 85.
        /// </summary>
        private void TitleLabel_SizeChanged(Object sender, SizeChangedEventArgs e)
        {
            ((ClosableHeader)(this.Header)).CloseButton.Margin = new Thickness(((ClosableHeader)(this.Header)).TitleLabel.ActualWidth + 5, 3, 4, 0);
        }
    }
}

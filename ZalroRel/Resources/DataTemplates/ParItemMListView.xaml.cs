/*
 * Code-behind for a resource dictionary whose DataGrid rows edit a value through a TextBox in each
 * row's second cell. Key and double-click handlers find that cell and its TextBox by walking the
 * visual tree, then move focus into the box. FocusTextBox stores the box and its current text in
 * shared fields. Escape uses them to put back the text from before editing. Static helpers perform
 * the tree searches.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ZalroRel.Resources.DataTemplates
{
    /// <summary>
    /// Interaction logic for ParItemMListView.xaml
    /// </summary>
    public partial class ParItemMListView : ResourceDictionary
    {
        /// <summary>
        /// These hold the box last entered through FocusTextBox and its text at that moment. Escape
        /// restores the text and then forgets the box.
        /// </summary>
        private TextBox ModificationTextBox { get; set; } = null;
        private string PreModificationTextBoxValue { get; set; } = null;


        public ParItemMListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Finds the first visual, in depth-first order, whose runtime type equals type exactly. It
        /// returns null for a null element or no match. ApplyTemplate runs before the children are
        /// counted, so template parts not yet built become searchable.
        /// </summary>
        public static Visual GetDescendantByType(Visual element, System.Type type)
        {
            if (element == null) { return null; }
            if (element.GetType() == type) { return element; }
            Visual foundElement = null;
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                foundElement = GetDescendantByType(VisualTreeHelper.GetChild(element, i) as Visual, type);
                if (foundElement != null) { break; }
            }
            return foundElement;
        }

        private void Row_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The editable TextBox sits in cell index 1. With no DataGridRow sender or no
            // presenter, both the cell and the box remain null.
            var dataGridCellsPresenter = GetVisualChild<DataGridCellsPresenter>(sender as DataGridRow);
            DataGridCell selectedCell = null;
            TextBox modificationTextBox = null;
            if (dataGridCellsPresenter != null)
            {
                selectedCell = (DataGridCell)dataGridCellsPresenter.ItemContainerGenerator.ContainerFromIndex(1);
                modificationTextBox = (TextBox)GetDescendantByType(selectedCell, typeof(TextBox));
            }

            if (e.Key == Key.Escape)
            {
                // Handling Escape stops later handlers from also acting on it.
                e.Handled = true;
                // The recorded text is written back only if this box is the recorded one. A box
                // from another row is left alone.
                if (modificationTextBox != null && modificationTextBox == ModificationTextBox)
                {
                    modificationTextBox.Text = PreModificationTextBoxValue;
                    ModificationTextBox = null;
                }

                if (selectedCell != null)
                {
                    selectedCell.Focus();
                }
            }
            else if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Right || e.Key == Key.Left)
            {
                //do nothing
            }
            else if (modificationTextBox != null && !modificationTextBox.IsFocused)
            {
                if (selectedCell != null)
                {
                    selectedCell.IsSelected = true;
                    selectedCell.Focus();
                }
                FocusTextBox(modificationTextBox);
                modificationTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Gets the cell at column of row, returning null for a null row. If no presenter exists
        /// yet, the row and column are scrolled into view before a second search.
        /// </summary>
        public static DataGridCell getCell(DataGrid grid, DataGridRow row, int column)
        {
            if (row != null)
            {
                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);

                if (presenter == null)
                {
                    grid.ScrollIntoView(row, grid.Columns[column]);
                    presenter = GetVisualChild<DataGridCellsPresenter>(row);
                }

                return (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
            }
            return null;
        }

        /// <summary>
        /// Depth-first search of parent's descendants, excluding parent, for the first visual
        /// assignable to T. Subclasses count as matches. It returns null if none is found.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// A double-click focuses the TextBox of cell index 1 and records its value for a later
        /// Escape.
        /// </summary>
        private void Row_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dataGridCellsPresenter = GetVisualChild<DataGridCellsPresenter>(sender as DataGridRow);
            if (dataGridCellsPresenter != null)
            {
                DataGridCell selectedCell = (DataGridCell)dataGridCellsPresenter.ItemContainerGenerator.ContainerFromIndex(1);
                if (selectedCell != null)
                {
                    TextBox modificationTextBox = (TextBox)GetDescendantByType(selectedCell, typeof(TextBox));
                    FocusTextBox(modificationTextBox);
                }
            }
        }

        /// <summary>
        /// The box and its text must be recorded before focus moves, or Escape can't restore them.
        /// A null control changes nothing.
        /// </summary>
        private void FocusTextBox(TextBox control)
        {
            if (control != null)
            {
                ModificationTextBox = control;
                PreModificationTextBoxValue = control.Text;
                control.Focus();
            }
        }
    }
}

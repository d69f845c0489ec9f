/*
 * Code-behind for a resource dictionary whose DataGrid rows edit a value through a TextBox in the
 * row's second cell. Row key and double-click handlers walk the visual tree from the row to that
 * cell and its TextBox, then move focus there. On entering the box, FocusTextBox records the box
 * and its text in two fields. Escape reads those fields back, so the old value can be restored.
 * The static visual-tree helpers do the searching.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ZalroRel.Resources.DataTemplates
{
    /// <summary>
    /// Interaction logic for ParItemListView.xaml
    /// </summary>
    public partial class ParItemListView : ResourceDictionary
    {
        /// <summary>
        /// These hold the TextBox being edited and its text at the moment editing began.
        /// FocusTextBox sets both, and Escape clears the box after restoring it.
        /// </summary>
        private TextBox ModificationTextBox { get; set; } = null;
        private string PreModificationTextBoxValue { get; set; } = null;


        public ParItemListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Searches depth-first and returns the first visual whose runtime type is exactly type, so
        /// subclasses don't match. It returns null for a null element or when nothing matches.
        /// Applying the template first builds the children of controls that haven't been templated
        /// yet, so the search can reach them.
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
            // Cell index 1 is the one holding the editable TextBox. If the sender isn't a
            // DataGridRow or has no cells presenter, both locals stay null.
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
                // Marking Escape handled here keeps it from reaching later handlers.
                e.Handled = true;
                // The text is restored only when this box is the one whose value was recorded.
                // This stops a box in another row getting a stale value.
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
        /// Returns the cell at column in row, or null for a null row. If the row's cells presenter
        /// isn't generated yet, it scrolls that row and column into view and searches again.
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
        /// Searches depth-first below parent, which is not itself tested, for the first visual
        /// assignable to T, so subclasses match. It returns null when none is found.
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
        /// A double-click enters the second cell's TextBox the same way a typed key does, recording
        /// its value for Escape.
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
        /// Recording the box and its text before focusing is what lets Escape restore it. A null
        /// control leaves the earlier record unchanged.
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

/*
 * Handlers for a numeric TextBox. ValidateText lets through only digits and one decimal point, and
 * turns a typed minus into a sign toggle. SetOriginalValue records the text, and
 * HandleEnterPressed sets a flag on Return. ValidateIfEntryOccurred reverts to the recorded text
 * unless that flag is set, then clears it, so SetOriginalValue must run before it.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalroRel.Resources.DataTemplates.ParTable
{
    /// <summary>
    /// Interaction logic for NumericValueView.xaml
    /// </summary>
    public partial class NumericValueView : ResourceDictionary
    {
        bool _enterPressed = false;
        string _originalValue;
        public NumericValueView()
        {
            InitializeComponent();
        }

        private void ValidateText(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null && !textBox.IsReadOnly)
            {
                // This pattern matches any character that isn't a digit.
                Regex nonNumericRegex = new Regex("[^0-9]+");

                //Check for decimal case
                if (e.Text == "." && !textBox.Text.Contains("."))
                {
                    // A first '.' is allowed. A second fails this test, and the regex below
                    // rejects it.
                    e.Handled = false;
                }
                //Check for negative case
                else if(e.Text == "-")
                {
                    // A minus toggles the sign instead of being inserted. For example, "12" with
                    // caret 2 becomes "-12" with caret 3, and back again. Removal drops the first
                    // character, where this branch places the sign, and the caret is kept within 0
                    // and the text length.
                    int caretIndex = textBox.CaretIndex;
                    if (textBox.Text.Contains("-"))
                    {
                        textBox.Text = textBox.Text.Length > 1 ? textBox.Text.Substring(1) : "";

                        textBox.CaretIndex = caretIndex >= 1 ? caretIndex - 1 : 0;
                    }
                    else
                    {
                        textBox.Text = "-" + textBox.Text;                    
                        textBox.CaretIndex = caretIndex+1 <= textBox.Text.Length ? caretIndex+1 : textBox.Text.Length;
                    }
                    // Handled so the typed '-' itself isn't inserted.
                    e.Handled = true;
                }
                //Nonnumeric whatever
                else if (nonNumericRegex.IsMatch(e.Text))
                {
                    e.Handled = true;
                }                
            }
        }

        /// <summary>
        /// If Enter wasn't pressed since the value was recorded, the edit is discarded. The flag
        /// resets on every call, so each edit starts clean.
        /// </summary>
        private void ValidateIfEntryOccurred(object sender, KeyboardEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null && !EnterPressed)
            {
                textBox.Text = OriginalValue;
            }
            EnterPressed = false;
        }

        private void HandleEnterPressed(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                EnterPressed = true;

                TextBox textBox = sender as TextBox;
                if (textBox != null && !textBox.IsReadOnly)
                {
                    // On Return, an editable box gets the character below appended to its text.
                    textBox.Text = textBox.Text + '\u001A';
                }
            }            
        }

        private bool EnterPressed
        {
            get { return _enterPressed; }
            set { _enterPressed = value; }
        }

        private void SetOriginalValue(object sender, KeyboardEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            OriginalValue = textBox.Text;
        }

        private string OriginalValue
        {
            get { return _originalValue; }
            set { _originalValue = value; }
        }
    }
}

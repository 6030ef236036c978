/*
 * Limits what a TextBox accepts to text that matches the regular expression in the attached
 * AllowedPattern property. Setting a pattern attaches a typed-input handler and a paste handler.
 * Both handlers build the text as it would be after the edit and reject the edit when that text
 * does not match. Each pattern change first detaches both handlers so they are never attached
 * twice, and a null pattern leaves them off.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace wellevia.WPF
{
    public static class TextBoxInputFilter
    {
        /// <summary>
        /// The default of null means no filtering until a pattern is set.
        /// </summary>
        public static readonly DependencyProperty AllowedPatternProperty = DependencyProperty.RegisterAttached(
            "AllowedPattern", typeof(string), typeof(TextBoxInputFilter), new PropertyMetadata(null, OnPatternChanged));

        public static void SetAllowedPattern(DependencyObject obj, string value)
        {
            obj.SetValue(AllowedPatternProperty, value);
        }

        public static string GetAllowedPattern(DependencyObject obj)
        {
            return (string)obj.GetValue(AllowedPatternProperty);
        }

        private static void OnPatternChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only TextBoxes are affected; on other elements the value is stored but does nothing.
            if (d is TextBox textBox)
            {
                textBox.PreviewTextInput -= TextBox_PreviewTextInput;
                DataObject.RemovePastingHandler(textBox, OnPaste);

                if (e.NewValue is string pattern)
                {
                    textBox.PreviewTextInput += TextBox_PreviewTextInput;
                    DataObject.AddPastingHandler(textBox, OnPaste);
                }
            }
        }

        private static void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var textBox = (TextBox)sender;
            var pattern = GetAllowedPattern(textBox);

            // Selected text is removed first, then the typed text goes in at the selection start:
            // Text "123" with "2" selected and "a" typed gives "1a3".
            var newText = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength)
                                      .Insert(textBox.SelectionStart, e.Text);

            // IsMatch succeeds when the pattern matches anywhere, so it needs ^ and $ to constrain
            // the whole text. With "^[0-9]*$", the text "1a3" fails and the keystroke is dropped.
            e.Handled = !Regex.IsMatch(newText, pattern);
        }

        private static void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            var textBox = (TextBox)sender;
            var pattern = GetAllowedPattern(textBox);
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                var textData = e.DataObject.GetData(DataFormats.Text) as string;
                // As with typing, the text as it would be after the paste is tested.
                var newText = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength)
                                          .Insert(textBox.SelectionStart, textData);
                if (!Regex.IsMatch(newText, pattern))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                // A paste that offers no plain text is cancelled outright.
                e.CancelCommand();
            }
        }
    }
}

/*
 * Keeps a read-only attached IsTextTrimmed flag on every TextBlock, recomputed each time the mouse
 * enters it. The check measures the block with unlimited space and compares that desired size with
 * its actual size. Horizontal trimming counts only for text that does not wrap. XAML reads the
 * flag through GetIsTextTrimmed, while the setter is private to this class.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace wellevia.WPF
{
    public class TextBlockService
    {
        /// <summary>
        /// Registered as read-only with a default of false; writes go through this key.
        /// </summary>
        public static readonly DependencyPropertyKey IsTextTrimmedKey = DependencyProperty.RegisterAttachedReadOnly("IsTextTrimmed", typeof(bool), typeof(TextBlockService), new PropertyMetadata(false));
        public static readonly DependencyProperty IsTextTrimmedProperty = IsTextTrimmedKey.DependencyProperty;

        static TextBlockService()
        {
            // Runs when this type is first used. It registers one handler for all TextBlocks with
            // handledEventsToo set, so it also runs after MouseEnter has been marked handled
            // elsewhere.
            EventManager.RegisterClassHandler(typeof(TextBlock), UIElement.MouseEnterEvent, new RoutedEventHandler(OnTextBlockMouseEnter), true);
        }

        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static bool GetIsTextTrimmed(TextBlock target)
        {
            return (bool)target.GetValue(IsTextTrimmedProperty);
        }

        static void SetIsTextTrimmed(DependencyObject target, bool value)
        {
            target.SetValue(IsTextTrimmedKey, value);
        }

        public static void OnTextBlockMouseEnter(object sender, EventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock != null)
            {
                // With infinite space, DesiredSize is the full untrimmed size plus margins.
                // Example: ActualHeight 16 against a desired height of 40 with margins of 4 and 4
                // gives 16 < 32, so the block counts as trimmed.
                textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // Check if there is vertical trimming (the desired size includes the margin):
                if (textBlock.ActualHeight < textBlock.DesiredSize.Height - textBlock.Margin.Top - textBlock.Margin.Bottom)
                {
                    SetIsTextTrimmed(textBlock, true);
                    return;
                }
                // Check if there is horizontal trimming:
                // Wrapping text is measured as one line here, so only text that does not wrap can
                // be trimmed horizontally.
                var isTextTrimmed = textBlock.TextWrapping == TextWrapping.NoWrap && textBlock.ActualWidth < textBlock.DesiredSize.Width - textBlock.Margin.Left;
                // Example: NoWrap text with ActualWidth 150, desired width 200 and left margin 0
                // gives true; with wrapping on, the result is false here.
                SetIsTextTrimmed(textBlock, isTextTrimmed);
            }
        }
    }
}

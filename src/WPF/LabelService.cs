/*
 * Keeps a read-only attached IsTextTrimmed flag on every Label up to date. The flag is recomputed
 * each time the mouse enters the label: the label is measured with unlimited space and that
 * desired size is compared with the size it actually has. XAML reads the flag through
 * GetIsTextTrimmed, while the setter is private to this class.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace wellevia.WPF
{
    public class LabelService
    {
        /// <summary>
        /// Registered as read-only with a default of false; writes go through this key.
        /// </summary>
        public static readonly DependencyPropertyKey IsTextTrimmedKey = DependencyProperty.RegisterAttachedReadOnly("IsTextTrimmed", typeof(bool), typeof(LabelService), new PropertyMetadata(false));
        public static readonly DependencyProperty IsTextTrimmedProperty = IsTextTrimmedKey.DependencyProperty;

        static LabelService()
        {
            // Runs when this type is first used. It registers one handler for all Labels with
            // handledEventsToo set, so it runs even when another handler has already marked
            // MouseEnter handled.
            EventManager.RegisterClassHandler(typeof(Label), UIElement.MouseEnterEvent, new RoutedEventHandler(OnLabelMouseEnter), true);
        }

        [AttachedPropertyBrowsableForType(typeof(Label))]
        public static bool GetIsTextTrimmed(Label target)
        {
            return (bool)target.GetValue(IsTextTrimmedProperty);
        }

        static void SetIsTextTrimmed(DependencyObject target, bool value)
        {
            target.SetValue(IsTextTrimmedKey, value);
        }

        public static void OnLabelMouseEnter(object sender, EventArgs e)
        {
            var label = sender as Label;
            if (label != null)
            {
                // With infinite space, DesiredSize is the full untrimmed size plus margins.
                // Example: ActualHeight 20 against a desired height of 46 with top and bottom
                // margins of 2 gives 20 < 42, so the label counts as trimmed.
                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // Check if there is vertical trimming (the desired size includes the margin):
                if (label.ActualHeight < label.DesiredSize.Height - label.Margin.Top - label.Margin.Bottom)
                {
                    SetIsTextTrimmed(label, true);
                    return;
                }
                // Check if there is horizontal trimming:
                var isTextTrimmed = label.ActualWidth < label.DesiredSize.Width - label.Margin.Left;
                // Only the left margin is subtracted: ActualWidth 100, desired width 130 and left
                // margin 10 give 100 < 120, which is true.
                SetIsTextTrimmed(label, isTextTrimmed);
            }
        }
    }
}

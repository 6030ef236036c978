/*
 * Lets XAML show translated text that updates live. The markup extension l builds a one-way
 * binding to the indexer of the single Translator instance, whose getter asks TranslationService
 * for the text. Calling Invalidate makes every such binding read its text again.
 */
using wellevia.Services;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace wellevia.Converters
{
    internal class l(string text) : System.Windows.Markup.MarkupExtension
    {
        [System.Windows.Markup.ConstructorArgument("Text")]
        public string Text { get; } = text;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding
            {
                Mode = BindingMode.OneWay,
                Path = new PropertyPath("[" + Text + "]"),
                Source = Translator.Instance
            }.ProvideValue(serviceProvider);
        }
    }

    public class Translator : INotifyPropertyChanged
    {
        private Translator()
        {
        }

        public static Translator Instance { get; } = new();

        public string this[string text]
        {
            get => TranslationService.GetValue(text);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public void Invalidate()
        {
            // WPF treats "Item[]" as a change to all indexer values, so every bound text is looked
            // up again.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }
    }
}

/*
 * Code-behind that keeps which settings expanders are open as a string of '0' and '1' characters
 * in the view model's settings data. When a SettingsViewModel becomes the DataContext, the stored
 * string is applied to the expanders in their panel order. When the view unloads, the current
 * states are written back in that same order.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using wellevia.ViewModels;

namespace wellevia.Views
{
    public partial class SettingsView : UserControl
    {
        private SettingsViewModel _vm;

        public SettingsView()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
            Unloaded += OnUnloaded;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is SettingsViewModel viewModel)
            {
                _vm = viewModel;

                var expanders = MainStackPanel.Children.OfType<Expander>().ToList();

                // The string is applied only when its length equals the expander count, so a
                // missing string or a changed number of expanders leaves the XAML defaults.
                if (expanders?.Count == _vm.DataService.Data.Settings.Sections?.Length)
                {
                    for (var i = 0; i < expanders.Count; i++)
                    {
                        // Any character other than '1' collapses the expander.
                        expanders[i].IsExpanded = _vm.DataService.Data.Settings.Sections![i] == '1';
                    }
                }
            }
        }

        /// <summary>
        /// Writes one '0' or '1' per expander in order, e.g. "101" for General and Translation expanded.
        /// Assumes a SettingsViewModel was set before unloading.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            var expanders = MainStackPanel.Children.OfType<Expander>().ToList();
            var sb = new StringBuilder();

            for (var i = 0; i < expanders.Count; i++)
            {
                sb.Append(expanders[i].IsExpanded ? '1' : '0');
            }

            _vm.DataService.Data.Settings.Sections = sb.ToString();
        }
    }
}

/*
 * Code-behind for the main window, which turns F1 and F2 key presses into events published through
 * a shared event aggregator. It also plays or removes a busy animation when a busy-state event
 * arrives through that same aggregator. F2 publishes the event this window itself subscribes to,
 * so the animation follows the local flag. Toolbar handlers minimize, maximize or restore, or
 * close the window.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using wellevia.Events;
using wellevia.Interfaces;
using wellevia.ViewModels;

namespace wellevia.Views
{
    public partial class MainView : Window
    {
        private readonly IEventAggregator _eventAggregator;
        private bool _busyState;

        internal MainView(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            _eventAggregator.Subscribe<SetBusyStateEvent>(OnSetBusyStateEvent);

            InitializeComponent();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F1)
                _eventAggregator.Publish(new OpenHelpEvent(((MainViewModel)DataContext).SelectedTab.HelpSection!));

            if (e.Key == Key.F2)
            {
                // Each F2 press flips the flag: false becomes true and starts the animation, and
                // the next press stops it.
                _busyState = !_busyState;

                _eventAggregator.Publish(new SetBusyStateEvent(_busyState));
            }

            base.OnKeyDown(e);
        }

        private void OnSetBusyStateEvent(SetBusyStateEvent e)
        {
            var storyboard = (Storyboard?)TryFindResource("BusyAnimation");

            if (e.IsBusy)
            {
                // Passing true makes the storyboard controllable, which lets Remove stop it later
                // on the same panel.
                storyboard?.Begin(BusyStackPanel, true);
            }
            else
            {
                storyboard?.Remove(BusyStackPanel);
            }
        }

        #region Toolbar buttons

        private void OnMinimizeButtonClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void OnMaximizeRestoreButtonClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}

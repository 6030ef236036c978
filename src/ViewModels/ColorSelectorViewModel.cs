/*
 * Edits the accent colour both as four channel numbers and as hex text, and keeps the two in step:
 * the channels live in one array, HexColor is computed from them, and setting HexColor parses back
 * into the array. OK writes the hex text into the settings, announces the new colour and closes
 * the dialog with success; Cancel closes it and leaves the settings as they were.
 */
using wellevia.Common;
using wellevia.Events;
using wellevia.Interfaces;
using System.Globalization;

namespace wellevia.ViewModels
{
    /// <summary>
    /// The accent colour dialog: four channels from 0 to 255 kept in step with the #AARRGGBB text.
    /// </summary>
    internal class ColorSelectorViewModel : ObservableObject, IViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IDataService _dataService;
        /// <summary>
        /// Indexes 0 to 3 hold alpha, red, green and blue, the same order as in the hex text.
        /// </summary>
        private readonly int[] _channels = new int[4];

        internal ColorSelectorViewModel(IEventAggregator eventAggregator, IDataService dataService)
        {
            _eventAggregator = eventAggregator;
            _dataService = dataService;
            HexColor = _dataService.Data.Settings.AccentColor;

            OkCommand = new RelayCommand(_ => Apply());
            CancelCommand = new RelayCommand(_ => _eventAggregator.Publish(new ModalCloseEvent(this)));
        }

        public int Alpha { get => _channels[0]; set => SetChannel(0, value); }
        public int Red { get => _channels[1]; set => SetChannel(1, value); }
        public int Green { get => _channels[2]; set => SetChannel(2, value); }
        public int Blue { get => _channels[3]; set => SetChannel(3, value); }

        public string HexColor
        {
            // For example alpha 255, red 51, green 102 and blue 204 give "#FF3366CC".
            get => $"#{Alpha:X2}{Red:X2}{Green:X2}{Blue:X2}";
            set
            {
                // Text that is not #AARRGGBB keeps the channels as they are.
                var hex = value?.TrimStart('#') ?? string.Empty;
                if (hex.Length == 8 && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb))
                {
                    for (var i = 0; i < 4; i++)
                    {
                        // Each channel takes the byte at its place: for 0xFF3366CC, i = 0 shifts
                        // by 24 and masks to 255, i = 1 shifts by 16 to 51, i = 2 by 8 to 102, and
                        // i = 3 by 0 to 204.
                        _channels[i] = (int)(argb >> (24 - 8 * i)) & 0xFF;
                    }
                }
                // Raised even when parsing failed, so the view puts back the text of the unchanged
                // channels.
                Notify();
            }
        }

        public RelayCommand OkCommand { get; }
        public RelayCommand CancelCommand { get; }

        private void SetChannel(int index, int value)
        {
            _channels[index] = value;
            Notify();
        }

        private void Notify()
        {
            OnPropertyChanged(nameof(Alpha));
            OnPropertyChanged(nameof(Red));
            OnPropertyChanged(nameof(Green));
            OnPropertyChanged(nameof(Blue));
            OnPropertyChanged(nameof(HexColor));
        }

        private void Apply()
        {
            _dataService.Data.Settings.AccentColor = HexColor;
            _eventAggregator.Publish(new AccentColorChanged(HexColor));
            _eventAggregator.Publish(new ModalCloseEvent(this, true));
        }
    }
}

/*
 * User preferences persisted by XmlSerializer. Six properties, from DarkMode to FontFamily, keep a
 * backing field and raise PropertyChanged so bound UI updates at once. The rest are plain
 * auto-properties whose changes notify nothing. Each DefaultValue lets the serializer skip a value
 * equal to it.
 */
using wellevia.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace wellevia.Data
{
    public class Settings : ObservableObject
    {
        /// <summary>
        /// Each DefaultValue must stay equal to its initial value. If they differed, a value equal
        /// to the attribute would be left out on save and come back as the initializer on load.
        /// </summary>
        [DefaultValue(true)]
        public bool DarkMode
        {
            get => _darkMode;

            set
            {
                _darkMode = value;
                OnPropertyChanged(nameof(DarkMode));
            }
        }

        [DefaultValue(true)]
        public bool AlwaysOnTop
        {
            get => _alwaysOnTop;

            set
            {
                _alwaysOnTop = value;
                OnPropertyChanged(nameof(AlwaysOnTop));
            }
        }

        /// <summary>
        /// Kept as an int, not as the Logging.LogLevel enum, and nothing here checks its range.
        /// </summary>
        [DefaultValue(0)]
        public int LogLevel { get; set; }

        [DefaultValue(true)]
        public bool UseGpu
        {
            get => _useGpu;

            set
            {
                _useGpu = value;
                OnPropertyChanged(nameof(UseGpu));
            }
        }

        /// <summary>
        /// Kept as a hex string; nothing here parses or checks it.
        /// </summary>
        [DefaultValue("#FF328CFF")]
        public string AccentColor
        {
            get => _accentColor;

            set
            {
                _accentColor = value;
                OnPropertyChanged(nameof(AccentColor));
            }
        }

        [DefaultValue(12)]
        public int FontSize
        {
            get => _fontSize;

            set
            {
                _fontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }

        [DefaultValue("Segoe UI")]
        public string FontFamily
        {
            get => _fontFamily;

            set
            {
                _fontFamily = value;
                OnPropertyChanged(nameof(FontFamily));
            }
        }

        [DefaultValue(true)]
        public bool CheckUpdates { get; set; } = true;

        [DefaultValue("en-US")]
        public string Language { get; set; } = "en-US";

        [DefaultValue(false)]
        public bool ShowUntranslatedOnly { get; set; }

        [DefaultValue("en")]
        public string SourceLanguageCode { get; set; } = "en";

        [DefaultValue("en")]
        public string TargetLanguageCode { get; set; } = "en";

        [DefaultValue(0)]
        public int Dictionary { get; set; }

        [DefaultValue(";")]
        public string CommentSeparator { get; set; } = ";";

        [DefaultValue("=")]
        public string KeyValueSeparator { get; set; } = "=";

        [DefaultValue("")]
        public string AlwaysTranslateIndexes { get; set; } = "";

        [DefaultValue("111")]
        public string Sections { get; set; } = "111";

        /// <summary>
        /// Has no initializer and no default, so it stays null until it is loaded or assigned.
        /// </summary>
        public Position Position { get; set; }

        private bool _darkMode = true;
        private bool _alwaysOnTop = true;
        private bool _useGpu = true;
        private string _accentColor = "#FF328CFF";
        private int _fontSize = 12;
        private string _fontFamily = "Segoe UI";
    }
}

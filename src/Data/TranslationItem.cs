/*
 * One key with its source and target text. Each setter raises change notification for itself and
 * for whichever Required flag depends on it, so bindings to the computed flags stay current.
 */
using wellevia.Common;
using System;

namespace wellevia.Data
{
    [Serializable]
    public class TranslationItem : ObservableObject
    {
        private int _index;
        private string _key;
        private string _sourceValue;
        private string _targetValue;

        public int Index
        {
            get => _index;
            set
            {
                _index = value;
                OnPropertyChanged(nameof(Index));
            }
        }

        public string Key
        {
            get => _key;
            set
            {
                _key = value;
                OnPropertyChanged(nameof(Key));
                // Both flags read Key, so both must be announced again when it changes.
                OnPropertyChanged(nameof(SourceRequired));
                OnPropertyChanged(nameof(TargetRequired));
            }
        }

        public string SourceValue
        {
            get => _sourceValue;
            set
            {
                _sourceValue = value;
                OnPropertyChanged(nameof(SourceValue));
                // Only SourceRequired depends on SourceValue, so TargetRequired is left alone
                // here.
                OnPropertyChanged(nameof(SourceRequired));
            }
        }

        public string TargetValue
        {
            get => _targetValue;
            set
            {
                _targetValue = value;
                OnPropertyChanged(nameof(TargetValue));
                OnPropertyChanged(nameof(TargetRequired));
            }
        }

        /// <summary>
        /// True only when a key exists but its value is blank. Key "Title" with SourceValue " "
        /// gives true, while an empty or whitespace Key gives false whatever the values.
        /// </summary>
        public bool SourceRequired => !string.IsNullOrWhiteSpace(Key) && string.IsNullOrWhiteSpace(SourceValue);
        public bool TargetRequired => !string.IsNullOrWhiteSpace(Key) && string.IsNullOrWhiteSpace(TargetValue);
    }
}

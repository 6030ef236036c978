/*
 * State for one tab: its TabType and help section are fixed at construction, and IsSelected raises
 * PropertyChanged on every set. The constructor is internal, so only this assembly creates tabs.
 */
using wellevia.Common;
using wellevia.Enums;

namespace wellevia.Data
{
    public class TabData : ObservableObject
    {
        private bool _isSelected;

        internal TabData(TabType type, string helpSection)
        {
            Type = type;
            HelpSection = helpSection;
        }

        public bool IsSelected
        {
            get => _isSelected;

            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public TabType Type { get; }
        public string HelpSection { get; }
    }
}

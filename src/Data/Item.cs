/*
 * One entry as stored in XML. Name, Size, Desc and Version are serialized, while the properties
 * marked XmlIgnore hold values that exist only while the program runs. Only IsSelected raises
 * change notification.
 */
using wellevia.Common;
using System;
using System.Xml.Serialization;

namespace wellevia.Data
{
    [Serializable]
    public class Item : ObservableObject
    {
        private bool _isSelected;

        public string Name { get; set; }
        public string Size { get; set; }
        public string Desc { get; set; }
        public string Version { get; set; }

        [XmlIgnore]
        public int SizeInt { get; set; }

        [XmlIgnore]
        public string LocalVersion { get; set; }

        [XmlIgnore]
        public string Description { get; set; }

        [XmlIgnore]
        public Uri? Source { get; set; }

        [XmlIgnore]
        public string Destination { get; set; }

        [XmlIgnore]
        public bool IsSelected
        {
            get => _isSelected;

            set
            {
                // Notifies even when the new value equals the old one.
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }
}

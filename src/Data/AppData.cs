/*
 * Root object for XML settings storage, holding the Settings and a License string.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace wellevia.Data
{
    [Serializable()]
    [XmlRoot(ElementName = "bttool")]
    public class AppData : Common.ObservableObject
    {
        private Settings? _settings;
        public Settings Settings
        {
            get
            {
                // Created on first read, so this getter never returns null, even after Settings
                // was set to null.
                _settings ??= new Settings();
                return _settings;
            }

            set => _settings = value;
        }

        /// <summary>
        /// XmlSerializer leaves the element out when the value equals this default; the property
        /// itself starts as null.
        /// </summary>
        [DefaultValue("")]
        public string License { get; set; }
    }
}

/*
 * Base class that raises PropertyChanged for subclasses whose setters call OnPropertyChanged with
 * the property name.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace wellevia.Common
{
    [Serializable]
    public class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Keeps the event's backing field, and so its subscribers, out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

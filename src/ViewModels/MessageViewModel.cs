/*
 * Asks a yes-or-no question in a modal dialog, with the kind of question given by
 * ConfirmationType; the answer goes back only as the Result of a ModalCloseEvent that carries this
 * instance.
 */
using wellevia.Common;
using wellevia.Enums;
using wellevia.Events;
using wellevia.Interfaces;

namespace wellevia.ViewModels
{
    /// <summary>
    /// A question in a modal dialog; yes closes it with true, no with false.
    /// </summary>
    internal class MessageViewModel : ObservableObject, IViewModel
    {
        private readonly IEventAggregator _eventAggregator;

        internal MessageViewModel(IEventAggregator eventAggregator, ConfirmationType confirmationType)
        {
            _eventAggregator = eventAggregator;
            ConfirmationType = confirmationType;

            // MainViewModel closes the modal only when the event's view model is the one on
            // screen.
            YesCommand = new RelayCommand(_ => _eventAggregator.Publish(new ModalCloseEvent(this, true)));
            NoCommand = new RelayCommand(_ => _eventAggregator.Publish(new ModalCloseEvent(this, false)));
        }

        public ConfirmationType ConfirmationType { get; }

        public RelayCommand YesCommand { get; }
        public RelayCommand NoCommand { get; }
    }
}

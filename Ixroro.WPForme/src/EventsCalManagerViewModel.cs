/*
 * View model of the event manager: the event list, the selected event, and a read-only
 * IsFormEnabled flag that follows whether an event is selected.
 */
using Ixroro.WPF;
using System.Collections.ObjectModel;

namespace Ixroro.WPForme
{
    public class EventsCalManagerViewModel : BindableBase
    {
        public EventsCalManagerViewModel()
        {
            // Starts with a blank event selected; EventsCalManager replaces it with null right
            // after.
            SelectedEvent = new EventsCalEvent();
        }

        private bool _isFormEnabled;
        /// <summary>
        /// Has no setter; it changes only through SelectedEvent, being true exactly when an event
        /// is selected.
        /// </summary>
        public bool IsFormEnabled
        {
            get { return _isFormEnabled; }
        }

        public ObservableCollection<EventsCalEvent> ListeEvents { get; set; }

        private EventsCalEvent _selectedEvent;
        public EventsCalEvent SelectedEvent
        {
            get
            {
                return _selectedEvent;
            }
            set
            {
                SetProperty(value, ref _selectedEvent, "SelectedEvent");
                SetProperty((value != null), ref _isFormEnabled, "IsFormEnabled");
            }
        }
    }
}

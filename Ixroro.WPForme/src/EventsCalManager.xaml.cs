/*
 * Dialog for adding, deleting and selecting calendar events, bound to an
 * EventsCalManagerViewModel. The collection passed in is assigned to the view model as is, so
 * edits happen on the caller's own instance. Selecting a row in the list sets SelectedEvent, which
 * switches the edit form on or off. When the window closes, the view model's list is copied to
 * ListeEvents and serialized to a per-user XML file. This is the same path that EventsCalViewModel
 * reads on construction. A caller reads ListeEvents only after ShowDialog returns, because before
 * the close it is just an empty placeholder.
 */
using System;
using System.Windows;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace Ixroro.WPForme
{
    /// <summary>
    /// Logique d'interaction pour EventsCalManager.xaml
    /// </summary>
    public partial class EventsCalManager : Window
    {
        #region Private variables
        private string _evtFileName;
        private EventsCalManagerViewModel _viewModel = new EventsCalManagerViewModel();
        #endregion

        #region Event handlers
        private void addEventCal_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ListeEvents.Add(new EventsCalEvent());
            // Selecting the new last row raises SelectionChanged, which makes the new event the
            // SelectedEvent.
            this.eventsCalList.SelectedIndex = this.eventsCalList.Items.Count - 1;
        }

        private void delEventCal_Click(object sender, RoutedEventArgs e)
        {
            // An index of -1 means no row is selected, so there is nothing to delete.
            if (this.eventsCalList.SelectedIndex > -1)
            {
                EventsCalEvent currentEvent = this.eventsCalList.Items[this.eventsCalList.SelectedIndex] as EventsCalEvent;
                _viewModel.ListeEvents.Remove(currentEvent);
                if (_viewModel.ListeEvents.Count > 0)
                {
                    // After a delete the selection moves to the last remaining row.
                    this.eventsCalList.SelectedIndex = this.eventsCalList.Items.Count - 1;
                }
                else
                {
                    // With the list empty, a null selection turns IsFormEnabled off.
                    _viewModel.SelectedEvent = null;
                }
            }
        }

        private void eventsCalList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged also fires when the selection is cleared; SelectedEvent is then
            // left unchanged.
            if (this.eventsCalList.SelectedIndex > -1)
            {
                EventsCalEvent currentEvent = this.eventsCalList.Items[this.eventsCalList.SelectedIndex] as EventsCalEvent;
                _viewModel.SelectedEvent = currentEvent;
            }
        }
        #endregion

        #region Constructors
        public EventsCalManager(ObservableCollection<EventsCalEvent> listeEvents)
        {
            // Path built from the Windows user name, the same one EventsCalViewModel loads from.
            _evtFileName = "C:\\euro\\events." + OSInfo.UserName + ".xml";
            ListeEvents = new System.Collections.ObjectModel.ObservableCollection<EventsCalEvent>();

            InitializeComponent();

            _viewModel.ListeEvents = listeEvents;
            // Overrides the view model's default new event so that the form starts disabled until
            // a row is picked.
            _viewModel.SelectedEvent = null;
            this.DataContext = _viewModel;
        }

        #endregion

        #region Destructors
        #endregion

        #region Inherited methods
        #endregion

        #region Public methods
        public ObservableCollection<EventsCalEvent> ListeEvents { get; set; }
        #endregion

        #region Private methods
        /// <summary>
        /// A write error is shown to the user, since the edits are then lost. The writer is closed
        /// in every case.
        /// </summary>
        private void SaveUserEventsCal()
        {
            // Serializes with the collection type that EventsCalViewModel later passes to
            // Utils.XMLNodeToObject when reading.
            XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<EventsCalEvent>));
            XmlWriter writer = null;
            try
            {
                writer = XmlWriter.Create(_evtFileName);
                serializer.Serialize(writer, _viewModel.ListeEvents);
                writer.Flush();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Une erreur s'est produite lors de l'enregistrement des événements : \n" + ex.Message, "Plateforme IxroRo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally
            {
                if (writer != null) writer.Close();
                writer = null;
            }
        }


        #endregion

        private void Window_Closed(object sender, EventArgs e)
        {
            // The list is copied out before saving so the caller gets it even when the write
            // fails.
            ListeEvents = _viewModel.ListeEvents;
            SaveUserEventsCal();
        }
    }
}

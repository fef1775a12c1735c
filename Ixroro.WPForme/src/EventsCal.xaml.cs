/*
 * Month calendar control that uses an EventsCalViewModel as its DataContext. The month buttons
 * shift SelectedDate by one month, and the view model's setter rebuilds the day grid from it. A
 * right click on a day opens the event manager modally, then hands back the edited list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixroro.WPForme
{
    /// <summary>
    /// Logique d'interaction pour EventsCal.xaml
    /// </summary>
    public partial class EventsCal : UserControl
    {
        #region Private variables
        EventsCalViewModel _viewModel = new EventsCalViewModel();
        #endregion

        #region Event handlers
        private void btNextMonth_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SelectedDate = _viewModel.SelectedDate.AddMonths(1);
        }

        private void btPreviousMonth_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SelectedDate = _viewModel.SelectedDate.AddMonths(-1);
        }

        private void ButtonDay_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marks the click handled so it does not travel further up the element tree.
            e.Handled = true;

            EventsCalManager calEvtMgr = new EventsCalManager(_viewModel.ListeEvents);
            calEvtMgr.ShowDialog();

            _viewModel.ListeEvents = calEvtMgr.ListeEvents;
            // Reassigning the same date reruns the setter, so the grid is rebuilt from the edited
            // list.
            _viewModel.SelectedDate = _viewModel.SelectedDate;
        }
        #endregion

        #region Constructors
        public EventsCal()
        {
            InitializeComponent();
            this.DataContext = _viewModel;
        }

        #endregion
    }
}

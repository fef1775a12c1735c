/*
 * Handles the "don't show again" image. It parses an info Id from the image's Tag, marks it read
 * in MainViewModel, and plays the main window's panelInfosHide storyboard once FluxInfos is empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Automation.Peers;

namespace Ixroro.WPForme
{
    /// <summary>
    /// Logique d'interaction pour ucInfoPanel.xaml
    /// </summary>
    public partial class ucInfoPanel : UserControl
    {
        public ucInfoPanel()
        {
            InitializeComponent();
        }
        private void imgDontShowAgain_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Any exception, such as a non-numeric Tag or a missing view model or resource, is
            // swallowed.
            try
            {
                MainViewModel vm = Window.GetWindow(this).DataContext as MainViewModel;
                vm.SetInfoReaded(int.Parse(imgDontShowAgain.Tag.ToString()));

                // A null FluxInfos returns before e.Handled is set, so the event keeps bubbling.
                if (vm.FluxInfos == null)
                    return;

                if (vm.FluxInfos.Count == 0)
                    ((Storyboard)(Application.Current.MainWindow as MainWindow).FindResource("panelInfosHide")).Begin();

            }
            catch { }
            e.Handled = true;
        }
    }
}

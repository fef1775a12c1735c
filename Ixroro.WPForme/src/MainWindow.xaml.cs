/*
 * Code-behind of the launcher window. It takes MainViewModel from the XAML DataContext, copies its
 * unread information list to the carousel's view model, and handles the support, temporary access,
 * bulletin close and bulletin open actions.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using File = System.IO.File;

namespace Ixroro.WPForme
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainViewModel _viewModel;
        private readonly UcCarrousselVM _carrousselVM = new UcCarrousselVM();

        public MainWindow()
        {
            InitializeComponent();
            // The view model comes from the XAML, so InitializeComponent must run first.
            _viewModel = (MainViewModel)DataContext;
            // The first animation of the hide storyboard is pointed at panelInfos in code.
            Storyboard.SetTarget(((Storyboard)FindResource("panelInfosHide")).Children[0], panelInfos);
            // Le carrousel suit les infos non lues de la vue principale.
            carroussel.DataContext = _carrousselVM;
            // FluxInfos is copied to the carousel on every change, including the removals made by
            // SetInfoReaded.
            _viewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "FluxInfos")
                    _carrousselVM.FluxInfos = _viewModel.FluxInfos;
            };
            // The first refresh runs at once; otherwise the timer would wait ten seconds.
            _viewModel.UpdateCategories();
        }

        private void btSupport_Click(object sender, RoutedEventArgs e)
        {
            // The client comes from the service, or from the local configuration if no refresh has
            // succeeded yet.
            var client = _viewModel.Client ?? new Ixroro.Configuration.Conf().Client;
            new SupportZendesk(client.IdJVS, client.Login, client.Email) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Contrat expiré : un code de l'assistance ouvre un accès temporaire jusqu'à la date
        /// choisie.
        /// </summary>
        private void btAcces_Click(object sender, RoutedEventArgs e)
        {
            var login = _viewModel.Client?.Login;
            // Nothing opens without a login received from the service.
            if (string.IsNullOrEmpty(login))
                return;
            var authenticator = new AuthenticatorWindow(login) { Owner = this };
            authenticator.ShowDialog();
            if (authenticator.Authentified)
            {
                // Only a successful authentication sends the chosen date to the service. The
                // refresh that follows shows the categories again when that date is today or
                // later.
                _viewModel.Serv.SetTemporaryAccess(authenticator.DateLimite);
                _viewModel.UpdateCategories();
            }
        }

        private void btCloseBulletins_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.BulletinsVisibility = Visibility.Collapsed;
        }

        private void Bulletin_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var file = (Ixroro.SVC.Update.XML.File)((Border)sender).DataContext;
            // Manifest paths have no drive letter, so "C:" is added, as in the service's installs.
            // A missing file is ignored, but the click is still marked handled.
            var path = @"C:" + file.Path + @"\" + file.Name;
            if (File.Exists(path))
                Process.Start(path);
            e.Handled = true;
        }
    }
}

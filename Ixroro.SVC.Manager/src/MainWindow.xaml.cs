/*
 * Provides a WPF window for managing the Windows service named "IxroRo" on this machine. It starts
 * and stops the service, passing it optional flags, and asks it through `_viewModel.Serv` for a
 * manual update or a log clear. The window also edits per-user software rights, saves the client
 * login and password to `c:\euro\client.xml`, and exports or imports a bundled configuration file.
 * Every handler reads and writes the single `_viewModel` that serves as `DataContext`. Rights
 * editing depends on call order: the rights panel is unlocked by password, a user click fills
 * `lstLogiciels`, and `btSetDroits_Click` reads those same rows back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.XPath;
using Ixroro.SVC.Update.XML;
using Ixroro.SVC.WCF;
using System.Windows.Threading;
using System.Runtime.Serialization;
using Ixroro.SVC.Update;
using File = System.IO.File;


namespace Ixroro.SVC.Manager
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        #region Constructeurs

        /// <summary>
        /// The one view model shared by bindings and handlers; it holds the rights, the block logs,
        /// the timer and the lock flag.
        /// </summary>
        private readonly MainWindowViewModel _viewModel = new MainWindowViewModel();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = _viewModel;

            this.Title = "Gestion des applications Ixroro (Build " + Assembly.GetExecutingAssembly().GetName().Version.ToString(3) + ")";
            lstBoxLog.ItemsSource = _viewModel.FullLog;

            // The channel file is created empty here because `chkBetaChannel_Click` opens it with
            // `FileMode.Truncate`, which throws when the file does not exist. `Dispose` releases
            // the handle at once so that later opens are not blocked.
            if (!File.Exists(@"c:\euro\upg\_svc.chan"))
            {
                File.CreateText(@"c:\euro\upg\_svc.chan").Dispose();
            }
        }

        #endregion

        #region Bouton

        private void btManualUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The status is set to Wait before the update request, and `ManualUpdate` is then
            // called on the same service proxy.
            _viewModel.Serv.SetStatus(WCF.IxroroWCF.State.Wait, "Démarrage de la mise à jour manuelle.", WCF.IxroroWCF.Repeat.Suivant);
            _viewModel.Serv.ManualUpdate();
        }

        private void btnClearLog_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Serv.ClearLog();
        }

        private void btStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flags come from the two check boxes and are passed to the service as start
                // arguments; with both checked the array is `{"-debug", "-beta"}`.
                var service = new ServiceController { ServiceName = "IxroRo" };
                List<string> args = new List<string>();

                if (chkEnableDebug.IsChecked.Value)
                    args.Add("-debug");
                if (chkBetaChannel.IsChecked.Value)
                    args.Add("-beta");

                service.Start(args.ToArray());
                // If the service is not Running within 10 seconds, `WaitForStatus` throws a
                // timeout. That exception lands in the catch below like any start failure and is
                // shown to the user.
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Une erreur s'est produite durant le démarrage du service : \n{ex.Message}", "SVC.Manager", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var service = new ServiceController("IxroRo");
                service.Stop();
                // A stop gets up to 30 seconds; a timeout, or a failure to stop, is reported
                // through the same message box.
                service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Une erreur s'est produite durant l'arrêt du service : \n{ex.Message}", "SVC.Manager", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        /// <summary>
        /// Rewrites the channel file on every click: "beta" when the box is checked, otherwise zero
        /// bytes, because `Truncate` empties the file first. `e.Handled` stops the click from
        /// routing further.
        /// </summary>
        private void chkBetaChannel_Click(object sender, RoutedEventArgs e)
        {
            using (var fichier = File.Open(@"c:\euro\upg\_svc.chan", FileMode.Truncate))
            {
                using (var writer = new StreamWriter(fichier))
                {
                    if (chkBetaChannel.IsChecked.Value)
                    {
                        writer.Write("beta");
                    }
                    else
                    {
                        writer.Write(string.Empty);
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Saves the rights of the selected user. On Windows Server a group must also be selected
        /// before anything is written.
        /// </summary>
        private void btSetDroits_Click(object sender, RoutedEventArgs e)
        {
            if (lstUsers.SelectedIndex == -1)
            {
                MessageBox.Show("Vous devez sélectionner un utilisateur pour enregistrer ses droits.", "Impossible d'enregistrer les droits", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (OSInfo.IsWindowsServer() && cmbGroups.SelectedIndex == -1)
            {
                MessageBox.Show("Vous devez sélectionner un groupe d'utilisateurs pour enregistrer les droits.", "Impossible d'enregistrer les droits", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            AutorisationPoste Droits = _viewModel.Droits;
            List<int> UserLogs = new List<int>();
            List<BlockLog> BlockLogs = new List<BlockLog>();
            string LogUser = lstUsers.Items[lstUsers.SelectedIndex].ToString();

            // A software id is stored only when both the user and the client flags are set. For
            // example, a row with user true and client false is left out. The row's `BlockLog` is
            // still collected for every row.
            foreach (LogRight droit in lstLogiciels.Items)
            {
                if (droit.AutoriseUser && droit.AutoriseClient)
                {
                    UserLogs.Add(droit.Logiciel.Id);
                }
                BlockLogs.Add(droit.BlockLog);
            }

            // Only the selected user's list is replaced; other users' entries in `Droits` are left
            // as they were.
            Droits.Users[LogUser].DroitLogiciels = UserLogs;
            _viewModel.SetAutorisationPoste(Droits, false);
            _viewModel.SetBlockLogs(BlockLogs);
        }

        /// <summary>
        /// After confirmation, stores the chosen group in the service and rebuilds the rights from
        /// scratch. Every current member of the group gets a new, empty `AutorisationPosteUser`, so
        /// earlier per-user rights are dropped.
        /// </summary>
        private void btSetGroup_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Voulez-vous réinitialiser les droits de tout les utilisateurs du groupe ?", "Réinitialisation des droits", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            if (cmbGroups.SelectedIndex > -1)
            {
                // The rows belong to the previous rights set, so they are cleared before the
                // reset.
                lstLogiciels.ItemsSource = null;
                _viewModel.Serv.SetUsersGroup(cmbGroups.Items[cmbGroups.SelectedIndex].ToString());
                var Droits = new AutorisationPoste();
                foreach (string user in OSInfo.UsersList(cmbGroups.Items[cmbGroups.SelectedIndex].ToString()))
                {
                    Droits.Users.Add(user, new AutorisationPosteUser());
                }
                _viewModel.SetAutorisationPoste(Droits, false);
            }
        }

        private void cmbGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The button is enabled only from index 2 onward: selecting the third entry enables
            // it, while the first two entries and no selection disable it.
            if (cmbGroups.SelectedIndex > 1)
                btSetGroup.IsEnabled = true;
            else
                btSetGroup.IsEnabled = false;
        }      

        private void droitsLock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The handler is attached before the modal `ShowDialog`, so `Pass_Closed` runs when
            // the dialog closes.
            AskPass pass = new AskPass {Owner = this};
            pass.Closed += new EventHandler(Pass_Closed);
            pass.ShowDialog();
        }

        /// <summary>
        /// Rebuilds the software rows for the clicked user: one `LogRight` for each software,
        /// sorted by application name. The client-wide flag comes from `AuthorizedLogClient` and
        /// the user flag from `AuthorizedLogsUser`.
        /// </summary>
        private void lstUsers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (lstUsers.SelectedIndex > -1)
            {
                lstLogiciels.ItemsSource = null;
                var list = new List<LogRight>();

                    LogRight log;

                    var AuthorizedClientLogs = _viewModel.AuthorizedLogClient();
                    var AuthorizedUserLogs = _viewModel.AuthorizedLogsUser(lstUsers.SelectedItem.ToString());

                    foreach (Log logiciel in _viewModel.Update.Logiciels.Logs.OrderBy(x => x.Config.Appli.Name))
                    {
                        log = new LogRight();
                        log.Logiciel = logiciel;
                        log.AutoriseClient = AuthorizedClientLogs.Contains(logiciel.Id);
                        if (AuthorizedUserLogs.Contains(logiciel.Id))
                            log.AutoriseUser = true;
                        // `GetBlockLogs` is queried for each software, and `FirstOrDefault` leaves
                        // `BlockLog` null when no entry has that id.
                        log.BlockLog = _viewModel.GetBlockLogs().FirstOrDefault(b => b.Id == logiciel.Id);
                        list.Add(log);
                    }
                    lstLogiciels.ItemsSource = list;
                
            }
        }

        private void lstUsersAdd_Click(object sender, RoutedEventArgs e)
        {
            // Empty text is ignored. The existence lookup uses the lower-cased name, while the new
            // entry keeps the text as typed.
            if (cmbUsers.Text.Length > 0)
            {
                if (_viewModel.Droits.Users.ContainsKey(cmbUsers.Text.ToLower()))
                    return;

                var Droits = _viewModel.Droits;
                Droits.Users.Add(cmbUsers.Text, new AutorisationPosteUser());
                _viewModel.SetAutorisationPoste(Droits, false);
            }
        }

        private void lstUsersDel_Click(object sender, RoutedEventArgs e)
        {
            if (lstUsers.SelectedIndex > -1)
            {
                // The dialog's default answer is No. After a removal the rows are cleared because
                // they showed the deleted user.
                if (MessageBox.Show($"Confirmez vous la suppression des droits pour l'utilisateur '{lstUsers.Items[lstUsers.SelectedIndex].ToString()}' ?","Suppression de droits", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    var Droits = _viewModel.Droits;
                    Droits.Users.Remove(lstUsers.SelectedItem.ToString());
                    _viewModel.SetAutorisationPoste(Droits, false);
                    lstLogiciels.ItemsSource = null;
                }
            }
        }

        private void Pass_Closed(object sender, EventArgs e)
        {
            // The sender is the closed `AskPass` dialog; rights stay locked unless its `RetVal` is
            // true.
            if (((AskPass)sender).RetVal)
                _viewModel.DroitsLocked = false;
        }

        /// <summary>
        /// Enters edit mode for the client credentials. The view model timer stays stopped until
        /// `saveClient_Click` succeeds, since a failed validation returns before `Tmr.Start`.
        /// </summary>
        private void loginClient_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _viewModel.Tmr.Stop();

            loginClient.Focusable = true;
            loginClient.Focus();
            loginClient.BorderThickness = new Thickness(1);
            passwordClient.Visibility = Visibility.Visible;
            saveClient.Visibility = Visibility.Visible;
        }

        private void mnuExporterConfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Bundles the rights, block logs, client id and password into one `PosteConfig`.
                // `FileMode.Create` overwrites any earlier export at the same path.
                var posteConfig = new PosteConfig(_viewModel.Droits, _viewModel.GetBlockLogs(), _viewModel.IdClient, _viewModel.PasswordClient);
                using (Stream stream = File.Open(@"c:\euro\Ixroro.SVC.cfg", FileMode.Create))
                {
                    var serializer = new DataContractSerializer(typeof(PosteConfig));
                    serializer.WriteObject(stream, posteConfig);
                }
                MessageBox.Show("Export terminé.", "SVC Manager", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch
            {
                MessageBox.Show("Une erreur s'est produite durant l'export de la configuration.", "SVC Manager", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void mnuImportConfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PosteConfig config;
                string filename = @"c:\euro\Ixroro.SVC.cfg";
                // `FileMode.Open` throws when no exported file exists; the catch below then shows
                // the import error.
                using (Stream stream = File.Open(filename, FileMode.Open))
                {
                    var serializer = new DataContractSerializer(typeof(PosteConfig));
                    config = (PosteConfig)serializer.ReadObject(stream);
                }

                // The rights are applied with `true`, while the other call sites in this window
                // pass `false`.
                _viewModel.SetAutorisationPoste(config.AutorisationPoste, true);
                _viewModel.SetBlockLogs(config.BlockLogs);
                loginClient.Text = config.Login;
                passwordClient.Text = config.Password;
                // Imported credentials go through the same checks as a manual save. A login or
                // password under 3 characters is not written to client.xml, so the import fails
                // there and the configuration file stays on disk.
                saveClient_Click(null, null);
                if (loginClient.Text.Length < 3 || passwordClient.Text.Length < 3)
                    throw new InvalidDataException("Identifiant ou mot de passe client trop court.");
                MessageBox.Show("Import terminé.", "SVC Manager", MessageBoxButton.OK, MessageBoxImage.Information);
                // The update is requested and the file deleted only after every earlier step
                // succeeded. A failure anywhere before this point leaves the file in place for
                // another attempt.
                _viewModel.Serv.ManualUpdate();
                File.Delete(filename);
            }
            catch
            {
                MessageBox.Show("Une erreur s'est produite durant l'import de la configuration.", "SVC Manager", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes the client credentials. Each field needs at least 3 characters: "ab" fails and
        /// "abc" passes. A failing field gets a red border and the window stays in edit mode.
        /// </summary>
        private void saveClient_Click(object sender, RoutedEventArgs e)
        {
            if (loginClient.Text.Length < 3)
            {
                loginClient.BorderBrush = Brushes.Red;
                return;
            }

            if (passwordClient.Text.Length < 3)
            {
                passwordClient.BorderBrush = Brushes.Red;
                return;
            }

            if (!File.Exists(@"c:\euro\client.xml"))
            {
                // A new file gets a skeleton with every field empty except `ordo_titre` and the
                // `version` attribute set to "1", plus the entered login and password.
                XDocument xml = new XDocument(
                    new XElement("config",
                        new XAttribute("version", "1"),
                        new XElement("client",
                            new XElement("dept", ""),
                            new XElement("arrond", ""),
                            new XElement("canton", ""),
                            new XElement("insee", ""),
                            new XElement("collectivite", ""),
                            new XElement("adresse", ""),
                            new XElement("complement", ""),
                            new XElement("cp", ""),
                            new XElement("commune", ""),
                            new XElement("tel", ""),
                            new XElement("fax", ""),
                            new XElement("ordo", ""),
                            new XElement("ordo_fonc", ""),
                            new XElement("ordo_titre", "1"),
                            new XElement("login", loginClient.Text),
                            new XElement("password", passwordClient.Text),
                            new XElement("email", "")
                            )
                        )
                    );
                xml.Save(@"c:\euro\client.xml");
            } else
            {
                // An existing file keeps all its other client fields; only the login and password
                // nodes are overwritten.
                XDocument xml = XDocument.Load(@"c:\euro\client.xml");
                xml.XPathSelectElement("//config/client/login").SetValue(loginClient.Text);
                xml.XPathSelectElement("//config/client/password").SetValue(passwordClient.Text);
                xml.Save(@"c:\euro\client.xml");
            }

            // Leaves edit mode and restarts the timer stopped in `loginClient_MouseDoubleClick`.
            loginClient.BorderThickness = new Thickness(0);
            passwordClient.Visibility = Visibility.Hidden;
            saveClient.Visibility = Visibility.Hidden;

            _viewModel.Tmr.Start(); 

        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tabControl = sender as TabControl;
            // A selection in a list or combo of a tab bubbles up to here too; only the tab's own counts.
            if (tabControl != null && e.OriginalSource == tabControl)
            {
                // On entering the rights tab on Windows Server, the group combo shows the group
                // stored by the service.
                if (((TabItem)tabControl.Items[tabControl.SelectedIndex]).Name == "tabItemDroits")
                {
                    if (OSInfo.IsWindowsServer())
                        cmbGroups.Text = _viewModel.Serv.GetUsersGroup();
                }
                else
                {
                    // Selecting any other tab locks the rights again and clears the user box and
                    // rows, so coming back requires the password once more.
                    _viewModel.DroitsLocked = true;
                    cmbUsers.Text = "";
                    lstLogiciels.ItemsSource = null;
                }
            }
        }
    }
}

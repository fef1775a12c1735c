/*
 * View model of the launcher window. It opens a named-pipe channel to the IxroRo service and, at
 * startup and every ten seconds, rebuilds the tile categories, the status message and the unread
 * information list from what the service returns. Tiles are built only for software the current
 * Windows user has rights to and that is not masked, grouped under the manifest's categories in
 * their order. Pending updates and maintenance set each tile's visual state. A valid contract, or
 * a temporary access still valid today, decides whether the categories or the access panel show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Ixroro.SVC.Update.XML;
using Ixroro.SVC.WCF;
using Ixroro.WPF;

[assembly: InternalsVisibleTo("Ixroro.Tests")]

namespace Ixroro.WPForme
{
    /// <summary>
    /// Vue principale : lit l'état du service IxroRo et construit les catégories de tuiles de
    /// l'utilisateur courant.
    /// </summary>
    public class MainViewModel : BindableBase
    {
        /// <summary>
        /// The endpoint and size limits match the service host; each UpdateCategories call creates
        /// a new channel from this factory.
        /// </summary>
        private readonly ChannelFactory<IIxroroWCF> _pipeFactory = new ChannelFactory<IIxroroWCF>(
            new NetNamedPipeBinding { MaxBufferSize = Int32.MaxValue, MaxReceivedMessageSize = Int32.MaxValue },
            new EndpointAddress("net.pipe://localhost/Ixroro/Apps"));

        private List<BindingCategorie> _categories = new List<BindingCategorie>();
        private Bulls _bulletins = new Bulls();
        private Brush _bulletinsCategorie;
        private ImageSource _bulletinLogImage;
        /// <summary>
        /// All panels start collapsed until an update decides what to show.
        /// </summary>
        private Visibility _bulletinsVisibility = Visibility.Collapsed;
        private List<Info> _fluxInfos = new List<Info>();
        private Visibility _infoPanelVisibility = Visibility.Collapsed;
        /// <summary>
        /// This is set on the first successful update, so the info panel opens on its own only once
        /// per run; later updates leave its visibility alone.
        /// </summary>
        private bool _infosShown;
        private Visibility _categoriesVisibility = Visibility.Collapsed;
        private Visibility _accessVisibility = Visibility.Collapsed;
        private string _statusMessage = "";
        private Ixroro.Configuration.Conf.cClient _client;

        public IIxroroWCF Serv;
        public DispatcherTimer TmrUpdateCategories;

        public MainViewModel()
        {
            Serv = _pipeFactory.CreateChannel();
            // Refreshes come every ten seconds; ResetTmrUpdateCategories restarts the count.
            TmrUpdateCategories = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
            TmrUpdateCategories.Tick += (sender, e) => UpdateCategories();
            TmrUpdateCategories.Start();
        }

        public List<BindingCategorie> Categories
        {
            get { return _categories; }
            set { SetProperty(value, ref _categories); }
        }

        public Visibility CategoriesVisibility
        {
            get { return _categoriesVisibility; }
            set { SetProperty(value, ref _categoriesVisibility); }
        }

        public Visibility AccessVisibility
        {
            get { return _accessVisibility; }
            set { SetProperty(value, ref _accessVisibility); }
        }

        public Bulls Bulletins
        {
            get { return _bulletins; }
            set { SetProperty(value, ref _bulletins); }
        }

        public Brush BulletinsCategorie
        {
            get { return _bulletinsCategorie; }
            set { SetProperty(value, ref _bulletinsCategorie); }
        }

        public ImageSource BulletinLogImage
        {
            get { return _bulletinLogImage; }
            set { SetProperty(value, ref _bulletinLogImage); }
        }

        public Visibility BulletinsVisibility
        {
            get { return _bulletinsVisibility; }
            set { SetProperty(value, ref _bulletinsVisibility); }
        }

        public List<Info> FluxInfos
        {
            get { return _fluxInfos; }
            set { SetProperty(value, ref _fluxInfos); }
        }

        public Visibility InfoPanelVisibility
        {
            get { return _infoPanelVisibility; }
            set { SetProperty(value, ref _infoPanelVisibility); }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            set { SetProperty(value, ref _statusMessage); }
        }

        public Ixroro.Configuration.Conf.cClient Client
        {
            get { return _client; }
            set { SetProperty(value, ref _client); }
        }

        public void ResetTmrUpdateCategories()
        {
            // Stopping and then starting the timer pushes the next tick a full interval away from
            // now.
            TmrUpdateCategories.Stop();
            TmrUpdateCategories.Start();
        }

        /// <summary>
        /// Lit le service et reconstruit les tuiles : une par exécutable des logiciels que
        /// l'utilisateur a dans ses droits, sauf les logiciels masqués.
        /// </summary>
        public void UpdateCategories()
        {
            try
            {
                // A new channel on each refresh means a channel left unusable by an earlier
                // failure is not reused.
                Serv = _pipeFactory.CreateChannel();
                var update = Serv.GetUpdates();
                var droits = Serv.GetAutorisationPoste();
                var pending = Serv.GetPendingUpdate();
                var blocks = Serv.GetBlockLogs() ?? new List<BlockLog>();
                Client = Serv.GetClientConfiguration();
                var access = Serv.GetTemporaryAccess();
                // Access is valid if the contract is valid, or if the temporary access date, with
                // its time dropped, is today or later: an access ending today counts, one that
                // ended yesterday does not.
                var valid = Serv.IsContractValid() || (access.HasValue && access.Value.Date >= DateTime.Today);
                IxroroWCF.State state;
                string message;
                IxroroWCF.Repeat repeat;
                Serv.GetStatus(out state, out message, out repeat);
                StatusMessage = valid ? message : "Contrat expiré : demandez un accès temporaire.";
                CategoriesVisibility = valid ? Visibility.Visible : Visibility.Collapsed;
                AccessVisibility = valid ? Visibility.Collapsed : Visibility.Visible;

                AutorisationPosteUser user;
                droits.Users.TryGetValue(OSInfo.UserName, out user);
                // A user missing from the rights gets an empty list and so no software tiles;
                // assistance tiles and general infos still show.
                var userLogs = user == null ? new List<int>() : user.DroitLogiciels;
                var logs = update.Logiciels?.Logs ?? new List<Log>();
                var categories = new List<BindingCategorie>();
                // Categories are sorted by Order; a missing colour falls back to white text on
                // steel blue.
                foreach (var cat in (update.Categories?.Cats ?? new List<Categorie>()).OrderBy(c => c.Order))
                {
                    var color = ToColor(cat.Foreground, Colors.White);
                    var categorie = new BindingCategorie { Id = cat.Id, Lib = cat.Lib, Order = cat.Order, BackColor = new SolidColorBrush(ToColor(cat.Background, Colors.SteelBlue)), ForeColor = new SolidColorBrush(color) };
                    // Software must belong to this category, be in the user's rights and not carry
                    // the id Conf.id_plateforme_ignore.
                    foreach (var log in logs.Where(l => l.Config.Appli.Category == cat.Id && userLogs.Contains(l.Id) && l.Id != Ixroro.Configuration.Conf.id_plateforme_ignore))
                    {
                        var block = blocks.FirstOrDefault(b => b.Id == log.Id);
                        // Masked software is skipped; maintenance only changes the tile's visual
                        // state.
                        if (block != null && block.Motif == Reason.Masque) continue;
                        // One tile is built per executable, and the executable's index is passed
                        // to the tile.
                        for (var exeId = 0; exeId < log.Config.Appli.Executables.Count; exeId++)
                        {
                            var tuile = new Tuile(log, color, exeId) { Background = categorie.BackColor };
                            // A pending update takes precedence over maintenance: software in both
                            // lists shows PendingUpdate.
                            var etat = pending.ContainsKey(log.Id) ? "PendingUpdate" : block != null && block.Motif == Reason.Maintenance ? "MaintenanceInProgress" : "NoPendingUpdate";
                            VisualStateManager.GoToState(tuile, etat, false);
                            categorie.Tuiles.Add(tuile);
                        }
                    }
                    // Assistance tiles join only the category named by
                    // update.Assistances.Categorie, after its software tiles.
                    if (update.Assistances != null && update.Assistances.Categorie == cat.Id && update.Assistances.Techs != null)
                    {
                        foreach (var tech in update.Assistances.Techs)
                        {
                            var tuile = new Tuile(tech) { Background = categorie.BackColor };
                            VisualStateManager.GoToState(tuile, "NoPendingUpdate", false);
                            categorie.Tuiles.Add(tuile);
                        }
                    }
                    categories.Add(categorie);
                }
                // The list is replaced as a whole, so SetProperty sees a new reference and
                // notifies the bindings.
                Categories = categories;

                // An info shows if the user has not marked it read and it is either general (IdLog
                // 0) or about software in the user's rights; with no user entry, only general
                // infos show.
                FluxInfos = (update.FluxInfos?.Infos ?? new List<Info>())
                    .Where(i => (user == null || !user.InfoStatus.Contains(i.Id)) && (i.IdLog == 0 || userLogs.Contains(i.IdLog))).ToList();
                if (!_infosShown)
                {
                    _infosShown = true;
                    InfoPanelVisibility = FluxInfos.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                // Any failure hides the tiles and reports the error in the status message; the
                // next tick tries again on a new channel.
                CategoriesVisibility = Visibility.Collapsed;
                StatusMessage = "Le service IxroRo ne répond pas : " + ex.Message;
            }
        }

        /// <summary>
        /// L'info lue est ajoutée aux infos lues de l'utilisateur et retirée de la liste.
        /// </summary>
        public void SetInfoReaded(int id)
        {
            // The service's current rights object is changed and sent back whole. If the id was
            // already read or the user is unknown, nothing is sent.
            var droits = Serv.GetAutorisationPoste();
            AutorisationPosteUser user;
            if (droits.Users.TryGetValue(OSInfo.UserName, out user) && !user.InfoStatus.Contains(id))
            {
                user.InfoStatus.Add(id);
                Serv.SetAutorisationPoste(droits, true);
            }
            // The info is removed locally in every case, with a new list so the carousel is
            // notified.
            FluxInfos = FluxInfos.Where(i => i.Id != id).ToList();
        }

        private static Color ToColor(Couleur couleur, Color defaut)
        {
            // A null colour gives the default; otherwise the alpha and colour channels are copied
            // one to one.
            return couleur == null ? defaut : Color.FromArgb(couleur.A, couleur.R, couleur.G, couleur.B);
        }
    }
}

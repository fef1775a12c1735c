/*
 * Runs as the IxroRo Windows service: it hosts one IxroroWCF instance on a named pipe and runs a
 * check from a one-second timer or when that instance raises its events. A check downloads the
 * update manifest, asks the server for the client's contract and authorized software, then
 * installs archived files and third-party setups. The IxroroWCF object holds the shared state:
 * each step writes its results into it (manifest, authorized ids, dates, update list, status,
 * progress), and later steps and pipe clients read them back. Check keeps the order manifest,
 * contract, files, setups, because the two install steps filter on what the first two stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml;
using Ixroro.SVC.Update.JSON;
using Ixroro.SVC.Update.XML;
using Ixroro.SVC.WCF;
using SharpCompress.Archives;
using SharpCompress.Common;
using File = System.IO.File;

[assembly: InternalsVisibleTo("Ixroro.Tests")]

namespace Ixroro.SVC
{
    /// <summary>
    /// Service IxroRo : sert l'état de la plateforme sur le pipe nommé et installe les logiciels du
    /// client à chaque vérification des mises à jour.
    /// </summary>
    public class svc : ServiceBase
    {
        /// <summary>
        /// Both files sit in the update folder: the first line of CHANFILE can switch to the beta
        /// channel, and LOGFILE receives the logger output.
        /// </summary>
        private const string CHANFILE = Updates.UPGDIR + "_svc.chan";
        private const string LOGFILE = Updates.UPGDIR + "_svc.log";
        /// <summary>
        /// The service starts UPDATER as a separate process instead of extracting the archive when
        /// the file named SVCSETUP appears in the update list.
        /// </summary>
        private const string UPDATER = @"c:\euro\Ixroro.SVC.Updater.exe";
        private const string SVCSETUP = "99ixroro-svc.exe";

        /// <summary>
        /// One instance is served over the pipe; it holds every value the check writes and the
        /// clients read, and it raises the events wired in the constructor.
        /// </summary>
        internal readonly IxroroWCF Wcf = new IxroroWCF();
        private ServiceHost _host;
        private Timer _timer;
        private bool _beta;
        /// <summary>
        /// The value is 0 when idle and 1 while Check runs; it is swapped with Interlocked so that
        /// timer ticks and pipe requests never run two checks at once.
        /// </summary>
        private int _checking;

        public svc()
        {
            ServiceName = "IxroRo";
            // Pipe requests queue the check on the thread pool, so the WCF call returns without
            // waiting for downloads and installs.
            Wcf.FireUpdate += (sender, e) => ThreadPool.QueueUserWorkItem(o => Check());
            Wcf.FireClearLog += (sender, e) => Logger.ClearLog();
            Wcf.FireResetLog += Wcf_FireResetLog;
        }

        protected override void OnStart(string[] args)
        {
            // Both folders must exist before the logger writes LOGFILE inside UPGDIR and before
            // downloads land in UPGDIRTMP.
            Directory.CreateDirectory(Updates.UPGDIR);
            Directory.CreateDirectory(Updates.UPGDIRTMP);
            Logger.Init(LOGFILE);
            // -debug lowers the log level to DEBG; -beta forces the beta channel whatever CHANFILE
            // contains.
            if (args.Contains("-debug"))
                Logger.Niveau = Logger.Level.DEBG;
            _beta = args.Contains("-beta");
            Logger.Info("svc.OnStart", "Démarrage du service IxroRo.");

            // Authorizations, blocks and the user group saved in the registry are reloaded before
            // the pipe opens, so the first client already sees them.
            RestoreRegistry();
            // Aucun contrat n'est connu tant que le serveur n'en a pas accordé un.
            Wcf.SetDate(DateTime.MinValue, DateTime.Now);

            // Limits of int.MaxValue let large replies, such as the whole Updates object, cross
            // the pipe.
            var binding = new NetNamedPipeBinding { MaxBufferSize = int.MaxValue, MaxReceivedMessageSize = int.MaxValue };
            // The base address plus the "Apps" endpoint form the address MainViewModel connects
            // to.
            _host = new ServiceHost(Wcf, new Uri("net.pipe://localhost/Ixroro"));
            _host.AddServiceEndpoint(typeof(IIxroroWCF), binding, "Apps");
            _host.Open();

            // La première vérification part du timer, hors du thread de démarrage.
            _timer = new Timer(o =>
            {
                // The due time is read from Wcf every second. A tick that arrives while a check is
                // still running returns at once through _checking, so ticks never pile up into
                // parallel checks.
                if (DateTime.Now >= Wcf.GetNextCheckUpdate())
                    Check();
            }, null, 0, 1000);
        }

        protected override void OnStop()
        {
            // The null-conditional calls let OnStop run even if OnStart threw before the timer or
            // the host existed.
            _timer?.Dispose();
            _host?.Close();
            Logger.Info("svc.OnStop", "Arrêt du service IxroRo.");
        }

        /// <summary>
        /// Reprend ce que IxroroWCF a écrit dans HKLM\SOFTWARE\Ixroro\Plateforme.
        /// </summary>
        internal void RestoreRegistry()
        {
            try
            {
                // A missing key means nothing was saved, and the method returns leaving Wcf as it
                // was.
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ixroro\Plateforme"))
                {
                    if (key == null) return;
                    var srlz = new JavaScriptSerializer();
                    // Each value is optional and stored as JSON; an empty or missing value leaves
                    // that part of Wcf unchanged.
                    var autorisation = key.GetValue("AutorisationPosteObject") as string;
                    if (!string.IsNullOrEmpty(autorisation))
                        Wcf.SetAutorisationPoste(srlz.Deserialize<AutorisationPoste>(autorisation), true);
                    var blocks = key.GetValue("AppBlockWithReason") as string;
                    if (!string.IsNullOrEmpty(blocks))
                        Wcf.SetBlockLogs(srlz.Deserialize<List<BlockLog>>(blocks));
                    var group = key.GetValue("UsersGroup") as string;
                    // UsersGroup is applied even when it is an empty string, unlike the two JSON
                    // values, which need some text.
                    if (group != null)
                        Wcf.SetUsersGroup(group);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including malformed JSON, is logged and ends the restore; values
                // already applied stay in Wcf.
                Logger.Error("svc.RestoreRegistry", ex);
            }
        }

        /// <summary>
        /// Une vérification complète ; jamais deux à la fois.
        /// </summary>
        internal void Check()
        {
            // Exchange sets the flag and returns its previous value. A result of 1 means another
            // check is running, so this call returns before the try and does not touch the status.
            // The finally clears the flag only for the call that set it.
            if (Interlocked.Exchange(ref _checking, 1) == 1) return;
            try
            {
                Wcf.SetStatus(IxroroWCF.State.Wait, "Vérification des mises à jour en cours.", IxroroWCF.Repeat.Suivant);
                Logger.Info("svc.Check", "Vérification des mises à jour.");
                // BaseUrl also stores the channel in Wcf, and DownloadManifest reads it back to
                // name the local manifest file.
                var baseUrl = BaseUrl();
                // The client configuration is read again on every check; Contract writes the
                // server's answers into this same object.
                var client = new Configuration.Conf().Client;
                Wcf.SetClientConfiguration(client);
                DownloadManifest(baseUrl);
                // A refused contract does not stop the installs. They run with the authorized ids
                // last stored in Wcf, and only the final status reports the refusal.
                var contract = Contract(baseUrl, client);
                InstallFiles(baseUrl);
                InstallSetups(baseUrl);
                if (contract)
                    Wcf.SetStatus(IxroroWCF.State.Normal);
                else
                    Wcf.SetStatus(IxroroWCF.State.Error, "Le serveur a refusé le contrat du client.", IxroroWCF.Repeat.Always);
                Logger.Info("svc.Check", "Vérification terminée.");
            }
            catch (Exception ex)
            {
                // Any other exception, such as a failed manifest download, skips the remaining
                // steps and becomes an error status showing its message.
                Logger.Error("svc.Check", ex);
                Wcf.SetStatus(IxroroWCF.State.Error, ex.Message, IxroroWCF.Repeat.Always);
            }
            finally
            {
                // This runs after success or failure: progress goes back to 0, the check interval
                // is reset, and the flag is released last.
                Wcf.SetMAJProgress(0);
                Wcf.SetInterval(Updates.MINCHECKINTERVAL);
                Interlocked.Exchange(ref _checking, 0);
            }
        }

        /// <summary>
        /// Canal beta : argument -beta ou première ligne "beta" de _svc.chan.
        /// </summary>
        internal string BaseUrl()
        {
            // For example, with _beta false and "beta" as the first line of CHANFILE, beta becomes
            // true and the method returns UPGURLBETA. Any other first line, an empty file or no
            // file gives UPGURL unless -beta was passed.
            var beta = _beta;
            if (File.Exists(CHANFILE))
                beta |= File.ReadLines(CHANFILE).FirstOrDefault() == "beta";
            Wcf.SetUpdateChannel(beta ? "beta" : "");
            return beta ? Updates.UPGURLBETA : Updates.UPGURL;
        }

        internal void DownloadManifest(string baseUrl)
        {
            // The manifest is always fetched as update.xml from the chosen base, but it is saved
            // locally as update.xml or updatebeta.xml, so each channel keeps its own copy.
            var manifest = Updates.UPGDIR + "update" + Wcf.GetUpdateChannel() + ".xml";
            Logger.Debug("svc.DownloadManifest", baseUrl + "update.xml");
            using (var web = new WebClient())
                web.DownloadFile(baseUrl + "update.xml", manifest);
            // With XmlResolver set to null, loading does not fetch external resources that the
            // document refers to.
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(manifest);
            object upd;
            // Utils.XMLNodeToObject maps the /update root onto an Updates object, which goes to
            // Wcf for InstallFiles and InstallSetups to read.
            Utils.XMLNodeToObject(doc.SelectSingleNode("/update"), typeof(Updates), out upd);
            Wcf.SetUpdate((Updates)upd);
            Logger.Info("svc.DownloadManifest", "Fichier de mise à jour " + manifest + " chargé.");
        }

        /// <summary>
        /// Demande au serveur les logiciels autorisés et la fin de contrat ; un refus garde ce qui
        /// était connu.
        /// </summary>
        internal bool Contract(string baseUrl, Configuration.Conf.cClient client)
        {
            string json;
            try
            {
                // The login and password are escaped into the query string; a null value is sent
                // as empty.
                using (var web = new WebClient())
                    json = web.DownloadString(baseUrl + "authorizedlogs.php?login=" + Uri.EscapeDataString(client.Login ?? "") + "&passwd=" + Uri.EscapeDataString(client.Password ?? ""));
            }
            catch (WebException ex)
            {
                Logger.Error("svc.Contract", "Contrat refusé : " + ex.Message);
                return false;
            }
            var answer = new JavaScriptSerializer().Deserialize<AuthorizedLogsClient>(json);
            // The contract end and server time go to Wcf first, then the authorized ids that
            // filter both install steps.
            Wcf.SetDate(answer.InfoClient.FinContrat, answer.InfoClient.ServerDateTime);
            Wcf.SetAuthorizedLogsClient(answer.AuthorizedIds);
            client.Email = answer.InfoClient.Mail;
            client.IdJVS = answer.InfoClient.IdJVS;
            client.NbPt = (short)answer.InfoClient.NbPt;
            client.dateContrat = answer.InfoClient.FinContrat;
            Logger.Info("svc.Contract", "Contrat jusqu'au " + answer.InfoClient.FinContrat.ToShortDateString() + ", logiciels " + string.Join(",", answer.AuthorizedIds));
            return true;
        }

        internal void InstallFiles(string baseUrl)
        {
            var authorized = Wcf.GetAuthorizedLogsClient();
            var logs = Wcf.GetUpdates().Logiciels?.Logs ?? new List<Log>();
            var files = new List<Update.XML.File>();
            var owners = new List<Log>();
            // First pass: each file of an authorized software compares itself with the disk
            // through IsUpToDate and is kept only if it needs an action. The files and owners
            // lists stay index-aligned.
            foreach (var log in logs.Where(l => authorized.Contains(l.Id) && l.Files?.File != null))
            {
                foreach (var file in log.Files.File)
                {
                    file.IsUpToDate();
                    if (file.Action != Update.XML.File.FileAction.Nothing)
                    {
                        files.Add(file);
                        owners.Add(log);
                    }
                }
            }
            // The full list goes to Wcf before any download, so the progress values 1 to N set
            // below match its entries.
            Wcf.SetUpdateList(files);
            var pending = new Dictionary<int, string>();
            for (var i = 0; i < files.Count; i++)
            {
                var file = files[i];
                var log = owners[i];
                Wcf.SetMAJProgress(i + 1);
                // After a download the file is checked again and must now need only Install;
                // otherwise it does not match the manifest and is skipped.
                if (file.Action == Update.XML.File.FileAction.DownloadInstall)
                {
                    Download(baseUrl + file.Url, Updates.UPGDIRTMP + file.Url);
                    file.IsUpToDate();
                    if (file.Action != Update.XML.File.FileAction.Install)
                    {
                        Logger.Error("svc.InstallFiles", file.Url + " : le fichier téléchargé ne correspond pas à la mise à jour.");
                        continue;
                    }
                }
                // The service's own setup is never extracted here: the updater is started, and the
                // loop moves on without waiting for it.
                if (file.Url == SVCSETUP)
                {
                    Logger.Info("svc.InstallFiles", "Mise à jour du service par " + UPDATER);
                    Process.Start(UPDATER);
                    continue;
                }
                // If any executable of the owning software is running, the file waits and the
                // software's id and name are recorded; a second file of the same software writes
                // the same entry again.
                if (IsRunning(log))
                {
                    pending[log.Id] = log.Config.Appli.Name;
                    Logger.Info("svc.InstallFiles", log.Config.Appli.Name + " est ouvert : mise à jour en attente.");
                    continue;
                }
                // Manifest paths carry no drive letter, so "C:" is prefixed. Extraction keeps the
                // archive's folder tree and overwrites existing files.
                Directory.CreateDirectory("C:" + file.Path);
                using (var archive = ArchiveFactory.Open(Updates.UPGDIRTMP + file.Url))
                {
                    foreach (var entry in archive.Entries.Where(e => !e.IsDirectory))
                        entry.WriteToDirectory("C:" + file.Path, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                }
                // A copy of the archive is kept in UPGDIR; Wcf_FireResetLog deletes these copies
                // before it queues a new check.
                File.Copy(Updates.UPGDIRTMP + file.Url, Updates.UPGDIR + file.Url, true);
                Logger.Info("svc.InstallFiles", file.Name + " installé dans C:" + file.Path);
            }
            // A new dictionary replaces the previous one on every check, so a software installed
            // this time no longer appears as pending.
            Wcf.SetPendingUpdate(pending);
        }

        internal void InstallSetups(string baseUrl)
        {
            var authorized = Wcf.GetAuthorizedLogsClient();
            var setups = Wcf.GetUpdates().AppliTiers?.Setups ?? new List<Setup>();
            // A setup runs when any one of its linked software ids is authorized.
            foreach (var setup in setups.Where(s => s.LinkLogIDs.Any(authorized.Contains)))
            {
                setup.IsUpToDate();
                if (setup.Action == Setup.SetupAction.Nothing) continue;
                Download(baseUrl + setup.Url, Updates.UPGDIRTMP + setup.Url);
                // Without Command the downloaded file itself is run. With Command, that program
                // runs with Param instead, and the download is still copied afterward.
                var program = string.IsNullOrEmpty(setup.Command) ? Updates.UPGDIRTMP + setup.Url : setup.Command;
                Logger.Info("svc.InstallSetups", "Installation de " + setup.Name + " : " + program + " " + setup.Param);
                // Setups run one after another: each waits for its process to exit before the next
                // starts, and the exit code is not examined.
                using (var process = Process.Start(new ProcessStartInfo(program, setup.Param ?? "") { UseShellExecute = false }))
                    process.WaitForExit();
                File.Copy(Updates.UPGDIRTMP + setup.Url, Updates.UPGDIR + setup.Url, true);
            }
        }

        private static void Download(string url, string fileName)
        {
            Logger.Info("svc.Download", url);
            using (var web = new WebClient())
                web.DownloadFile(url, fileName);
        }

        /// <summary>
        /// Un programme du logiciel est ouvert (nom de processus d'un de ses exe).
        /// </summary>
        private static bool IsRunning(Log log)
        {
            // Executable paths may use backslashes, so they are converted to the platform
            // separator before the bare name is taken: a path ending in "tool.exe" gives the
            // process name "tool".
            return log.Config.Appli.Executables.Any(e =>
                Process.GetProcessesByName(Path.GetFileNameWithoutExtension(e.Path.Replace('\\', Path.DirectorySeparatorChar))).Length > 0);
        }

        private void Wcf_FireResetLog(object sender, EventArgs e)
        {
            var args = (ResetLogEventArgs)e;
            // The UPGDIR copies of the software's files are deleted and a check is queued. An
            // unknown id deletes nothing but still queues the check.
            var log = Wcf.GetUpdates().Logiciels?.Logs?.FirstOrDefault(l => l.Id == args.IdLog);
            foreach (var file in log?.Files?.File ?? new List<Update.XML.File>())
                File.Delete(Updates.UPGDIR + file.Url);
            Logger.Info("svc.ResetLog", "Réinstallation demandée de " + args.NomLog + ".");
            ThreadPool.QueueUserWorkItem(o => Check());
        }
    }
}

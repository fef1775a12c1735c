/*
 * Implements the service contract as a single shared instance that keeps the monitoring service's
 * state in memory between calls. The hosting process feeds it through setters absent from the
 * contract, such as SetDate, SetUpdate, SetUpdateList and SetMAJProgress, while clients read and
 * change the rest over WCF. The update catalogue set through SetUpdate is used to expand software
 * ids into their module ids, to find the remote maintenance host and to locate data folders for
 * backups. Station rights, blocked software and the users group are also written to the local
 * machine registry, and update, clear and reset requests are passed to the host through events.
 */
using Microsoft.Win32;
using static Ixroro.Configuration.Conf;
using Ixroro.SVC.Update.XML;
using Ixroro.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using System.Web.Script.Serialization;

namespace Ixroro.SVC.WCF
{
   /// <summary>
   /// InstanceContextMode.Single makes every client call hit this one object, so all fields below
   /// act as shared state for the life of the host.
   /// </summary>
   [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
   public class IxroroWCF : IIxroroWCF
   {
      private cClient _clientCfg;
      private DateTime _dtContrat;
      private DateTime? _dtContratTemporaire;
      /// <summary>
      /// Reference date compared with the contract end date in IsContractValid; both are set
      /// together by SetDate.
      /// </summary>
      private DateTime _dtServer;

      private int _majProgress;
      private List<Ixroro.SVC.Update.XML.File> _updateList;
      private Updates _update;

      private int _interval;
      private DateTime _nextCheckUpdate;

      /// <summary>
      /// Never set by the constructor, so until SetStatus runs it holds the first enum member,
      /// Always.
      /// </summary>
      private Repeat _repeat;
      private State _status;
      private string _statusMessage;

      private AutorisationPoste _autorisationPoste;

      /// <summary>
      /// Produces the JSON strings stored in the registry for station rights and blocked software.
      /// </summary>
      private JavaScriptSerializer _srlz = new JavaScriptSerializer();
      private List<BlockLog> _blockLog;

      private string _usersGroup;

      private List<int> _authorizedLogsClient;

      private string _channel = "";
      private Dictionary<int, string> _pendingUpdate = new Dictionary<int, string>();

      /// <summary>
      /// Repeat and State are nested here and used in the contract signatures, so clients refer to
      /// them as IxroroWCF.Repeat and IxroroWCF.State.
      /// </summary>
      public enum Repeat { Always, Once, Suivant }
      public enum State { Normal, Warning, Error, Wait }

      /// <summary>
      /// Starts with empty update data, rights and block list and a Normal status with no message;
      /// the client configuration stays null until SetClientConfiguration is called.
      /// </summary>
      public IxroroWCF()
      {
         _update = new Updates();
         _updateList = new List<Ixroro.SVC.Update.XML.File>();

         _clientCfg = null;

         _authorizedLogsClient = new List<int>();
         _autorisationPoste = new AutorisationPoste();
         _blockLog = new List<BlockLog>();

         _statusMessage = "";
         _status = State.Normal;
      }

      #region IIxroroWCF Members

      /// <summary>
      /// Stocke la configuration du client
      /// </summary>
      /// <param name="clientCfg">Données client au format Ixroro.Configuration.Conf.cClient</param>
      public void SetClientConfiguration(cClient clientCfg)
      {

         _clientCfg = clientCfg;
      }

      /// <summary>
      /// Retourne la configuration du client
      /// </summary>
      /// <returns>Données client au format Ixroro.Configuration.Conf.cClient</returns>
      public cClient GetClientConfiguration()
      {

         return _clientCfg;
      }

      /// <summary>
      /// Retourne la fin de contrat du client
      /// </summary>
      /// <returns>Date de fin de contrat</returns>
      public DateTime GetContractDate()
      {

         return _dtContrat;
      }
      public DateTime? GetTemporaryAccess()
      {

         return _dtContratTemporaire;
      }
      /// <summary>
      /// Validité du contrat client
      /// </summary>
      /// <returns>true si valide, sinon false</returns>
      public bool IsContractValid()
      {
         var toReturn = false;

         // The temporary access date plays no part here. Before SetDate has run both dates hold
         // DateTime.MinValue, so they compare equal and the result is true.
         if (_dtServer <= _dtContrat) toReturn = true;

         return toReturn;
      }
      /// <summary>
      /// Despite its name, no date is checked: the result is true only when the user name is a key
      /// of the current station rights and that user's rights contain logId.
      /// </summary>
      public bool IsContractValidByLog(string username, int logId)
      {
         if (string.IsNullOrEmpty(username)) return false;
         if (logId < 1) return false;

         AutorisationPoste autorisation;
         // Any exception while reading the rights is turned into a false result rather than
         // reaching the caller.
         try { autorisation = GetAutorisationPoste(); }
         catch { return false; }
         if (autorisation == null) return false;
         // The lookup follows the stored dictionary's comparer; dictionaries built by the
         // non-forced path of SetAutorisationPoste use the default case-sensitive one.
         if (!autorisation.Users.ContainsKey(username)) return false;
         if (!autorisation.Users[username].DroitLogiciels.Contains(logId)) return false;
         return true;
      }
      /// <summary>
      /// Permet de stocker la date de fin de contrat fournie par le serveur client
      /// </summary>
      /// <param name="date">Date de fin de contrat</param>
      public void SetDate(DateTime date, DateTime dateServer)
      {
         // Contract end date and the server's date arrive together so that IsContractValid
         // compares them against the same source.
         _dtContrat = date;
         _dtServer = dateServer;
      }
      public void SetTemporaryAccess(DateTime dateLimite)
      {
         _dtContratTemporaire = dateLimite;
      }
      /// <summary>
      /// Retourne le progression de la mise à jour
      /// </summary>
      /// <returns>Progression de la mise à jour</returns>
      public int GetMAJProgress()
      {

         return _majProgress;
      }

      /// <summary>
      /// Retourne la liste des fichiers à mettre à jour
      /// </summary>
      /// <returns>Liste des fichiers à mettre à jour</returns>
      public List<Ixroro.SVC.Update.XML.File> GetUpdateList()
      {

         return _updateList;
      }

      /// <summary>
      /// Stock la progression de la mise à jour
      /// </summary>
      public void SetMAJProgress(int majProgress)
      {
         _majProgress = majProgress;
      }

      public void SetUpdateList(List<Ixroro.SVC.Update.XML.File> lstFile)
      {
         _updateList = lstFile;
      }

      /// <summary>
      /// Evènement WCF
      /// </summary>
      public event EventHandler FireUpdate;

      public Dictionary<int, string> GetPendingUpdate()
      {
         return _pendingUpdate;
      }

      public string GetUpdateChannel()
      {
         return _channel;
      }

      public Updates GetUpdates()
      {
         return _update;
      }

      /// <summary>
      /// Demande une mise à jour
      /// </summary>
      public void ManualUpdate()
      {
         // The host subscribes to FireUpdate; this call only signals it and returns once the
         // handlers finish.
         FireUpdate(this, null);
      }

      public void SetPendingUpdate(Dictionary<int, string> pendingUpdate)
      {
         _pendingUpdate = pendingUpdate;
      }

      public void SetUpdate(Updates upd)
      {
         _update = upd;
      }

      public void SetUpdateChannel(string channel)
      {
         _channel = channel;
      }

      /// <summary>
      /// Retourne le temps en milliseconde entre deux contrôle du serveur
      /// </summary>
      /// <returns>Durée en ms</returns>
      public int GetInterval()
      {
         return _interval;
      }

      public DateTime GetNextCheckUpdate()
      {
         return _nextCheckUpdate;
      }

      /// <summary>
      /// Definit le temps en milliseconde entre deux contrôle du serveur
      /// </summary>
      /// <param name="laps">Durée en ms</param>
      public void SetInterval(int laps)
      {
         _interval = laps;
         // Schedules the next check from the local clock: a laps of 60000 puts it one minute after
         // this call.
         _nextCheckUpdate = DateTime.Now.AddMilliseconds(_interval);
      }

      /// <summary>
      /// Retourne l'etat actuel du service de monitoring
      /// </summary>
      /// <param name="state">Etat</param>
      /// <param name="message">Message associé si différent de Normal</param>
      public void GetStatus(out State state, out string message, out Repeat repeat)
      {
         state = _status;
         message = _statusMessage;
         repeat = _repeat;
      }

      /// <summary>
      /// Stocke l'état du service
      /// </summary>
      /// <param name="state">Normal si service opérationel</param>
      /// <param name="message">Message associé à la cause d'une erreur</param>
      public void SetStatus(State state, string message = "", Repeat repeat = Repeat.Once)
      {
         _status = state;
         _statusMessage = message;
         _repeat = repeat;
      }

      public AutorisationPoste GetAutorisationPoste()
      {
         return _autorisationPoste;
      }

      public List<BlockLog> GetBlockLogs()
      {
         return _blockLog;
      }

      public void SetAutorisationPoste(AutorisationPoste autorisationPoste, bool force = false)
      {
         // The non-forced path rebuilds the rights from scratch, keeping only software ids present
         // in _authorizedLogsClient, so SetAuthorizedLogsClient needs to run first or every right
         // is dropped.
         if (!force)
         {
            var autorisation = new AutorisationPoste();
            // Users are visited in key order; the case-insensitive ToDictionary throws
            // ArgumentException when two names differ only in case, and the whole call fails
            // before anything is stored.
            foreach (var user in autorisationPoste.Users.OrderBy(kp => kp.Key).ToDictionary(kp => kp.Key, kp => kp.Value, StringComparer.OrdinalIgnoreCase).Keys)
            {
               autorisation.Users.Add(user, new AutorisationPosteUser());
               foreach (var id in autorisationPoste.Users[user].DroitLogiciels.OrderBy(i => i))
               {
                  // Ids are taken in ascending order and a duplicate right is kept once. Example:
                  // authorized [1,2], user rights [3,1,1] give [1], since 3 is not authorized.
                  if (_authorizedLogsClient.Contains(id) && !autorisation.Users[user].DroitLogiciels.Contains(id))
                  {
                     autorisation.Users[user].DroitLogiciels.Add(id);
                     // SingleOrDefault throws when the catalogue holds two entries with this id;
                     // an id unknown to the catalogue adds no modules.
                     var log = _update.Logiciels.Logs.SingleOrDefault(l => l.Id == id);
                     if (log != null)
                     {
                        // Module ids are added without checking them against
                        // _authorizedLogsClient. Continuing the example, if software 1 has module
                        // 10 the user ends with [1,10].
                        foreach (var module in log.Config.Appli.Modules.List)
                        {
                           if (!autorisation.Users[user].DroitLogiciels.Contains(module.Id))
                           {
                              autorisation.Users[user].DroitLogiciels.Add(module.Id);
                           }
                        }
                        // Status info is carried over only once an authorized id matches a
                        // catalogue entry; otherwise the user keeps the empty list from the
                        // constructor.
                        autorisation.Users[user].InfoStatus = autorisationPoste.Users[user].InfoStatus;
                     }
                  }
               }
            }
            _autorisationPoste = autorisation;
         }
         else
         {
            _autorisationPoste = autorisationPoste;
         }
         // Both paths persist the stored rights as JSON in the local machine registry, creating
         // the key when absent; the registry write needs matching rights for the service account,
         // and an exception there leaves the new rights in memory.
         var hklm = Registry.LocalMachine;
         var subkey = hklm.OpenSubKey(@"SOFTWARE\Ixroro\Plateforme", true);
         if (subkey == null) subkey = hklm.CreateSubKey(@"SOFTWARE\Ixroro\Plateforme");
         subkey.SetValue("AutorisationPosteObject", _srlz.Serialize(_autorisationPoste));
         subkey.Close();
      }

      public void SetBlockLogs(List<BlockLog> blockLog)
      {
         // The list is stored before the registry write, so a failed write still leaves it in
         // memory.
         _blockLog = blockLog;
         var hklm = Registry.LocalMachine;
         var subkey = hklm.OpenSubKey(@"SOFTWARE\Ixroro\Plateforme", true);
         if (subkey == null) subkey = hklm.CreateSubKey(@"SOFTWARE\Ixroro\Plateforme");
         subkey.SetValue("AppBlockWithReason", _srlz.Serialize(blockLog));
         subkey.Close();
      }

      public string GetUsersGroup()
      {
         return _usersGroup;
      }

      public void SetUsersGroup(string usersGroup)
      {
         var hklm = Registry.LocalMachine;
         var subkey = hklm.OpenSubKey(@"SOFTWARE\Ixroro\Plateforme", true);
         if (subkey == null) subkey = hklm.CreateSubKey(@"SOFTWARE\Ixroro\Plateforme");
         // Here the registry is written first, so if the write throws, the in-memory group keeps
         // its previous value.
         subkey.SetValue("UsersGroup", usersGroup);
         subkey.Close();
         _usersGroup = usersGroup;
      }

      public List<int> GetAuthorizedLogsClient()
      {
         return _authorizedLogsClient;
      }

      public void SetAuthorizedLogsClient(List<int> authorizedLogsClient)
      {
         // Builds the list in ascending order, each id followed by its module ids from the
         // catalogue. Example: input [5,2], where software 2 has module 7 and 5 has none, gives
         // [2,7,5].
         var lstId = new List<int>();
         foreach (var id in authorizedLogsClient.OrderBy(i => i))
         {
            lstId.Add(id);
            // Module expansion depends on the catalogue set last through SetUpdate; ids it does
            // not know are kept without modules, and duplicate catalogue ids make SingleOrDefault
            // throw.
            var log = _update.Logiciels.Logs.SingleOrDefault(l => l.Id == id);
            if (log != null)
            {
               foreach (var module in log.Config.Appli.Modules.List)
               {
                  // A module already in the input list is skipped here because the outer loop adds
                  // it on its own turn.
                  if (!authorizedLogsClient.Contains(module.Id))
                  {
                     lstId.Add(module.Id);
                  }
               }
            }
         }
         _authorizedLogsClient = lstId;
      }

      /// <summary>
      /// Lance la télémaintenance (tvnserver) vers l'hôte d'assistance
      /// </summary>
      /// <param name="port">Port d'écoute de la télémaintenance</param>
      public void LanceTelemaintenance(int port)
      {
         // Nothing is logged for a port below 5600 or a missing executable; the call just returns.
         if (port < 5600) return;
         if (!System.IO.File.Exists("c:\\outils\\tvnserver.exe")) return;

         // When the service is not registered, the executable is run to install it silently,
         // waiting up to five seconds; a failure is logged and stops the call.
         var TVNService = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "tvnserver");
         if (TVNService == null)
         {
            try
            {
               var si = new System.Diagnostics.ProcessStartInfo(@"c:\outils\tvnserver.exe", "-install -silent");
               var p = new System.Diagnostics.Process { StartInfo = si };
               p.Start();
               p.WaitForExit(5000);
            }
            catch (Exception ex)
            {
               Logger.Error("LanceTelemaintenance", "Impossible d'installer le service de télémaintenance.");
               Logger.Error("LanceTelemaintenance", ex);
               return;
            }
         }
         try
         {
            // A new controller is opened by name so the status reflects an installation done just
            // above.
            TVNService = new ServiceController("tvnserver");
            switch (TVNService.Status)
            {
               case ServiceControllerStatus.Stopped:
                  TVNService.Start();
                  // A stopped service gets five seconds to reach Running; a timeout throws and
                  // lands in the catch below. Other statuses are left as they are.
                  TVNService.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 5));
                  break;
               case ServiceControllerStatus.Running:
                  break;
               default:
                  break;
            }
            // The target host comes from the update catalogue and must parse as a DNS name or IP
            // address before it is put on the command line.
            var host = _update.Assistances.Host;
            if (Uri.CheckHostName(host) == UriHostNameType.Unknown)
            {
               Logger.Error("LanceTelemaintenance", "Hôte de télémaintenance invalide.");
               return;
            }
            // With port 5900 the argument ends with host:5900; the process is started without
            // waiting for it to exit.
            var si = new System.Diagnostics.ProcessStartInfo(@"c:\outils\tvnserver.exe", "-controlservice -connect " + host + ":" + port.ToString());
            var p = new System.Diagnostics.Process { StartInfo = si };
            p.Start();
         }
         catch (Exception ex)
         {
            Logger.Error("LanceTelemaintenance", "Impossible de connecter la télémaintenance.");
            Logger.Error("LanceTelemaintenance", ex);
            return;
         }
      }

      /// <summary>
      /// Evènement WCF
      /// </summary>
      public event EventHandler FireClearLog;

      /// <summary>
      /// Demande l'effacement des logs
      /// </summary>
      public void ClearLog()
      {
         // No event data is passed; the host handler decides what clearing means.
         FireClearLog(this, null);
      }

      /// <summary>
      /// Evènement WCF
      /// </summary>
      public event EventHandler FireResetLog;

      public void ResetLog(int idLog, string nomLog)
      {
         // The id and name reach the host's handler through ResetLogEventArgs, the only data it
         // receives.
         var eventArgs = new ResetLogEventArgs { IdLog = idLog, NomLog = nomLog };
         FireResetLog(this, eventArgs);
      }

      /// <summary>
      /// Créer une sauvegarde du log
      /// </summary>
      /// <param name="idLog">Id du log à sauvegarder</param>
      /// <param name="lecteurData">Lettre de lecteur des données (C: ou D: ou etc...)</param>
      public void BackupLogiciel(int idLog, string lecteurData)
      {
         // Each failed precondition returns silently: invalid id, empty drive, no catalogue,
         // unknown software, or no data folders configured.
         if (idLog < 1) return;
         if (string.IsNullOrEmpty(lecteurData)) return;

         if (_update == null) return;

         var log = _update.Logiciels.Logs.FirstOrDefault(l => l.Id == idLog);
         if (log == null) return;

         if (log.Config.Appli.Donnees == null) return;

         if (log.Config.Appli.Donnees.Datas == null) return;
         if (log.Config.Appli.Donnees.Datas.Count == 0) return;

         var lstDi = new List<DirectoryInfo>();
         foreach (var cdata in log.Config.Appli.Donnees.Datas)
         {
            // Folder paths are the drive string joined directly to each configured path, so a
            // drive of D: and a path starting with a backslash give a rooted path; missing folders
            // are skipped.
            if (Directory.Exists(lecteurData + cdata.Path)) lstDi.Add(new DirectoryInfo(lecteurData + cdata.Path));
         }
         try
         {
            if (!Directory.Exists(@"c:\ixroro\backup"))
            {
               Directory.CreateDirectory(@"c:\ixroro\backup");
            }
            var di = new DirectoryInfo(@"c:\ixroro\backup");
            var nb = 0;
            foreach (var dataDi in lstDi)
            {
               // The name joins the first executable's file name without extension, the client
               // login and a timestamp; a null client configuration or an empty executable list
               // throws and is logged below.
               var zipFileName = Path.GetFileNameWithoutExtension(log.Config.Appli.Executables[0].Path) + "." + _clientCfg.Login + "." + DateTime.Now.ToString("yyyyMMdd_HHmmss");
               // One folder gives a plain .zip, several give .part1.zip, .part2.zip and so on; the
               // timestamp is re-read each time, so the parts of one backup can carry different
               // seconds.
               if (lstDi.Count == 1) zipFileName += ".zip";
               else
               {
                  nb++;
                  zipFileName += ".part" + nb + ".zip";
               }
               // Archives go to the fixed backup folder and the progress callback discards its
               // reports; an empty folder list creates that folder but no archive.
               Backup.Compress(dataDi, di, zipFileName, (message, percentage) => { });
            }
         }
         catch (Exception ex)
         {
            // Any error stops the remaining archives and is logged with the software name, and the
            // caller gets no failure.
            Logger.Error("BackupLogiciel", ex);
            Logger.Debug("BackupLogiciel", "Erreur lors de la sauvegarde de " + log.Config.Appli.Name + ".");
         }
      }

      #endregion
   }

   /// <summary>
   /// Event data passed to FireResetLog handlers, holding the id and name given to ResetLog.
   /// </summary>
   public class ResetLogEventArgs : EventArgs
   {
      public int IdLog { get; set; }
      public string NomLog { get; set; }
   }

}

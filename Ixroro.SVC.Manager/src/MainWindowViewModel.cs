/*
 * Runs the view model for a window that monitors and configures a Windows service. A one-second
 * Windows Forms timer rebuilds the state on every tick. It re-reads a log file and a channel file
 * from disk, then asks the service controller whether the service is installed and running. When
 * the service is running, it opens a named-pipe WCF channel and pulls update data, rights, client
 * configuration and blocked logs into bindable properties. Several setters also update derived
 * properties, such as status text, image, progress visibility and countdown maximum. The public
 * methods call through the channel left by the last tick, so they need a tick that found the
 * service running first.
 */
using Ixroro.SVC.Update.XML;
using Ixroro.SVC.WCF;
using Ixroro.WPF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using System.Windows;
using File = Ixroro.SVC.Update.XML.File;
using Timer = System.Windows.Forms.Timer;

namespace Ixroro.SVC.Manager
{
  internal class MainWindowViewModel : BindableBase
  {
    #region Constructeur

    /// <summary>
    /// Because _droitsLocked starts true, DroitsLocked reads false until something sets it to
    /// false.
    /// </summary>
    public MainWindowViewModel()
    {
      //Pour forcer à charger une fois les droits
      _droitsLocked = true;

      //Créer un timer qui se déclenche toutes les secondes
      Tmr = new Timer { Interval = 1000 };
      // The handler is attached before Start so that no tick goes unhandled; the first tick fires
      // about one second after construction.
      Tmr.Tick += Tmr_Tick;
      Tmr.Start();

      //Créer le manager de MAJ
      Update = new Updates();
      // The field is set directly, not through UpdateList, so MAJMaximum keeps its default of 100
      // until the first tick assigns a list.
      _updateList = new List<File>();

      //Créer le tableau de logs
      FullLog = new ObservableCollection<LoggerItem>();
    }

    #endregion Constructeur

    #region Commun

    public Timer Tmr;
    /// <summary>
    /// Holds the channel created by the most recent tick that found the service running, and is
    /// null before that.
    /// </summary>
    public IIxroroWCF Serv;
    public Updates Update;

    public const string SERVICENAME = "IxroRo";

    #region Logiciels

    /// <summary>
    /// Cleared and refilled from the log file on every tick, so it mirrors the file's current
    /// contents.
    /// </summary>
    public ObservableCollection<LoggerItem> FullLog { get; set; } //List of log values!

    #endregion Logiciels

    #region Service

    // ReSharper disable once InconsistentNaming
    public string ImgSrcServiceRunning => _imgSrcServiceRunning;

    /// <summary>
    /// One write sets four backing fields together, so NotIsServiceRunning, StringIsRunning and
    /// ImgSrcServiceRunning always follow the flag.
    /// </summary>
    public bool IsServiceRunning
    {
      set
      {
        SetProperty(value, ref _isRunning);
        SetProperty(!value, ref _notIsRunning, "NotIsServiceRunning");

        if (value)
        {
          SetProperty("Démarré", ref _stringIsRunning, "StringIsRunning");
          SetProperty("Resources/Images/running.png", ref _imgSrcServiceRunning, "ImgSrcServiceRunning");
        }//Serveur démarré
        else
        {
          SetProperty("Arrêté", ref _stringIsRunning, "StringIsRunning");
          SetProperty("Resources/Images/notrunning.png", ref _imgSrcServiceRunning, "ImgSrcServiceRunning");
        }//Serveur arrêté
      }
      get => _isRunning;
    }//Flag stockage service démarré/arrêté

    private bool _isRunning;

    public bool NotIsServiceRunning => _notIsRunning;

    private bool _notIsRunning;

    public string StringIsRunning => _stringIsRunning;

    private string _imgSrcServiceRunning = "Resources/Images/notrunning.png";
    private string _stringIsRunning = "Démarré";

    #endregion Service

    #region Génériques

    public string DateFinContrat
    {
      set => SetProperty(value, ref _dateFinContrat);
      get => _dateFinContrat;
    }

    private string _dateFinContrat;

    public AutorisationPoste Droits
    {
      set => SetProperty(value, ref _droits);
      get => _droits;
    }//Récupérer les droits sur ce poste

    private AutorisationPoste _droits;

    public bool DroitsAvailable
    {
      set => SetProperty(value, ref _droitsAvailable);
      get => _droitsAvailable;
    }//Permettre d'afficher le panneau de configuration des droits sur ce poste

    private bool _droitsAvailable;

    /// <summary>
    /// The getter returns the inverse of the field: writing true makes the property read false, and
    /// writing false makes it read true.
    /// </summary>
    public bool DroitsLocked
    {
      get => _droitsLocked == false;

      set => SetProperty(value, ref _droitsLocked);
    }//Forcer à charger une fois les droits au début

    private bool _droitsLocked;

    public string IdClient
    {
      set => SetProperty(value, ref _idClient);
      get => _idClient;
    }

    private string _idClient;

    public bool IsServerOS => OSInfo.IsWindowsServer();

    public bool IsServiceInstalled
    {
      set
      {
        // The status text is rewritten only when the flag really changes. Both fields start in the
        // not-installed state, so they stay consistent from the start.
        if (SetProperty(value, ref _isServiceInstalled))
        {
          SetProperty(value ? "Installé" : "Non installé", ref _serviceStatus, "ServiceStatus");
        }
      }
      get => _isServiceInstalled;
    }//Flag stockage service installé/non-installé

    private bool _isServiceInstalled;

    public DateTime NextCheckUpdate
    {
      set => SetProperty(value, ref _nextCheckUpdate);
      get => _nextCheckUpdate;
    }//Date de prochaine vérification de MAJ

    private DateTime _nextCheckUpdate;

    public List<string> OSADGroups => OSInfo.GetADGroups();

    public string OSArch => OSInfo.Is64BitOS ? "x64" : "x86";

    public string OSName => OSInfo.OSName;

    public string OSUsername => OSInfo.UserName;

    public string PasswordClient
    {
      set => SetProperty(value, ref _passwordClient);
      get => _passwordClient;
    }

    private string _passwordClient;

    public string ServiceStatus => _serviceStatus;

    public int TempRestant
    {
      // Stores the negated value. The tick passes now minus the next check time, which is negative
      // while the check lies ahead; for a check 90 s away, it passes -90 and 90 is stored.
      set => SetProperty(-value, ref _tempRestant);
      get => _tempRestant;
    }//Durée restante avant prochaine vérification de MAJ

    private int _tempRestant;

    public int TempRestantMax => _tempRestantMax;

    public int UpdateInterval
    {
      set
      {
        SetProperty(value, ref _updateInterval);
        // Integer division turns milliseconds into seconds: 600000 gives 600, and any value under
        // 1000 gives 0.
        var secInterval = _updateInterval / 1000;
        SetProperty(secInterval, ref _tempRestantMax, "TempRestantMax");
      }
      get => _updateInterval;
    }//Durée entre deux vérification des MAJ

    private int _tempRestantMax;

    public string UsersGroup
    {
      set => SetProperty(value, ref _usersGroup);
      get => _usersGroup;
    }

    private string _usersGroup;

    public bool IsBetaChan
    {
      set => SetProperty(value, ref _isBetaChan);
      get => _isBetaChan;
    }

    private bool _isBetaChan;



    #endregion Génériques

    #region MAJ

    public string MAJFilename => _majFileName;

    public int MAJMaximum => _majMaximum;

    public int MAJProgress
    {
      set
      {
        // The value is a 1-based position in _updateList, and 0 hides the panel. For example,
        // progress 3 shows _updateList[2].Name. The value must not exceed the list count.
        SetProperty(value, ref _majProgress);

        SetProperty(Visibility.Hidden, ref _majVisible, "MAJVisible");

        if (_majProgress > 0)
        {
          SetProperty(_updateList[_majProgress - 1].Name, ref _majFileName, "MAJFilename");
          SetProperty(Visibility.Visible, ref _majVisible, "MAJVisible");
        }
      }
      get => _majProgress;
    }

    public Visibility MAJVisible => _majVisible;

    public List<File> UpdateList
    {
      set
      {
        SetProperty(value, ref _updateList);
        // Keeps the progress maximum equal to the number of files in the new list.
        SetProperty(_updateList.Count, ref _majMaximum, "MAJMaximum");
      }
      get => _updateList;
    }

    private string _majFileName;
    private int _majMaximum = 100;
    private int _majProgress;
    private Visibility _majVisible = Visibility.Hidden;
    private List<File> _updateList;

    #endregion MAJ

    #endregion Commun

    #region Evenements

    private void Tmr_Tick(object sender, EventArgs e)
    {
      DroitsAvailable = true;

      // The whole log is reloaded every second rather than appended to.
      FullLog.Clear();

      //Lecture du fichier de log
      if (System.IO.File.Exists(@"c:\euro\upg\_svc.log"))
      {
        // FileShare.ReadWrite lets the file be read while another process still has it open for
        // writing.
        using (Stream file = System.IO.File.Open(@"c:\euro\upg\_svc.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
          using (var reader = new StreamReader(file))
          {
            var sLine = reader.ReadLine();

            while (sLine != null)
            {
              FullLog.Add(new LoggerItem(sLine));
              sLine = reader.ReadLine();
            }
          }
        }
      }

      if (System.IO.File.Exists(@"c:\euro\upg\_svc.chan"))
      {
        using (Stream file = System.IO.File.Open(@"c:\euro\upg\_svc.chan", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
          using (var reader = new StreamReader(file))
          {
            var isBetaChan = false;

            var sLine = reader.ReadLine();

            // Only a first line of exactly "beta" selects the beta channel; any other line, or an
            // empty file, selects false. When the file is missing, the flag is left unchanged.
            if (sLine == "beta")
            {
              isBetaChan = true;
            }

            SetProperty(isBetaChan, ref _isBetaChan, "IsBetaChan");
          }
        }
      }

      //Vérification démarrage du service
      ServiceController sc = null;

      try
      {
        sc = new ServiceController(SERVICENAME);
        IsServiceRunning = sc.Status == ServiceControllerStatus.Running;
        IsServiceInstalled = true;
      }
      catch (Exception ex)
      {
        // A missing service is recognised by its Windows error (1060, ERROR_SERVICE_DOES_NOT_EXIST),
        // whatever the display language.
        if (!(ex.InnerException is System.ComponentModel.Win32Exception win32 && win32.NativeErrorCode == 1060))
        {
          // Any failure other than a missing service is shown as installed but stopped.
          IsServiceRunning = false;
          IsServiceInstalled = true;
        }//Service installé
        else
        {
          IsServiceInstalled = false;
          IsServiceRunning = false;
        }//Service non installé
      }
      finally
      {
        sc?.Dispose();
      }

      // No channel is opened while the service is stopped, so the timer shows no rights and a zero
      // countdown.
      if (!IsServiceRunning)
      {
        DroitsAvailable = false;
        TempRestant = 0;
        return;
      }

      // The int.MaxValue limits lift the binding's default message size cap, so large update lists
      // and rights can be received.
      var netPipe = new NetNamedPipeBinding { MaxBufferSize = int.MaxValue, MaxReceivedMessageSize = int.MaxValue };

      // A new factory and channel are created on every tick; the previous ones are aborted first.
      _pipeFactory?.Abort();
      _pipeFactory = new ChannelFactory<IIxroroWCF>(netPipe, new EndpointAddress(@"net.pipe://localhost/Ixroro/Apps"));

      Serv = _pipeFactory.CreateChannel();

      try
      {
        Update = Serv.GetUpdates();
        // UpdateList is assigned before MAJProgress so that the progress index looks up a name in
        // the fresh list.
        UpdateList = Serv.GetUpdateList();
        MAJProgress = Serv.GetMAJProgress();

        NextCheckUpdate = Serv.GetNextCheckUpdate();

        // DateTime.MinValue is the default DateTime value; when it comes back, the countdown,
        // interval, rights and client data are left as they were on the previous tick.
        if (NextCheckUpdate == DateTime.MinValue) return;

        var ts = DateTime.Now.Subtract(_nextCheckUpdate);

        // Convert.ToInt32 rounds the fractional seconds to the nearest whole number.
        TempRestant = Convert.ToInt32(ts.TotalSeconds);

        UpdateInterval = Serv.GetInterval();

        Droits = Serv.GetAutorisationPoste();

        // DroitsAvailable was set to true at the start of the tick, so rights are shown only when
        // the update data has categories.
        if (Update.Categories == null) DroitsAvailable = false;//Pas de fichier de mise à jour, pas de droit à récupérer

        // Each GetClientConfiguration call is a separate request over the pipe. A null result
        // leaves the client fields and blocked logs as they were.
        if(Serv.GetClientConfiguration() == null) return;

        IdClient = Serv.GetClientConfiguration().Login;

        PasswordClient = Serv.GetClientConfiguration().Password;

        // In a .NET custom format, '/' is the current culture's date separator, so the output
        // follows the machine's culture.
        DateFinContrat = Serv.GetContractDate().ToString("dd/MM/yyyy");

        _blockLogs = Serv.GetBlockLogs();
      }
      catch (CommunicationException)
      {
        // The service stopped or its pipe closed after the status check: as without a running
        // service, rights are hidden and the countdown reads zero.
        DroitsAvailable = false;
        TempRestant = 0;
      }
    }

    #endregion Evenements

    #region Methodes

    /// <summary>
    /// Returns an empty list when the name is null or empty, or when no user entry matches. If more
    /// than one entry has the same key, SingleOrDefault throws. Droits must already have been
    /// loaded by a tick.
    /// </summary>
    public List<int> AuthorizedLogsUser(string username)
    {
      var retList = new List<int>();

      if (string.IsNullOrEmpty(username)) return retList;

      var autorisationPosteUser = Droits.Users.SingleOrDefault(n => n.Key == username).Value;

      // A default key-value pair from SingleOrDefault carries a null Value, which is how an
      // unknown user is detected.
      if (autorisationPosteUser == null) return retList;

      retList = autorisationPosteUser.DroitLogiciels;

      return retList;
    }
    public void SetAutorisationPoste(AutorisationPoste autorisationPoste, bool force = false)
    {
      Serv.SetAutorisationPoste(autorisationPoste, force);
    }
    internal List<int> AuthorizedLogClient()
    {
      return Serv.GetAuthorizedLogsClient();
    }
    public List<BlockLog> GetBlockLogs()
    {
      return _blockLogs;
    }
    public void SetBlockLogs(List<BlockLog> blockLogs)
    {
      // The local copy is replaced before the remote call, so GetBlockLogs returns the new list
      // even if the call throws. The next tick that gets a client configuration overwrites it with
      // the service's list.
      _blockLogs = blockLogs;

      Serv.SetBlockLogs(blockLogs);
    }
    private List<BlockLog> _blockLogs = new List<BlockLog>();

    public void ResetLog(int idLog)
    {
      // Single throws unless exactly one log has this id. The application name is looked up
      // locally and sent with the id.
      var name = Update.Logiciels.Logs.Single(l => l.Id == idLog).Config.Appli.Name;
      Serv.ResetLog(idLog, name);
    }
    #endregion Methodes

    #region WCF
    private ChannelFactory<IIxroroWCF> _pipeFactory;
    #endregion

    #region Update
    /// <summary>
    /// Default of ten minutes in milliseconds. TempRestantMax stays 0 until UpdateInterval is first
    /// assigned.
    /// </summary>
    private int _updateInterval = 600000;
    private string _serviceStatus = "Non installé";
    #endregion
  }
}

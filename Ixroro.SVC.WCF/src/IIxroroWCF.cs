/*
 * Declares the WCF service contract that remote clients call on the monitoring service. It covers
 * client configuration, contract and temporary-access dates, update progress, lists, channel and
 * pending updates, the update check interval, the service status, per-station user rights and
 * blocked software, the users group, the authorized software ids, starting remote maintenance, and
 * requests to clear, reset or back up software logs. Members absent from this interface, such as
 * SetDate or SetUpdate on the implementing class, cannot be reached by remote callers.
 */
using Ixroro.SVC.Update.XML;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Ixroro.SVC.WCF
{
   [ServiceContract]
   public interface IIxroroWCF
   {
      [OperationContract]
      Ixroro.Configuration.Conf.cClient GetClientConfiguration();
      [OperationContract]
      void SetClientConfiguration(Ixroro.Configuration.Conf.cClient clientCfg);

      [OperationContract]
      DateTime GetContractDate();
      [OperationContract]
      DateTime? GetTemporaryAccess();
      [OperationContract]
      bool IsContractValid();
      [OperationContract]
      bool IsContractValidByLog(string username, int logId);
      [OperationContract]
      void SetTemporaryAccess(DateTime dateLimite);

      [OperationContract]
      int GetMAJProgress();
      [OperationContract]
      List<Ixroro.SVC.Update.XML.File> GetUpdateList();

      [OperationContract]
      void ManualUpdate();
      [OperationContract]
      Dictionary<int, string> GetPendingUpdate();
      [OperationContract]
      string GetUpdateChannel();
      [OperationContract]
      Updates GetUpdates();
      [OperationContract]
      void SetPendingUpdate(Dictionary<int, string> pendingUpdate);
      [OperationContract]
      void SetUpdateChannel(string channel);

      [OperationContract]
      int GetInterval();
      [OperationContract]
      DateTime GetNextCheckUpdate();
      [OperationContract]
      void SetInterval(int laps);


      /// <summary>
      /// The state, message and repeat values set here are read back as a unit by GetStatus, each
      /// call replacing all three.
      /// </summary>
      [OperationContract]
      void SetStatus(IxroroWCF.State state, string message = "", IxroroWCF.Repeat repeat = IxroroWCF.Repeat.Once);
      /// <summary>
      /// The three values travel back to the caller as out parameters of the reply rather than as a
      /// return value.
      /// </summary>
      [OperationContract]
      void GetStatus(out IxroroWCF.State state, out string message, out IxroroWCF.Repeat repeat);

      [OperationContract]
      AutorisationPoste GetAutorisationPoste();
      [OperationContract]
      List<BlockLog> GetBlockLogs();
      /// <summary>
      /// When force is false the implementation filters the submitted rights against the authorized
      /// software list before storing and persisting them; when true it stores them unchanged.
      /// </summary>
      [OperationContract]
      void SetAutorisationPoste(AutorisationPoste autorisationPoste, bool force = false);
      [OperationContract]
      void SetBlockLogs(List<BlockLog> blockLogs);

      [OperationContract]
      string GetUsersGroup();
      [OperationContract]
      void SetUsersGroup(string usersGroup);

      [OperationContract]
      List<int> GetAuthorizedLogsClient();
      [OperationContract]
      void SetAuthorizedLogsClient(List<int> authorizedLogsClient);

      /// <summary>
      /// The implementation ignores ports below 5600.
      /// </summary>
      [OperationContract]
      void LanceTelemaintenance(int port);

      [OperationContract]
      void ClearLog();

      /// <summary>
      /// Raises an event carrying both arguments to whatever the host has subscribed; the service
      /// itself does not touch the log.
      /// </summary>
      [OperationContract]
      void ResetLog(int idLog, string nomLog);

      [OperationContract]
      void BackupLogiciel(int idLog, string lecteurData);
   }
}

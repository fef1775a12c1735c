/*
 * Decides whether the calling process may run by asking a local WCF service over a named pipe. The
 * constructor opens an append-mode trace log, reads the current process name and its owner's user
 * name through WMI, and creates the channel. check then asks the service whether the contract is
 * valid, loads the update XML, maps the process name to a log id, and asks the service about that
 * user and id. Any exception in check yields false. Construction must come before check, which
 * closes the trace file on every path; getDateExpire needs only the channel.
 */
#region

using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ixroro.SVC.WCF;
using System.ServiceModel;
using System.Management;
using Ixroro.SVC.XML;
using System.Web.Script.Serialization;

#endregion

namespace Ixroro.Secure
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Secure
    {
        #region Variables

        private string _exeName;
        private FileStream _fs;
        private TextWriterTraceListener _listener;
        private string _username;

        ChannelFactory<IIxroroWCF> pipeFactory;
        IIxroroWCF serv;

        #endregion

        #region Constructors

        public Secure()
        {
            _fs = new FileStream(@"c:\euro\Ixroro.Secure.log", FileMode.Append, FileAccess.Write, FileShare.Write);
            _listener = new TextWriterTraceListener(_fs);
            Trace.Listeners.Add(_listener);
            Trace.AutoFlush = true;

            // ProcessName has no extension, which matches how GetLogIdByAppliExe strips ".exe"
            // before comparing.
            int processId = System.Diagnostics.Process.GetCurrentProcess().Id;
            _exeName = System.Diagnostics.Process.GetProcessById(processId).ProcessName;
            _username = GetProcessOwner(processId).ToLower();
            Trace.TraceInformation("Processus Id :" + processId.ToString());
            Trace.TraceInformation("Logiciel Appelant : " + _exeName);
            if (_username.Contains("\\")) 
            { 
              _username = _username.Split('\\')[1]; 
            }
            Trace.TraceInformation("User appelant : " + _username);

            // If this throws, serv stays null; later calls on it throw and are caught by check
            // (false) and getDateExpire (fallback date).
            try
            {
                pipeFactory = null;
                serv = null;
                var binding = new NetNamedPipeBinding();
                // Both limits are int.MaxValue, so large replies from the service are not rejected
                // for size.
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = 2147483647;
                pipeFactory = new ChannelFactory<IIxroroWCF>(binding,new EndpointAddress("net.pipe://localhost/Ixroro/Apps"));
                serv = pipeFactory.CreateChannel();
            }
            catch
            {
                Trace.TraceError("Connexion au service IxroRo impossible.");
                return;
            }

            Trace.Flush();
        }

        #endregion
        
        #region Methods

        /// <summary>
        /// Returns true without any user check for exempt executables (-1), false when no .exe
        /// entry matched (0), and otherwise the service's answer for this user and log id.
        /// </summary>
        public bool check()
        {
            try
            {
                if (!serv.IsContractValid())
                {
                    return false;
                }

                Updates upd = GetUpdates();
                if (upd == null)
                {
                    return false;
                }

                int logId = GetLogIdByAppliExe(upd, _exeName);
                if (logId == -1)
                {
                    return true;
                }
                else if (logId == 0)
                {
                    return false;
                }
                else
                {
                    Trace.Flush();
                    return CheckUserRights(_username, logId);
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // Runs on every path: the listener is removed with its stream, so nothing is written
                // to the file after the first call, and a later instance's traces do not reach it.
                Trace.Listeners.Remove(_listener);
                _fs.Close();
                _fs.Dispose();
            }
        }

        /// <summary>
        /// Uses the current culture's short date pattern; on any exception, including a null
        /// channel, returns the fixed fallback string.
        /// </summary>
        public string getDateExpire()
        {
            try
            {
                DateTime dtContract = serv.GetContractDate();
                return dtContract.ToShortDateString();
            }
            catch
            {
                return "01/01/1901";
            }
        }

        private static string GetProcessOwner(int processId)
        {
            var query = "Select * From Win32_Process Where ProcessID = " + processId;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection processList = searcher.Get();

            foreach (ManagementObject obj in processList)
            {
                string[] argList = new string[] { string.Empty, string.Empty };
                int returnVal = Convert.ToInt32(obj.InvokeMethod("GetOwner", argList));
                if (returnVal == 0)
                {
                    return argList[1] + "\\" + argList[0];
                }
            }

            return "NO OWNER";
        }

        /// <summary>
        /// Blank names and ids below 1 are rejected before the service call.
        /// </summary>
        private bool CheckUserRights(string username, int logId)
        {
            if (string.IsNullOrWhiteSpace(username))
            {
                return false;
            }

            if (logId < 1)
            {
                return false;
            }
            
            return serv.IsContractValidByLog(username, logId);
        }
        /// <summary>
        /// Returns -1 for exempt names, 0 for null input or no match, else the logid of the first
        /// .exe whose name without extension equals exeName, ignoring case; e.g. "Compta" matches
        /// "COMPTA.EXE".
        /// </summary>
        private int GetLogIdByAppliExe(Updates upd, string exeName)
        {
            if (upd == null)
            {
                return 0;
            }

            if (string.IsNullOrWhiteSpace(exeName))
            {
                return 0;
            }

            List<string> controls = new List<string>();
            controls.Add("vb6");
            controls.Add("prelevt");
            if (controls.Contains(exeName.ToLower()))
            {
                return -1;
            }

            int logId = 0;
            try
            {
                // A null Logiciels, Logs, Files, File list or Name throws here; the catch logs the
                // name and the current logId is returned.
                foreach (Log log in upd.Logiciels.Logs)
                {
                    foreach (SVC.XML.File file in log.Files.File.Where(f => f.Name.ToLower().EndsWith(@".exe")))
                    {
                        if (Path.GetFileNameWithoutExtension(file.Name).ToLower() == exeName.ToLower())
                        {
                            logId = file.LogId;
                            break;
                        }
                    }
                    // The inner break leaves only the file loop; this stops the outer loop once a
                    // positive id is found, so a match with logid 0 or below keeps searching.
                    if (logId > 0)
                    {
                        break;
                    }
                }
            }
            catch
            {
                Trace.TraceError("Logiciel introuvable (" + exeName + ")");
            }
            return logId;
        }

        /// <summary>
        /// Selects update&lt;suffix&gt;.xml, taking the suffix from the first line of _svc.chan, or
        /// loads update.xml when that file is absent; on failure it logs and returns the empty
        /// Updates created first, never null.
        /// </summary>
        private Updates GetUpdates()
        {
            Updates upd = new Updates();

            string _old = "";
            // This read sits outside the try, so an error reading _svc.chan propagates to check,
            // which returns false.
            if (System.IO.File.Exists(Updates.UPGDIR + "_svc.chan"))
            {
                using (StreamReader sr = new StreamReader(Updates.UPGDIR + "_svc.chan"))
                {
                    _old = sr.ReadLine();
                }
            }

            try
            {
                JavaScriptSerializer js = new JavaScriptSerializer();
                XmlDocument doc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities.
                doc.XmlResolver = null;
                doc.Load(Updates.UPGDIR + "update" + _old + ".xml");
                Object oOut;
                XMLNodeToObject(doc.SelectSingleNode("/update"), typeof(Updates), out oOut);
                upd = (Updates)oOut;
            }
            catch
            {
                Trace.Write(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Erreur de lecture du fichier update" + _old + ".xml");
            }

            return upd;
        }

        /// <summary>
        /// The node must be the root element expected by ObjectType, here /update for Updates, or
        /// Deserialize throws; a missing node raises ArgumentNullException, which GetUpdates
        /// catches.
        /// </summary>
        public static void XMLNodeToObject(XmlNode xNode, Type ObjectType, out Object objectOut)
        {
            if (xNode == null)
            {
                throw new ArgumentNullException("Node null");
            }

            XmlSerializer xSer = new XmlSerializer(ObjectType);
            XmlNodeReader xNodeRead = new XmlNodeReader(xNode);
            objectOut = xSer.Deserialize(xNodeRead);
        }

        #endregion
    }
}

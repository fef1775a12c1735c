/*
 * Runs the update service against a local web server started from stubs/webserver.py, which serves
 * update.xml and the 01etatcivil.7z archive copied from tests/Data. The constructor copies those
 * files under a folder named after the update host and writes the client config. It then starts
 * the server on a free port, waits until the port accepts connections and routes WebRequest's
 * default proxy through it. Dispose restores the proxy and kills the server. The tests cover
 * installing authorised software, waiting while the program runs, a refused contract, restoring
 * rights, and starting under mono-service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ixroro.SVC;
using Ixroro.SVC.Update.XML;
using Ixroro.SVC.WCF;
using Xunit;
using File = System.IO.File;

namespace Ixroro.Tests
{
    /// <summary>
    /// The service against the web stand-in of stubs/, which serves the update files of tests/Data
    /// and refuses the contract.
    /// </summary>
    public class SvcTests : WorkFolder
    {
        private readonly Process _server;
        private readonly int _port;
        /// <summary>
        /// Captured before the constructor replaces the default proxy, so Dispose can restore it.
        /// </summary>
        private readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;

        public SvcTests()
        {
            var root = Path.Combine(Dir, "server");
            // The folder name matches the update host that the service's requests name.
            Directory.CreateDirectory(Path.Combine(root, "updates.example"));
            foreach (var name in new[] { "update.xml", "01etatcivil.7z" })
                File.Copy(UpdateTests.DataFile(name), Path.Combine(root, "updates.example", name));
            File.WriteAllText(@"c:\euro\client.xml", ConfTests.ClientXml);

            _port = FreePort();
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "webserver.py");
            // Standard error is redirected and drained by an empty handler, so the server is never
            // blocked on a full pipe.
            _server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.GetFullPath(script) + "\" " + _port + " \"" + root + "\"") { UseShellExecute = false, RedirectStandardError = true });
            _server.ErrorDataReceived += (s, e) => { };
            _server.BeginErrorReadLine();
            // Polls up to 100 times at 100 ms, about ten seconds, until the port accepts a
            // connection. If it never does, the loop ends without an error.
            for (var i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", _port).Close(); break; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            // From here on, every request that uses the default proxy goes to the local server,
            // whatever host it names.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + _port);
        }

        public override void Dispose()
        {
            WebRequest.DefaultWebProxy = _proxy;
            _server.Kill();
            base.Dispose();
        }

        private static svc LoadedService()
        {
            // The download folder is created before the manifest is fetched into it.
            Directory.CreateDirectory(Updates.UPGDIR);
            var service = new svc();
            var baseUrl = service.BaseUrl();
            // No channel file is written, so BaseUrl is expected to be the default UPGURL.
            Assert.Equal(Updates.UPGURL, baseUrl);
            service.DownloadManifest(baseUrl);
            return service;
        }

        [Fact]
        public void AuthorizedSoftwareIsDownloadedAndInstalled()
        {
            var service = LoadedService();
            Assert.Equal("Etat civil", service.Wcf.GetUpdates().Logiciels.Logs[0].Config.Appli.Name);
            Assert.True(File.Exists(@"c:\euro\upg\update.xml"));

            // With no authorised program, the check installs nothing.
            service.InstallFiles(Updates.UPGURL);
            Assert.Empty(service.Wcf.GetUpdateList());

            // Only a test's own call authorizes software: the stand-in refuses the contract.
            service.Wcf.SetAuthorizedLogsClient(new List<int> { 1 });
            // Once program 1 is authorised, its archive is downloaded, unpacked into its install
            // folder and kept in upg with the expected MD5. Progress reaches 1 and nothing is left
            // pending.
            service.InstallFiles(Updates.UPGURL);
            Assert.Equal("01etatcivil.7z", service.Wcf.GetUpdateList().Single().Url);
            Assert.Equal(1, service.Wcf.GetMAJProgress());
            Assert.Equal("ETAT CIVIL 2026\n", File.ReadAllText(Path.Combine(@"C:\app-euro\etatcivil", "etatcivil.exe")));
            Assert.Equal("EED8FCB20A3FE85CC456F84B2E4C1247", Utils.GetMD5(new FileInfo(@"c:\euro\upg\01etatcivil.7z")));
            Assert.Empty(service.Wcf.GetPendingUpdate());

            // A second check finds the program up to date and lists nothing.
            service.InstallFiles(Updates.UPGURL);
            Assert.Empty(service.Wcf.GetUpdateList());

            // A reset deletes the confirmed copy; the check that follows installs it again.
            File.Delete(Path.Combine(@"C:\app-euro\etatcivil", "etatcivil.exe"));
            service.Wcf.ResetLog(1, "Etat civil");
            // ResetLog starts a check in the background. The loop waits up to ten seconds for the
            // next check time to be set, which the test takes as the end of that check.
            for (var i = 0; i < 100 && service.Wcf.GetNextCheckUpdate() == default(DateTime); i++) Thread.Sleep(100);
            Assert.Equal("01etatcivil.7z", service.Wcf.GetUpdateList().Single().Url);
            Assert.True(File.Exists(Path.Combine(@"C:\app-euro\etatcivil", "etatcivil.exe")));
        }

        [Fact]
        public void UpdateWaitsWhileTheSoftwareRuns()
        {
            var service = LoadedService();
            service.Wcf.SetAuthorizedLogsClient(new List<int> { 1 });
            // A copy of /bin/sleep named etatcivil keeps a process of that name running for 60
            // seconds during the install.
            File.Copy("/bin/sleep", Path.Combine(Dir, "etatcivil"));
            using (var program = Process.Start(Path.Combine(Dir, "etatcivil"), "60"))
            {
                try
                {
                    service.InstallFiles(Updates.UPGURL);
                }
                finally
                {
                    // Killed in finally, so a failing install does not leave the process running
                    // for a minute.
                    program.Kill();
                }
            }
            // The update is postponed: program 1 is listed as pending, and the archive stays in
            // upg\tmp. Nothing reaches upg or the install folder.
            Assert.Equal("Etat civil", service.Wcf.GetPendingUpdate()[1]);
            Assert.True(File.Exists(@"c:\euro\upg\tmp\01etatcivil.7z"));
            Assert.False(File.Exists(@"c:\euro\upg\01etatcivil.7z"));
            Assert.False(Directory.Exists(@"C:\app-euro\etatcivil"));
        }

        [Fact]
        public void RefusedContractLeavesTheLicenceInvalid()
        {
            Logger.Init(Path.Combine(Dir, "svc.log"));
            // A channel file naming beta makes the service use the updatesbeta host and save the
            // manifest as updatebeta.xml.
            File.WriteAllText(@"c:\euro\upg\_svc.chan", "beta\n");
            Directory.CreateDirectory(Path.Combine(Dir, "server", "updatesbeta.example"));
            File.Copy(UpdateTests.DataFile("update.xml"), Path.Combine(Dir, "server", "updatesbeta.example", "update.xml"));
            var service = new svc();
            service.Wcf.SetDate(DateTime.MinValue, DateTime.Now);
            service.Check();

            // The server refuses the contract, so the licence stays invalid. The status is an
            // error with Repeat.Always, progress is 0 and the next check is more than a minute
            // ahead. The manifest and client configuration are still loaded.
            Assert.False(service.Wcf.IsContractValid());
            Assert.Equal("beta", service.Wcf.GetUpdateChannel());
            Assert.True(File.Exists(@"c:\euro\upg\updatebeta.xml"));
            Assert.Equal("mairie35", service.Wcf.GetClientConfiguration().Login);
            IxroroWCF.State state;
            string message;
            IxroroWCF.Repeat repeat;
            service.Wcf.GetStatus(out state, out message, out repeat);
            Assert.Equal(IxroroWCF.State.Error, state);
            Assert.Equal(IxroroWCF.Repeat.Always, repeat);
            Assert.Equal(0, service.Wcf.GetMAJProgress());
            Assert.True(service.Wcf.GetNextCheckUpdate() > DateTime.Now.AddMinutes(1));
            Assert.Contains("Contrat refusé", string.Join("\n", ReadLines(Path.Combine(Dir, "svc.log"))));
        }

        [Fact]
        public void ServiceRestoresTheRightsFromTheRegistry()
        {
            // Rights, blocks and the users group set through one IxroroWCF instance are expected
            // back in a new service after RestoreRegistry.
            var before = new IxroroWCF();
            before.SetAutorisationPoste(WcfTests.Rights("jdoe", 1, 3), true);
            before.SetBlockLogs(new List<BlockLog> { new BlockLog(2, Reason.Maintenance) });
            before.SetUsersGroup("Utilisateurs");

            var service = new svc();
            service.RestoreRegistry();
            Assert.Equal(new[] { 1, 3 }, service.Wcf.GetAutorisationPoste().Users["jdoe"].DroitLogiciels);
            Assert.Equal(Reason.Maintenance, service.Wcf.GetBlockLogs().Single(b => b.Id == 2).Motif);
            Assert.Equal("Utilisateurs", service.Wcf.GetUsersGroup());
        }

        [Fact]
        public void ServiceStartsUnderMonoService()
        {
            // Runs the built service under mono-service with -debug. Its working folder is Dir and
            // its lock file holds the process id; http_proxy points it at the local server.
            var start = new ProcessStartInfo("mono-service", "-d:\"" + Dir + "\" -l:\"" + Dir + "/svc.lock\" \"" + UpdaterTests.Built("Ixroro.SVC", "Ixroro.SVC.exe") + "\" -debug")
            { WorkingDirectory = Dir, UseShellExecute = false };
            start.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + _port;
            // mono-service returns once the service runs in the background. The loop then polls
            // the service log for up to 30 seconds until the check ends.
            Process.Start(start).WaitForExit();
            var log = "";
            for (var i = 0; i < 300 && !log.Contains("Vérification terminée"); i++)
            {
                Thread.Sleep(100);
                if (File.Exists(@"c:\euro\upg\_svc.log")) log = string.Join("\n", ReadLines(@"c:\euro\upg\_svc.log"));
            }
            // The service is stopped through the process id in the lock file before the
            // assertions, so it never outlives the test.
            Process.Start("kill", File.ReadAllText("svc.lock").Trim()).WaitForExit();
            Assert.Contains("Démarrage du service IxroRo", log);
            Assert.Contains("DEBG\t[svc.DownloadManifest]\thttp://updates.example/update.xml", log);
            Assert.Contains("Contrat refusé", log);
            Assert.True(File.Exists(@"c:\euro\upg\update.xml"));
        }
    }
}

/*
 * Exercises the IxroroWCF service object directly, without hosting it. xUnit builds a new
 * test-class instance per test, so each test gets its own service loaded with the shared update
 * manifest. The tests cover: how authorized software pulls in its modules; how per-user rights are
 * filtered or forced and saved to the registry; contract validity; interval and status storage;
 * zipping a software's data folder; and the events that requests raise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Ixroro.Configuration;
using Ixroro.SVC.WCF;
using Microsoft.Win32;
using Xunit;

namespace Ixroro.Tests
{
    public class WcfTests : WorkFolder
    {
        private readonly IxroroWCF _wcf = new IxroroWCF();

        public WcfTests()
        {
            _wcf.SetUpdate(UpdateTests.LoadManifest());
        }

        /// <summary>
        /// Builds rights for one user, keeping the given software ids in their order, with
        /// InfoStatus fixed to [5].
        /// </summary>
        internal static AutorisationPoste Rights(string user, params int[] ids)
        {
            var rights = new AutorisationPoste();
            rights.Users.Add(user, new AutorisationPosteUser { DroitLogiciels = ids.ToList(), InfoStatus = new List<int> { 5 } });
            return rights;
        }

        [Fact]
        public void AuthorizedSoftwareAddsItsModules()
        {
            _wcf.SetAuthorizedLogsClient(new List<int> { 2, 1 });
            // Software 1 brings in its module 3 from the manifest right after itself. Input [2, 1]
            // becomes [1, 3, 2].
            Assert.Equal(new[] { 1, 3, 2 }, _wcf.GetAuthorizedLogsClient());
            _wcf.SetAuthorizedLogsClient(new List<int> { 1, 3 });
            // Listing module 3 explicitly does not duplicate it.
            Assert.Equal(new[] { 1, 3 }, _wcf.GetAuthorizedLogsClient());
        }

        [Fact]
        public void RightsKeepOnlyAuthorizedSoftwareUnlessForcedAndPersist()
        {
            _wcf.SetAuthorizedLogsClient(new List<int> { 1 });
            _wcf.SetAutorisationPoste(Rights("jdoe", 2, 1, 9));
            var user = _wcf.GetAutorisationPoste().Users["jdoe"];
            // With only software 1 and its module authorized, the requested 2, 1, 9 become [1, 3].
            // Unauthorized ids are dropped and InfoStatus is left untouched.
            Assert.Equal(new[] { 1, 3 }, user.DroitLogiciels);
            Assert.Equal(new[] { 5 }, user.InfoStatus);

            // Passing true keeps the requested ids as given, even ones that are not authorized.
            // The rights are also stored as JSON under HKLM SOFTWARE\Ixroro\Plateforme.
            _wcf.SetAutorisationPoste(Rights("asmith", 2, 9), true);
            Assert.Equal(new[] { 2, 9 }, _wcf.GetAutorisationPoste().Users["asmith"].DroitLogiciels);
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ixroro\Plateforme"))
            {
                var saved = new JavaScriptSerializer().Deserialize<AutorisationPoste>((string)key.GetValue("AutorisationPosteObject"));
                Assert.Equal(new[] { 2, 9 }, saved.Users["asmith"].DroitLogiciels);
            }
        }

        [Fact]
        public void ContractIsValidUntilItsEndAndPerSoftware()
        {
            // The first date is the contract end. An end 30 days ahead is valid and
            // DateTime.MinValue is not.
            _wcf.SetDate(DateTime.Today.AddDays(30), DateTime.Now);
            Assert.True(_wcf.IsContractValid());
            _wcf.SetDate(DateTime.MinValue, DateTime.Now);
            Assert.False(_wcf.IsContractValid());

            _wcf.SetAutorisationPoste(Rights("jdoe", 1), true);
            // This passes even though the global end date is still MinValue, so the per-software
            // check here depends only on the user's rights. An unknown user, an empty name, id 0
            // or an id missing from the rights all give false.
            Assert.True(_wcf.IsContractValidByLog("jdoe", 1));
            Assert.False(_wcf.IsContractValidByLog("jdoe", 2));
            Assert.False(_wcf.IsContractValidByLog("asmith", 1));
            Assert.False(_wcf.IsContractValidByLog("", 1));
            Assert.False(_wcf.IsContractValidByLog("jdoe", 0));
        }

        [Fact]
        public void IntervalSetsTheNextCheckAndStatusIsKept()
        {
            _wcf.SetInterval(120000);
            Assert.Equal(120000, _wcf.GetInterval());
            // The interval is in milliseconds. 120000 ms puts the next check about 120 seconds
            // from now, which the range allows with a small margin.
            Assert.InRange(_wcf.GetNextCheckUpdate(), DateTime.Now.AddSeconds(110), DateTime.Now.AddSeconds(121));

            _wcf.SetStatus(IxroroWCF.State.Wait, "En cours", IxroroWCF.Repeat.Suivant);
            IxroroWCF.State state;
            string message;
            IxroroWCF.Repeat repeat;
            _wcf.GetStatus(out state, out message, out repeat);
            Assert.Equal(IxroroWCF.State.Wait, state);
            Assert.Equal("En cours", message);
            Assert.Equal(IxroroWCF.Repeat.Suivant, repeat);
            // A new service reports an empty block list, not null.
            Assert.Empty(new IxroroWCF().GetBlockLogs());
        }

        [Fact]
        public void BackupZipsTheSoftwareDataFolders()
        {
            var client = new Conf.cClient { Login = "mairie35" };
            _wcf.SetClientConfiguration(client);
            // The software's data path \app-euro\etatcivil\data, prefixed with the drive "D:",
            // names the folder the backup reads.
            Directory.CreateDirectory(@"D:\app-euro\etatcivil\data");
            File.WriteAllText(Path.Combine(@"D:\app-euro\etatcivil\data", "actes.dat"), "actes");
            _wcf.BackupLogiciel(1, "");
            _wcf.BackupLogiciel(2, "D:");
            // Neither an empty drive nor software 2 with drive D: produces a zip here.
            Assert.Empty(Directory.GetFiles(Dir, "*.zip"));

            _wcf.BackupLogiciel(1, "D:");
            // The zip's full name contains c:\ixroro\backup\ followed by the client login and
            // today's yyyyMMdd, and it lands directly in the work folder.
            var zip = Directory.GetFiles(Dir, "*.zip").Single();
            Assert.Contains(@"c:\ixroro\backup\", zip);
            Assert.Contains(".mairie35." + DateTime.Now.ToString("yyyyMMdd"), zip);
            // The archive is read as an OPC package, and exactly one part must be the data file.
            using (var package = System.IO.Packaging.Package.Open(zip, FileMode.Open, FileAccess.Read))
                Assert.Single(package.GetParts(), p => p.Uri.OriginalString.EndsWith("/actes.dat"));
        }

        [Fact]
        public void RequestsRaiseTheServiceEvents()
        {
            var raised = new List<string>();
            _wcf.FireUpdate += (s, e) => raised.Add("update");
            _wcf.FireClearLog += (s, e) => raised.Add("clear");
            _wcf.FireResetLog += (s, e) => raised.Add("reset " + ((ResetLogEventArgs)e).IdLog + " " + ((ResetLogEventArgs)e).NomLog);
            _wcf.ManualUpdate();
            _wcf.ClearLog();
            _wcf.ResetLog(2, "Paie");
            // The handlers run in request order, and the reset arguments carry the software id and
            // name.
            Assert.Equal(new[] { "update", "clear", "reset 2 Paie" }, raised);
        }
    }
}

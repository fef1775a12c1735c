/*
 * Tests the rights row for one program and the round trip of the exported workstation
 * configuration through DataContractSerializer. The program comes from the update manifest read by
 * UpdateTests.LoadManifest.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Ixroro.SVC.Manager;
using Ixroro.SVC.WCF;
using Xunit;

namespace Ixroro.Tests
{
    public class ManagerTests : WorkFolder
    {
        [Fact]
        public void RightsRowFollowsClientAndBlock()
        {
            var log = UpdateTests.LoadManifest().Logiciels.Logs[0];
            // A null BlockLog is replaced by a block with id 1 and reason Aucune, so the row is
            // not blocked.
            var row = new LogRight { Logiciel = log, AutoriseClient = true, BlockLog = null };
            Assert.Equal(Reason.Aucune, row.BlockLog.Motif);
            Assert.Equal(1, row.BlockLog.Id);
            Assert.False(row.Blocked);
            Assert.Equal(System.Drawing.Brushes.Black, row.ForeColor);

            // Refusing the client turns the text red without blocking. Maintenance and Masque
            // block the row; Aucune does not.
            row.AutoriseClient = false;
            Assert.Equal(System.Drawing.Brushes.Red, row.ForeColor);

            Assert.True(new LogRight { Logiciel = log, BlockLog = new BlockLog(1, Reason.Maintenance) }.Blocked);
            Assert.True(new LogRight { Logiciel = log, BlockLog = new BlockLog(1, Reason.Masque) }.Blocked);
            Assert.False(new LogRight { Logiciel = log, BlockLog = new BlockLog(1, Reason.Aucune) }.Blocked);
        }

        [Fact]
        public void ExportedConfigurationReadsBack()
        {
            // Rights for one user on programs 1 and 3, one masked program and the login pair are
            // written to the service's cfg path and read back. InfoStatus 5 is set by
            // WcfTests.Rights.
            var config = new PosteConfig(WcfTests.Rights("jdoe", 1, 3), new List<BlockLog> { new BlockLog(2, Reason.Masque) }, "mairie35", "secret");
            var serializer = new DataContractSerializer(typeof(PosteConfig));
            using (var stream = File.Open(@"c:\euro\Ixroro.SVC.cfg", FileMode.Create))
                serializer.WriteObject(stream, config);
            PosteConfig read;
            using (var stream = File.Open(@"c:\euro\Ixroro.SVC.cfg", FileMode.Open))
                read = (PosteConfig)serializer.ReadObject(stream);
            Assert.Equal(new[] { 1, 3 }, read.AutorisationPoste.Users["jdoe"].DroitLogiciels);
            Assert.Equal(new[] { 5 }, read.AutorisationPoste.Users["jdoe"].InfoStatus);
            Assert.Equal(Reason.Masque, read.BlockLogs[0].Motif);
            Assert.Equal(2, read.BlockLogs[0].Id);
            Assert.Equal("mairie35", read.Login);
            Assert.Equal("secret", read.Password);
        }
    }
}

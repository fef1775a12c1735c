/*
 * Tests the client settings file, the MD5 helper, mapping an XML node to an object, zip backup of
 * a folder tree and the INSEE answers that need no database. ClientXml is shared: the service
 * tests write it as client.xml before starting the service. Each test writes its inputs to fixed
 * paths or the working folder and checks the results it reads back.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml;
using Ixroro.Configuration;
using Ixroro.Insee;
using Ixroro.Tools;
using Xunit;

namespace Ixroro.Tests
{
    public class ConfTests : WorkFolder
    {
        /// <summary>
        /// Version 1 client config. The extra inconnu element must not stop the known fields from
        /// being read. Sauve must keep fields it did not change, such as the commune.
        /// </summary>
        internal const string ClientXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><config version=\"1\"><client><dept>35</dept><commune>RENNES</commune>" +
            "<login>mairie35</login><password>secret</password><email>mairie@rennes.fr</email><inconnu>x</inconnu></client></config>";

        [Fact]
        public void ClientSettingsAreReadAndSaved()
        {
            File.WriteAllText(@"c:\euro\client.xml", ClientXml);
            var client = new Conf().Client;
            Assert.True(Conf.siteUP);
            // The expected default timeout is 10000.
            Assert.Equal(10000, Conf.siteTimeout);
            Assert.Equal(1, client.Version);
            Assert.Equal("35", client.Dept);
            Assert.Equal("RENNES", client.Commune);
            Assert.Equal("mairie35", client.Login);
            Assert.Equal("secret", client.Password);
            Assert.Equal("mairie@rennes.fr", client.Email);

            // Only the login changes. A new cClient then shows that Sauve wrote the file and kept
            // the commune.
            client.Login = "nouveau";
            client.Sauve();
            var again = new Conf.cClient();
            Assert.Equal("nouveau", again.Login);
            Assert.Equal("RENNES", again.Commune);
        }

        [Fact]
        public void ClientWithoutFileOrVersionStaysEmpty()
        {
            // With no file, or with a config element lacking the version attribute, Login stays
            // null rather than empty.
            Assert.Null(new Conf.cClient().Login);
            File.WriteAllText(@"c:\euro\client.xml", "<config><client><login>x</login></client></config>");
            Assert.Null(new Conf.cClient().Login);
        }

        [Fact]
        public void Md5IsUpperHexOrEmpty()
        {
            File.WriteAllText("abc.txt", "abc");
            // Upper-case hex of the file's MD5; a missing file gives an empty string instead of an
            // exception.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Utils.GetMD5(new FileInfo("abc.txt")));
            Assert.Equal("", Utils.GetMD5(new FileInfo("absent.txt")));
        }

        [Fact]
        public void XmlNodeBecomesObject()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<config version=\"1\"><ident id=\"7\"/></config>");
            object value;
            // The node's attribute id="7" becomes Id 7. A path that matches nothing gives a null
            // node, and that throws ArgumentNullException.
            Utils.XMLNodeToObject(doc.SelectSingleNode("/config/ident"), typeof(Ixroro.SVC.Update.XML.Ident), out value);
            Assert.Equal(7, ((Ixroro.SVC.Update.XML.Ident)value).Id);
            Assert.Throws<ArgumentNullException>(() => Utils.XMLNodeToObject(doc.SelectSingleNode("/absent"), typeof(string), out value));
        }

        [Fact]
        public void FolderTreeIsZippedWithProgress()
        {
            Directory.CreateDirectory("data/sous dossier");
            File.WriteAllText("data/a.txt", "premier");
            File.WriteAllText("data/sous dossier/b.dat", "second");
            Directory.CreateDirectory("backup");
            var progress = new System.Collections.Generic.List<float>();
            // Progress is reported once per file as a percentage of the file count, so two files
            // give 50 and then 100.
            Backup.Compress(new DirectoryInfo("data"), new DirectoryInfo("backup"), "sauvegarde.zip", (name, percent) => progress.Add(percent));
            Assert.Equal(new[] { 50f, 100f }, progress);

            var zipName = Path.Combine(Dir, "backup\\sauvegarde.zip");
            using (var package = Package.Open(zipName, FileMode.Open, FileAccess.Read))
            {
                // Part URIs keep the folder name data, and the space in "sous dossier" becomes an
                // underscore. A .txt part gets the text/plain content type.
                var parts = package.GetParts().ToDictionary(p => p.Uri.OriginalString, p => p);
                var a = parts.Single(p => p.Key.EndsWith("/data/a.txt")).Value;
                Assert.Equal("text/plain", a.ContentType);
                using (var reader = new StreamReader(a.GetStream()))
                    Assert.Equal("premier", reader.ReadToEnd());
                Assert.Contains(parts.Keys, k => k.EndsWith("/data/sous_dossier/b.dat"));
            }
        }

        [Fact]
        public void InseeAnswersWithoutDatabase()
        {
            // Mono has no OLE DB: only the answers given before a connection is made run here.
            var insee = new cInsee();
            Assert.Equal("", insee.GetDept("3"));
            Assert.Empty(insee.GetInseeCP("35000", ""));
            // A one-character department code with a commune name also returns nothing before any
            // database call.
            Assert.Empty(insee.GetInseeCP("3", "RENNES"));
        }
    }
}

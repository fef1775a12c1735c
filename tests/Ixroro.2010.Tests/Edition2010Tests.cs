/*
 * Tests the configuration reader, the client file, the logger, SysLog journals, encryption and the
 * INSEE lookup, then how the update and licence checks behave when the site cannot be reached.
 * Tests that need the platform file call WritePlateforme first, which writes the platform XML, one
 * installed program with its ini, and a downloaded copy whose MD5 is then checked. CloseTheSite
 * makes the site unreachable by pointing WebRequest.DefaultWebProxy at a free local port. Dispose
 * puts back the proxy captured when the class was constructed, so later tests are not left
 * offline.
 */
using System;
using System.IO;
using System.Net;
using Ixroro;
using Ixroro.Configuration;
using Ixroro.Insee;
using Ixroro.Tests;
using Xunit;

namespace Ixroro2010.Tests
{
    public class Edition2010Tests : WorkFolder
    {
        /// <summary>
        /// Platform XML with two categories, two programs and one maintenance host. WritePlateforme
        /// creates the exe and ini paths of program 0, so it reads as installed and takes its drive
        /// from the ini. It never writes the exe of program 1, so that program reads as not
        /// installed.
        /// </summary>
        const string Plateforme = "<?xml version=\"1.0\" encoding=\"utf-8\"?><config>" +
            "<categories><cat value=\"Gestion\">0</cat><cat value=\"Finances\">1</cat></categories>" +
            "<logiciels>" +
            "<logiciel><id>0</id><nom>Etat civil</nom><exe_path>c:\\app-euro\\ec\\ec.exe</exe_path><url>00ec.exe</url><conf_path>c:\\app-euro\\ec\\ec.ini</conf_path><logcat>0</logcat><data_path>\\data</data_path><save_by_ex>true</save_by_ex></logiciel>" +
            "<logiciel><id>1</id><nom>Paie</nom><exe_path>c:\\app-euro\\paie\\paie.exe</exe_path><url>01paie.exe</url><logcat>1</logcat></logiciel>" +
            "</logiciels>" +
            "<maintenance><host nom=\"assistance.example\" port=\"5500\" /></maintenance></config>";

        /// <summary>
        /// Captured at construction, before any test replaces the process-wide default proxy.
        /// </summary>
        private readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;

        public override void Dispose()
        {
            // Restored before the base disposal, so a test that called CloseTheSite does not leave
            // every later web request going to a closed port.
            WebRequest.DefaultWebProxy = _proxy;
            base.Dispose();
        }

        private static void CloseTheSite()
        {
            // Sends all default web requests through a proxy on a port from FreePort, where the
            // tests expect no listener, so every request to the site fails.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + FreePort());
        }

        private void WritePlateforme()
        {
            File.WriteAllText(Conf.path_plateforme_info, Plateforme);
            File.WriteAllText(@"c:\app-euro\ec\ec.exe", "exe");
            // The [lecteur] section holds the drive that the test expects back as Lecteur, "D:".
            File.WriteAllText(@"c:\app-euro\ec\ec.ini", "[lecteur]\nD:\n");
            // Downloaded copy named after the url of program 0; the MD5 of its content is the
            // value the test asserts and finds in md5.xml.
            File.WriteAllText(Conf.path_base_dwnld + "00ec.exe", "abc");
        }

        [Fact]
        public void PlatformSettingsAreRead()
        {
            WritePlateforme();
            var conf = new Conf();
            // With the default proxy in place, reading the configuration leaves siteUP true; the
            // site-down tests expect false.
            Assert.True(Conf.siteUP);
            Assert.Equal(new[] { "Gestion", "Finances" }, conf.Categories.ConvertAll(c => c.Nom));
            Assert.Equal("Etat civil", conf.Logiciel[0].Nom);
            Assert.True(conf.Logiciel[0].Install);
            Assert.Equal("D:", conf.Logiciel[0].Lecteur);
            Assert.True(conf.Logiciel[0].SaveByEx);
            Assert.Equal(1, conf.Logiciel[1].Categorie);
            Assert.False(conf.Logiciel[1].Install);
            Assert.Equal("assistance.example", conf.Maintenance[0].Nom);
            Assert.Equal(5500, conf.Maintenance[0].Port);

            // Upper-hex MD5 of the downloaded copy. Only program 0 has such a copy, so md5.xml
            // gets no entry for id 1.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", conf.Logiciel[0].Md5);
            Assert.Contains("<logiciel id=\"0\" md5=\"900150983CD24FB0D6963F7D28E17F72\" />", File.ReadAllText(@"c:\euro\upg\md5.xml"));
            Assert.DoesNotContain("id=\"1\"", File.ReadAllText(@"c:\euro\upg\md5.xml"));

            // SauveMD5 persists the changed value, which a new Conf reads back. An unknown url
            // gives an empty string, not null.
            conf.Logiciel[0].Md5 = "NOUVEAU";
            conf.SauveMD5();
            Assert.Equal("NOUVEAU", new Conf().Logiciel[0].Md5);
            Assert.Equal("", conf.GetMD5("absent.exe"));
        }

        [Fact]
        public void ClientFileIsCreatedEmpty()
        {
            // In this edition a new cClient has an empty login and version 1, and client.xml holds
            // an empty login element. Sauve then persists a change that a new instance reads back.
            var client = new Conf.cClient();
            Assert.Equal("", client.Login);
            Assert.Equal(1, client.Version);
            Assert.Contains("<login />", File.ReadAllText(@"c:\euro\client.xml"));
            client.Login = "mairie35";
            client.Sauve();
            Assert.Equal("mairie35", new Conf.cClient().Login);
        }

        [Fact]
        public void LoggerWritesItsLineFormat()
        {
            // Logger.Init needs an existing folder; the last assertion shows that Init in a
            // missing folder throws.
            Directory.CreateDirectory("logs");
            var file = Path.Combine(Dir, "logs", "plateforme.log");
            Logger.Init(file);
            Logger.Error("Main", "erreur");
            Logger.Debug("Main", "debug");
            var lines = ReadLines(file);
            // Each line is a timestamp, a four-character level tag (ERR padded with a space), a
            // colon, the bracketed module and the message.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d ERR : \[Main\] erreur$", lines[0]);
            // This edition writes Debug lines without the level being lowered first.
            Assert.EndsWith(" DEBG: [Main] debug", lines[1]);
            Assert.Throws<Exception>(() => Logger.Init(Path.Combine(Dir, "absent", "x.log")));
        }

        [Fact]
        public void SysLogWritesTextAndHtml()
        {
            // SysLog appends the extension for its format to the given name: .log for TXT and
            // .html for HTML.
            var txt = new SysLog(Path.Combine(Dir, "logs", "journal"), SysLog.Format.TXT, "Plateforme", SysLog.Infos.Date);
            txt.Add("ligne", SysLog.Level.Info);
            txt.AddLine();
            txt.Close();
            var lines = File.ReadAllLines(Path.Combine(Dir, "logs\\journal.log"));
            // Index 0 holds the file header, so the entry is at index 1. With Infos.Date its
            // prefix is the short date followed by " - ".
            Assert.Equal(DateTime.Now.ToShortDateString() + " - ligne", lines[1]);
            Assert.Equal("---------------------------------------------------", lines[2]);

            var html = new SysLog(Path.Combine(Dir, "logs", "journal"), SysLog.Format.HTML, "Plateforme", SysLog.Infos.DateTime);
            html.Add("alerte", SysLog.Level.Avertissement);
            html.Close();
            var page = File.ReadAllText(Path.Combine(Dir, "logs\\journal.html"));
            // Each level becomes a CSS class, and the page's style block gives Avertissement its
            // colour.
            Assert.Contains("<span class='Avertissement' style='padding-left:10px;'>alerte</span>", page);
            Assert.Contains("div .Avertissement { color:#FACC2E; }", page);

            // A name that already carries its extension keeps it once.
            new SysLog(Path.Combine(Dir, "logs", "suivi.html"), SysLog.Format.HTML, "Plateforme", SysLog.Infos.Date).Close();
            Assert.True(File.Exists(Path.Combine(Dir, "logs\\suivi.html")));
        }

        [Fact]
        public void CryptoRoundTrips()
        {
            // Decrypting with the same key gives the text back, and a different key makes Decrypt
            // throw instead of returning other text.
            var secret = Crypto.Encrypt("20271231", "clé");
            Assert.NotEqual("20271231", secret);
            Assert.Equal("20271231", Crypto.Decrypt(secret, "clé"));
            Assert.ThrowsAny<Exception>(() => Crypto.Decrypt(secret, "autre"));
        }

        [Fact]
        public void InseeAnswersWithoutDatabase()
        {
            // Mono has no OLE DB: only the answers given before a connection is made run here.
            var insee = new cInsee();
            Assert.Equal("", insee.GetDept("3"));
            Assert.Empty(insee.GetInseeCP("35000", ""));
        }

        [Fact]
        public void UpdateCheckFailsWhenTheSiteIsDown()
        {
            WritePlateforme();
            Directory.CreateDirectory("logs");
            var file = Path.Combine(Dir, "logs", "maj.log");
            Logger.Init(file);
            var conf = new Conf();
            // The proxy is switched only after Conf is built, so GetMAJ is the only call that
            // meets the closed site. It returns an empty list, sets siteUP to false and logs an
            // EXPT line tagged with its own name.
            CloseTheSite();
            Assert.Empty(conf.GetMAJ());
            Assert.False(Conf.siteUP);
            Assert.Contains("EXPT: [GetMAJ()]", string.Join("\n", ReadLines(file)));
        }

        [Fact]
        public void LicenceIsNeverValidWhenTheSiteIsDown()
        {
            WritePlateforme();
            // With no stored secure.dat and no site, check must neither validate nor create the
            // file. A FormatException from it counts as not valid.
            File.Delete(@"c:\euro\secure.dat");
            CloseTheSite();
            var secure = new Secure();
            var valid = false;
            try { valid = secure.check(); } catch (FormatException) { }
            Assert.False(valid);
            Assert.False(File.Exists(@"c:\euro\secure.dat"));
        }
    }
}

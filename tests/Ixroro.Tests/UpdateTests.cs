/*
 * Tests the update manifest model. Data/update.xml is read from the build output and its /update
 * node is turned into an Updates object. The tests then check the parsed values, how a file or
 * setup entry chooses its Action from the local copies in the UPGDIR and UPGDIRTMP folders, and
 * the hyperlink width of news entries. Each test starts in a fresh WorkFolder directory, so the
 * first IsUpToDate call sees no local copies.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Ixroro.SVC.Update;
using Ixroro.SVC.Update.XML;
using Xunit;
using File = System.IO.File;

namespace Ixroro.Tests
{
    public class UpdateTests : WorkFolder
    {
        /// <summary>
        /// Builds the path from the test binary's folder, not the current directory, because the
        /// current directory is the temporary work folder.
        /// </summary>
        internal static string DataFile(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        /// <summary>
        /// Parses the file again on each call, so a test can change the returned objects without
        /// affecting another test.
        /// </summary>
        internal static Updates LoadManifest()
        {
            var doc = new XmlDocument();
            doc.Load(DataFile("update.xml"));
            object value;
            // The conversion hands back an untyped object through the out parameter, so the cast
            // on the next line is needed.
            Utils.XMLNodeToObject(doc.SelectSingleNode("/update"), typeof(Updates), out value);
            return (Updates)value;
        }

        [Fact]
        public void ManifestDeserializes()
        {
            var upd = LoadManifest();
            // Software ids come back in document order.
            Assert.Equal(new[] { 1, 2, 3 }, upd.Logiciels.Logs.Select(l => l.Id));
            var appli = upd.Logiciels.Logs[0].Config.Appli;
            Assert.Equal("Etat civil", appli.Name);
            Assert.True(appli.AutoClose);
            Assert.Equal(@"\app-euro\etatcivil\etatcivil.exe", appli.Executables[0].Path);
            Assert.Equal(3, appli.Modules.List.Single().Id);
            Assert.Equal(@"\app-euro\etatcivil\data", appli.Donnees.Datas[0].Path);
            Assert.Equal("01etatcivil.7z", upd.Logiciels.Logs[0].Files.File[0].Url);
            Assert.Equal("bulletin.pdf", upd.Logiciels.Logs[0].Bulletins.ListBulletins[0].Name);
            Assert.Empty(upd.Logiciels.Logs[1].Config.Appli.Modules.List);
            Assert.Equal(30, upd.Categories.Cats[0].Background.B);
            Assert.Equal(1, upd.Categories.Cats[1].Order);
            Assert.Equal(InfoLevel.Important, upd.FluxInfos.Infos[0].Level);
            Assert.Equal(5901, upd.Assistances.Techs[0].Port);
            Assert.Equal("assistance.example", upd.Assistances.Host);
            Assert.Equal("/S", upd.AppliTiers.Setups[0].Param);
            Assert.Equal(1, upd.Global.DefautAutorise.Idents[0].Id);
        }

        [Fact]
        public void FileActionFollowsLocalCopies()
        {
            var file = LoadManifest().Logiciels.Logs[0].Files.File[0];
            // IsUpToDate records its verdict in Action, and the test reads that property rather
            // than the return value.
            file.IsUpToDate();
            Assert.Equal(SVC.Update.XML.File.FileAction.DownloadInstall, file.Action);

            // An identical copy waiting in the temporary folder turns the decision from
            // downloading to just installing.
            File.Copy(DataFile("01etatcivil.7z"), Updates.UPGDIRTMP + file.Url);
            file.IsUpToDate();
            Assert.Equal(SVC.Update.XML.File.FileAction.Install, file.Action);

            // A copy in UPGDIR whose content differs from the new file still leaves Install.
            File.WriteAllText(Updates.UPGDIR + file.Url, "ancienne version");
            file.IsUpToDate();
            Assert.Equal(SVC.Update.XML.File.FileAction.Install, file.Action);

            // Once the installed copy matches byte for byte, nothing remains to do.
            File.Copy(DataFile("01etatcivil.7z"), Updates.UPGDIR + file.Url, true);
            file.IsUpToDate();
            Assert.Equal(SVC.Update.XML.File.FileAction.Nothing, file.Action);

            // A Url that climbs out of the upgrade folders yields Nothing.
            file.Url = "../../ailleurs.7z";
            file.IsUpToDate();
            Assert.Equal(SVC.Update.XML.File.FileAction.Nothing, file.Action);
        }

        [Fact]
        public void SetupActionAndLinkedIds()
        {
            var setup = LoadManifest().AppliTiers.Setups[0];
            // The linked ids are parsed into integers, and a new Setup gives an empty sequence
            // rather than null.
            Assert.Equal(new[] { 1, 3 }, setup.LinkLogIDs);
            Assert.Empty(new Setup().LinkLogIDs);

            setup.IsUpToDate();
            Assert.Equal(Setup.SetupAction.DownloadInstall, setup.Action);
            // With no local copy the setup must be downloaded, and a copy in UPGDIR satisfies it.
            File.WriteAllText(Updates.UPGDIR + setup.Url, "setup");
            setup.IsUpToDate();
            Assert.Equal(Setup.SetupAction.Nothing, setup.Action);
            // A different file in the temporary folder means a newer setup, so DownloadInstall
            // returns.
            File.WriteAllText(Updates.UPGDIRTMP + setup.Url, "nouveau setup");
            setup.IsUpToDate();
            Assert.Equal(Setup.SetupAction.DownloadInstall, setup.Action);

            setup.Url = "../../ailleurs.exe";
            setup.IsUpToDate();
            Assert.Equal(Setup.SetupAction.Nothing, setup.Action);
        }

        [Fact]
        public void HyperlinkWidthShowsTheLink()
        {
            var infos = LoadManifest().FluxInfos.Infos;
            // The first news entry gets a positive width of 64 and the second gets 0.
            Assert.Equal(64, infos[0].HyperlinkWidth);
            Assert.Equal(0, infos[1].HyperlinkWidth);
        }
    }
}

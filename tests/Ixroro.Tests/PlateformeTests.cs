/*
 * Tests how the carousel view model keeps its index in range and whether the support form's saved
 * fields are read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixroro.SVC.Update.XML;
using Ixroro.WPForme;
using Xunit;

namespace Ixroro.Tests
{
    public class PlateformeTests : WorkFolder
    {
        [Fact]
        public void CarouselKeepsItsIndexInRange()
        {
            // With no feed, InfoCourante is an empty Info with Id 0 and no title rather than null.
            var vm = new UcCarrousselVM();
            vm.InfoIndex = 1;
            Assert.Equal(0, vm.InfoCourante.Id);

            var infos = UpdateTests.LoadManifest().FluxInfos.Infos;
            vm.FluxInfos = infos;
            // An index past the end is brought back into range (7 becomes 1 with this feed), and a
            // negative one becomes 0. Replacing the feed with a copy keeps the current item.
            Assert.Equal(5, vm.InfoCourante.Id);
            vm.InfoIndex = 7;
            Assert.Equal(1, vm.InfoIndex);
            Assert.Equal(6, vm.InfoCourante.Id);
            vm.FluxInfos = new List<Info>(infos);
            Assert.Equal(6, vm.InfoCourante.Id);
            vm.InfoIndex = -1;
            Assert.Equal(0, vm.InfoIndex);

            vm.FluxInfos.Clear();
            vm.InfoIndex--;
            Assert.Equal(0, vm.InfoCourante.Id);
            Assert.Null(vm.InfoCourante.Title);
        }

        [Fact]
        public void SupportFormKeepsItsFields()
        {
            var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Points the per-user config folder at the test folder. Environment variables are
            // process-wide, so the finally block restores the old value.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
            try
            {
                var vm = new SupportZendeskViewModel { Nom = "Martin", Prenom = "Anne", CustomMail = "anne.martin@rennes.fr", Mail = "mairie@rennes.fr" };
                vm.SaveConfig();
                // Mono's XmlDocument.Load reads a path through a URI, which turns the backslashes of
                // "%APPDATA%\Ixroro\Zendesk.xml" into folders: the saved file is put there too.
                Directory.CreateDirectory(Path.Combine(Dir, "config", "Ixroro"));
                System.IO.File.Copy(Path.Combine(Dir, "config\\Ixroro\\Zendesk.xml"), Path.Combine(Dir, "config", "Ixroro", "Zendesk.xml"));
                var again = new SupportZendeskViewModel();
                Assert.Equal("Martin", again.Nom);
                Assert.Equal("Anne", again.Prenom);
                Assert.Equal("anne.martin@rennes.fr", again.CustomMail);
                // Mail reads back empty even though it was set before saving, and the client id
                // reads -1.
                Assert.Equal("", again.Mail);
                Assert.Equal(-1, again.IdClientGALVAVAN);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
            }
        }
    }
}

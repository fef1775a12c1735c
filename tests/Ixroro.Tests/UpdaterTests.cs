/*
 * Runs the built updater executable under mono with the temporary work folder as its working
 * directory, then checks its exit code and the log it writes. Each test first writes an update.xml
 * naming programs, and some start a real process. The tests depend on a Unix sleep command and
 * /bin/sleep.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Ixroro.Tests
{
    public class UpdaterTests : WorkFolder
    {
        internal static string Built(string project, string exe)
        {
            // The base directory ends in …/bin/<configuration>/net48, so the parent of the trimmed
            // path gives the configuration name, for example Debug.
            var configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
            // Five levels up from tests/Ixroro.Tests/bin/Debug/net48 is the solution root, where
            // the other project's matching output folder lives.
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", project, "bin", configuration, "net48", exe));
        }

        internal int RunUpdater()
        {
            var start = new ProcessStartInfo("mono", "\"" + Built("Ixroro.SVC.Updater", "Ixroro.SVC.Updater.exe") + "\"")
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                // Both redirected streams are drained before waiting, so the child does not block
                // on a full pipe.
                process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                // A hung updater fails the test after 60 seconds instead of blocking the run.
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
            }
        }

        internal static void WriteManifest(params string[] exeNames)
        {
            var files = "";
            foreach (var name in exeNames) files += "<file name=\"" + name + "\" />";
            // Names go into the XML unescaped, and the manifest holds a single software entry with
            // id 1 whose files are these names.
            File.WriteAllText(@"c:\euro\upg\update.xml", "<update><logiciels><log id=\"1\"><files>" + files + "</files></log></logiciels></update>");
        }

        [Fact]
        public void UpdateWaitsWhileAProgramOfTheManifestRuns()
        {
            WriteManifest("sleep.exe", "modulsauve.exe");
            // A running sleep matches a program listed in the manifest, so the updater is expected
            // to postpone deployment and still exit with 0. The finally block kills the process
            // either way.
            using (var program = Process.Start("sleep", "60"))
            {
                try
                {
                    Assert.Equal(0, RunUpdater());
                }
                finally
                {
                    program.Kill();
                }
            }
            Assert.Contains("DEPLOIEMENT DE LA MISE A JOUR REPORTE", File.ReadAllText(@"c:\euro\Ixroro.SVC.Updater.log"));
        }

        [Fact]
        public void UpdateWaitsWithoutManifest()
        {
            Assert.Equal(0, RunUpdater());
            var log = File.ReadAllText(@"c:\euro\Ixroro.SVC.Updater.log");
            Assert.Contains("Erreur de lecture du fichier update.xml", log);
            Assert.Contains("DEPLOIEMENT DE LA MISE A JOUR REPORTE", log);
        }

        [Fact]
        public void UpdaterStopsModulSauve()
        {
            WriteManifest("gestion.exe", "modulsauve.exe");
            // A copy of sleep renamed modulsauve gives a running process with that name.
            File.Copy("/bin/sleep", Path.Combine(Dir, "modulsauve"));
            using (var modulsauve = Process.Start(Path.Combine(Dir, "modulsauve"), "60"))
            {
                RunUpdater();
                // The process ending within 5 seconds, well before its 60, shows that the updater
                // stopped it.
                Assert.True(modulsauve.WaitForExit(5000));
            }
            Assert.Contains("Arrêt de modulsauve", File.ReadAllText(@"c:\euro\Ixroro.SVC.Updater.log"));
        }
    }
}

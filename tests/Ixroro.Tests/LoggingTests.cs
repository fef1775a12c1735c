/*
 * Tests the Logger's file format, its level filter and clearing, LoggerItem's parsing of those
 * lines, and the SysLog text and HTML journals. LoggerItem reads what Logger writes, so the first
 * test checks writing and parsing together. It also checks the style block that SysLog.CSS builds
 * from a colour.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Ixroro.Tests
{
    public class LoggingTests : WorkFolder
    {
        [Fact]
        public void LoggerWritesTabLinesByLevelAndClears()
        {
            Directory.CreateDirectory("logs");
            var file = Path.Combine(Dir, "logs", "app.log");
            // Init needs an existing folder, so the folder is created first.
            Logger.Init(file);
            Logger.Info("Main", "bonjour");
            Logger.Warn("Main", "attention");
            Logger.Error("Main", "erreur");
            // Passing an exception logs its message at level EXPT.
            Logger.Error("Main", new InvalidOperationException("exception"));
            // At the default level DEBG lines are filtered out, so "cache" is never written. Only
            // after Niveau is lowered does "visible" appear.
            Logger.Debug("Main", "cache");
            Logger.Niveau = Logger.Level.DEBG;
            Logger.Debug("Main", "visible");

            // Each line parses into a date and time, a level, a bracketed module and a message.
            var items = ReadLines(file).Select(l => new LoggerItem(l)).ToList();
            Assert.Equal(new[] { "bonjour", "attention", "erreur", "exception", "visible" }, items.Select(i => i.Message));
            Assert.Equal(new[] { "INFO", "WARN", "ERR", "EXPT", "DEBG" }, items.Select(i => i.Niveau.ToString()));
            Assert.Equal("[Main]", items[0].Module);
            Assert.Equal(DateTime.Today, items[0].DateHeure.Date);
            Assert.Equal(file, Logger.GetFilename());

            // ClearLog empties the file that Init opened, and later entries still go to that file.
            Logger.ClearLog();
            Logger.Info("Main", "après");
            Assert.Equal(new[] { "après" }, ReadLines(file).Select(l => new LoggerItem(l).Message));

            Assert.Throws<Exception>(() => Logger.Init(Path.Combine(Dir, "absent", "app.log")));
        }

        [Fact]
        public void LineThatIsNoLogEntryIsKeptWhole()
        {
            // A line that lacks the log layout parses as an EXPT entry holding the whole text,
            // with DateTime.MinValue as its date.
            var item = new LoggerItem("texte libre");
            Assert.Equal(Logger.Level.EXPT, item.Niveau);
            Assert.Equal("texte libre", item.Message);
            Assert.Equal(DateTime.MinValue, item.DateHeure);
        }

        [Fact]
        public void SysLogWritesHtmlAndText()
        {
            var html = new SysLog(Path.Combine(Dir, "logs", "journal"), SysLog.Format.HTML, "Plateforme", SysLog.Infos.Date);
            html.Add("ligne rouge", SysLog.Level.Erreur);
            html.AddLine();
            html.Close();
            var page = File.ReadAllText(Path.Combine(Dir, "logs\\journal.html"));
            Assert.Contains("<title>Fichier journal de Plateforme", page);
            Assert.Contains("div .Erreur { color:#FF4000; }", page);
            Assert.Contains("<span class='Erreur' style='padding-left:10px;'>ligne rouge</span>", page);
            // Entries are written after the closing head tag.
            Assert.True(page.IndexOf("</HEAD>") < page.IndexOf("ligne rouge"));
            Assert.Contains("<hr class='separateur'/>", page);

            var txt = new SysLog(Path.Combine(Dir, "logs", "journal"), SysLog.Format.TXT, "Plateforme", SysLog.Infos.DateTime);
            txt.Add("ligne", SysLog.Level.Info);
            txt.Close();
            var lines = File.ReadAllLines(Path.Combine(Dir, "logs\\journal.log"));
            // Text journal: the header is at index 0, the entry at 1 and the closing line written
            // by Close at 2.
            Assert.StartsWith("Fichier créé à ", lines[0]);
            Assert.EndsWith(" - ligne", lines[1]);
            Assert.Equal("Fermeture du fichier log.", lines[2]);

            // The colour given to CSS becomes the Normal class; the other classes keep fixed
            // colours.
            Assert.Equal("<style type='text/css'>\ndiv .Normal { color:#FF0000; }\ndiv .Info { color:green; }\ndiv .Avertissement { color:#FACC2E; }\ndiv .Erreur { color:#FF4000; }\n</style>",
                new SysLog.CSS(System.Drawing.Color.Red).GetStyle());
        }
    }
}

/*
 * Writes a one-shot log file in HTML or plain text. The constructor creates the folder and the
 * file and, for HTML, writes the start of the page head; Add and AddLine only append formatted
 * strings to an in-memory Buffer. Close writes the style block and opens the body for HTML,
 * appends a closing line, writes the whole buffer in order and disposes the writer, so nothing
 * added reaches disk until Close runs. The nested CSS class builds the style sheet, whose class
 * names match the Level names that Add uses as span classes.
 */
using System;
using System.Drawing;
using System.IO;

namespace Ixroro
{
    public class SysLog
    {
        public enum Format { HTML, TXT }
        public enum Level { Info, Normal, Avertissement, Erreur }
        public enum Infos { Date, DateTime }

        private string LogApplication;
        private Infos LogInformations;
        /// <summary>
        /// LogName keeps the given extension and the format adds another: "run.txt" in TXT mode is
        /// written as "run.txt.log".
        /// </summary>
        private string LogName, LogPath;
        private Format LogFormat;
        private StreamWriter sw;
        private System.Collections.Generic.List<string> Buffer;

        /// <summary>
        /// Close writes whatever this holds, so assigning it before Close, for example from a CSS
        /// built with custom colours, changes the page colours; it stays null in TXT mode.
        /// </summary>
        public string SysLogCSS;

        public SysLog(string FileName, Format Formatage, string ApplicationName, Infos LogInfo)
        {
            FileInfo fi;
            // With a name of four characters or fewer nothing is set up: no folder, file, writer
            // or buffer exists afterwards.
            if (FileName.Length > 4)
            {
                fi = new FileInfo(FileName);

                LogPath = fi.DirectoryName;
                LogName = fi.Name;
                LogFormat = Formatage;
                LogApplication = ApplicationName;
                LogInformations = LogInfo;

                if (!Directory.Exists(LogPath)) { Directory.CreateDirectory(LogPath); }
                Buffer = new System.Collections.Generic.List<string>();
                switch (LogFormat)
                {
                    case Format.HTML:
                        // File.CreateText overwrites an existing file of the same name.
                        sw = File.CreateText(LogPath + @"\" + LogName + ".html");

                        var _css = new CSS();
                        SysLogCSS = _css.GetStyle();

                        sw.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
                        sw.WriteLine("\n<html lang=\"FR\">");
                        sw.WriteLine("<head>");
                        sw.WriteLine("<title>Fichier journal de " + LogApplication + " du " + DateTime.Now.ToLongDateString() + "</title>");
                        sw.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />");
                        break;

                    case Format.TXT:
                        sw = File.CreateText(LogPath + @"\" + LogName + ".log");
                        Buffer.Add("Fichier créé à " + DateTime.Now.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// In HTML the level name becomes the span's class, which picks a colour from the CSS; in
        /// TXT the level is ignored. Line is inserted as is, without HTML escaping. For example,
        /// Add("ok", Level.Info) in TXT with Infos.Date buffers the short date, " - " and "ok".
        /// </summary>
        public void Add(string Line, Level lvl)
        {
            string _l = lvl.ToString();
            switch (LogFormat)
            {
                case Format.HTML: // HTML
                    // Infos.Date writes only the short date; Infos.DateTime writes the default,
                    // culture-dependent date and time of DateTime.Now.
                    switch (LogInformations)
                    {
                        case Infos.Date:
                            Buffer.Add("<div class='Ligne'><span class='date'>" + DateTime.Now.ToShortDateString() + "</span><span class='" + _l + "' style='padding-left:10px;'>" + Line + "</span></div>");
                            break;

                        case Infos.DateTime:
                            Buffer.Add("<div class='Ligne'><span class='date'>" + DateTime.Now + "</span><span class='" + _l + "' style='padding-left:10px;'>" + Line + "</span></div>");
                            break;
                    }
                    break;

                case Format.TXT: //TXT
                    switch (LogInformations)
                    {
                        case Infos.Date:
                            Buffer.Add(DateTime.Now.ToShortDateString() + " - " + Line);
                            break;

                        case Infos.DateTime:
                            Buffer.Add(DateTime.Now + " - " + Line);
                            break;
                    }
                    break;
            }
        }

        public void AddLine()
        {
            switch (LogFormat)
            {
                case Format.HTML: // HTML
                    Buffer.Add("<hr class='separateur'/>");
                    break;

                case Format.TXT: //TXT
                    Buffer.Add("---------------------------------------------------");
                    break;
            }
        }

        /// <summary>
        /// Meant to run once: afterwards the writer is disposed, so a second call throws when it
        /// writes.
        /// </summary>
        public void Close()
        {
            switch (LogFormat)
            {
                case Format.HTML: //HTML
                    // The style and the end of the head are written straight to the file, ahead of
                    // the buffered lines, so the head comes before every entry.
                    sw.WriteLine(SysLogCSS);
                    sw.WriteLine("</HEAD>\n<BODY>\n");
                    this.Buffer.Add("</div>\n</body>\n</html>"); // Fin hyper texte
                    break;

                case Format.TXT:
                    this.Buffer.Add("Fermeture du fichier log.");
                    break;
            }

            for (int line = 0; line <= this.Buffer.Count - 1; line++)
            {
                this.sw.WriteLine(this.Buffer[line]);
            }

            sw.Close();
            this.sw.Dispose();
        }

        /// <summary>
        /// Each constructor overrides the colours from left to right; any colour not given keeps
        /// the default of the parameterless constructor.
        /// </summary>
        public class CSS
        {
            internal string Avertissement;
            internal string Erreur;
            internal string Info;
            internal string Normal;

            public CSS()
            {
                Normal = "div .Normal { color:#000000; }";
                Info = "div .Info { color:green; }";
                Avertissement = "div .Avertissement { color:#FACC2E; }";
                Erreur = "div .Erreur { color:#FF4000; }";
            }

            public CSS(Color _normal)
            {
                Normal = "div .Normal { color:#" + ToHex(_normal) + "; }";
                Info = "div .Info { color:green; }";
                Avertissement = "div .Avertissement { color:#FACC2E; }";
                Erreur = "div .Erreur { color:#FF4000; }";
            }

            public CSS(Color _normal, Color _info)
            {
                Normal = "div .Normal { color:#" + ToHex(_normal) + "; }";
                Info = "div .Info { color:#" + ToHex(_info) + "; }";
                Avertissement = "div .Avertissement { color:#FACC2E; }";
                Erreur = "div .Erreur { color:#FF4000; }";
            }

            public CSS(Color _normal, Color _info, Color _avertissement)
            {
                Normal = "div .Normal { color:#" + ToHex(_normal) + "; }";
                Info = "div .Info { color:#" + ToHex(_info) + "; }";
                Avertissement = "div .Avertissement { color:#" + ToHex(_avertissement) + "; }";
                Erreur = "div .Erreur { color:#FF4000; }";
            }

            public CSS(Color _normal, Color _info, Color _avertissement, Color _erreur)
            {
                Normal = "div .Normal { color:#" + ToHex(_normal) + "; }";
                Info = "div .Info { color:#" + ToHex(_info) + "; }";
                Avertissement = "div .Avertissement { color:#" + ToHex(_avertissement) + "; }";
                Erreur = "div .Erreur { color:#" + ToHex(_erreur) + "; }";
            }

            /// <summary>
            /// ToArgb is masked to its low 24 bits to drop alpha, then padded to six hex digits:
            /// opaque blue, 0xFF0000FF, gives "0000FF".
            /// </summary>
            private static string ToHex(Color color)
            {
                return (color.ToArgb() & 0xFFFFFF).ToString("X6");
            }

            public string GetStyle()
            {
                return "<style type='text/css'>\n" + this.Normal + "\n" +
                      this.Info + "\n" + this.Avertissement + "\n" + this.Erreur + "\n" + "</style>";
            }
        }
    }
}

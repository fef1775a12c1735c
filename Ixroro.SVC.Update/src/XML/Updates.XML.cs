/*
 * XmlSerializer model of an update manifest rooted at the update element. The manifest holds
 * third-party setups, assistance hosts with their techs, colour categories, an info feed, globally
 * authorized idents, and per-log software entries with files, config and bulletins. File and Setup
 * go further than mapping: their IsUpToDate methods hash the local copies under the fixed upgrade
 * directories and compare them with the manifest's MD5 values to pick an action. Deserialize
 * first, then call IsUpToDate on each entry before reading its Action. Url values are appended to
 * the directory constants by plain string concatenation and must resolve inside both directories.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixroro.SVC.Update.XML
{
    /// <summary>
    /// Each channel is a Byte attribute, so a value outside 0 to 255 cannot be parsed into it.
    /// </summary>
    [XmlRoot("couleur")]
    public class Couleur
    {
        [XmlAttribute("a")]
        public Byte A { get; set; }
        [XmlAttribute("b")]
        public Byte B { get; set; }
        [XmlAttribute("g")]
        public Byte G { get; set; }
        [XmlAttribute("r")]
        public Byte R { get; set; }
    }

    [XmlRoot("appli")]
    public class Appli
    {
        /// <summary>
        /// XmlSerializer builds the object through this constructor, so Modules is non-null even
        /// when the appli element has no modules child; the other element members get no such
        /// default here.
        /// </summary>
        public Appli()
        {
            Modules = new Modules();
        }

        [XmlAttribute("autoclose")]
        public Boolean AutoClose { get; set; }

        [XmlAttribute("cat")]
        public Int32 Category { get; set; }

        [XmlElement("donnees")]
        public Donnees Donnees { get; set; }

        /// <summary>
        /// XmlElement on a List maps each repeated exe child straight into the list, with no
        /// wrapping element around them.
        /// </summary>
        [XmlElement("exe")]
        public List<Exe> Executables { get; set; }

        [XmlElement("ini")]
        public Ini Ini { get; set; }

        [XmlElement("modules")]
        public Modules Modules { get; set; }

        [XmlAttribute("name")]
        public String Name { get; set; }
    }

    [XmlRoot("donnees")]
    public class Donnees
    {
        [XmlElement("data")]
        public List<Data> Datas { get; set; }
    }

    [XmlRoot("modules")]
    public class Modules
    {
        /// <summary>
        /// Pre-creating the list means a modules element with no module children still yields an
        /// empty list rather than null.
        /// </summary>
        public Modules()
        {
            List = new List<Module>();
        }

        [XmlElement("module")]
        public List<Module> List { get; set; }
    }

    [XmlRoot("cat")]
    public class Categorie
    {
        [XmlElement("background")]
        public Couleur Background { get; set; }

        [XmlElement("foreground")]
        public Couleur Foreground { get; set; }

        [XmlAttribute("id")]
        public Int32 Id { get; set; }

        [XmlAttribute("lib")]
        public String Lib { get; set; }

        [XmlAttribute("order")]
        public Int32 Order { get; set; }
    }

    [XmlRoot("config")]
    public class Conf
    {
        [XmlElement("appli")]
        public Appli Appli { get; set; }
    }

    [XmlRoot("data")]
    public class Data
    {
        [XmlAttribute("path")]
        public String Path { get; set; }
    }

    [XmlRoot("defautautorise")]
    public class DefautAutorise
    {
        [XmlElement("ident")]
        public List<Ident> Idents { get; set; }
    }

    [XmlRoot("exe")]
    public class Exe
    {
        [XmlAttribute("cmdline")]
        public String CmdLine { get; set; }

        [XmlAttribute("defaut")]
        public Boolean Defaut { get; set; }

        [XmlAttribute("nameoverride")]
        public String NameOverride { get; set; }

        [XmlAttribute("path")]
        public String Path { get; set; }
    }

    [XmlRoot("file")]
    public class File
    {
        /// <summary>
        /// Kept as raw text; nothing here parses it as a date.
        /// </summary>
        [XmlAttribute("date")]
        public string Date { get; set; }

        [XmlAttribute("logid")]
        public Int32 LogId { get; set; }

        [XmlAttribute("md5")]
        public string MD5 { get; set; }

        [XmlAttribute("md57z")]
        public string MD57z { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("path")]
        public string Path { get; set; }

        [XmlAttribute("size7z")]
        public Int32 Size7z { get; set; }

        [XmlAttribute("url")]
        public string Url { get; set; }

        /// <summary>
        /// Has no XML mapping attribute and is assigned only by IsUpToDate, so its value means
        /// nothing before that call.
        /// </summary>
        public FileAction Action { get; set; }

        public enum FileAction
        {
            Nothing,
            Install,
            DownloadInstall
        }

        /// <summary>
        /// Decides the action in steps, each able to overwrite the last. A Url that escapes either
        /// directory gives Nothing at once. Otherwise the default is DownloadInstall, a temp copy
        /// matching MD57z lowers it to Install, and a copy in UPGDIR matching MD57z lowers it to
        /// Nothing. Example: temp copy matches and the installed copy differs, so the result is
        /// Install; if both match, the later UPGDIR check wins and the result is Nothing.
        /// </summary>
        public void IsUpToDate()
        {
            // The debug lines hash files to build their text, so this guard keeps normal runs from
            // hashing twice.
            if (Logger.Niveau == Logger.Level.DEBG)
            {
                Logger.Debug("UpdateXML.File IsUpToDate()", Updates.UPGDIRTMP + Url);
            }
            // Both directories are checked because UPGDIRTMP sits inside UPGDIR. Url "..\a"
            // resolves inside UPGDIR but lands outside UPGDIRTMP, so it still gives Nothing.
            if (!IsInsideDirectory(Updates.UPGDIR, Url) || !IsInsideDirectory(Updates.UPGDIRTMP, Url))
            {
                this.Action = FileAction.Nothing;
                if (Logger.Niveau == Logger.Level.DEBG)
                {
                    Logger.Debug("UpdateXML.File.IsUpToDate", "Action => " + this.Action.ToString());
                }
                return;
            }
            // Default when no local copy matches or none exists.
            this.Action = FileAction.DownloadInstall;
            if (System.IO.File.Exists(Updates.UPGDIRTMP + Url))
            {
                if (Logger.Niveau == Logger.Level.DEBG)
                {
                    Logger.Debug("UpdateXML.File.IsUpToDate", "MD57z LocalTmp = " + Utils.GetMD5(new System.IO.FileInfo(Updates.UPGDIRTMP + Url)).ToLower() + " == " + MD57z.ToLower() + " MD57z distante");
                }
                // MD57z must be non-null whenever the temp file exists, since ToLower is called on
                // it; the comparison ignores hex case.
                if (Utils.GetMD5(new System.IO.FileInfo(Updates.UPGDIRTMP + Url)).ToLower() == MD57z.ToLower())
                {
                    this.Action = FileAction.Install;
                }
            }
            // Runs after the temp check so that an installed copy already matching the manifest
            // overrides Install.
            if (System.IO.File.Exists(Updates.UPGDIR + Url))
            {

                if (Logger.Niveau == Logger.Level.DEBG)
                {
                    Logger.Debug("UpdateXML.File.IsUpToDate", "MD57z Local = " + Utils.GetMD5(new System.IO.FileInfo(Updates.UPGDIR + Url)).ToLower() + " == " + MD57z.ToLower() + " MD57z distante");
                }
                if (Utils.GetMD5(new System.IO.FileInfo(Updates.UPGDIR + Url)).ToLower() == MD57z.ToLower())
                {
                    this.Action = FileAction.Nothing;
                }

            }
            if (Logger.Niveau == Logger.Level.DEBG)
            {
                Logger.Debug("UpdateXML.File.IsUpToDate", "Action => " + this.Action.ToString());
            }
        }

        /// <summary>
        /// GetFullPath collapses "." and ".." segments before the prefix test. Any exception from
        /// path resolution, such as invalid characters, counts as outside, which makes the caller
        /// choose Nothing.
        /// </summary>
        private static Boolean IsInsideDirectory(String baseDir, String relative)
        {
            try
            {
                String basePath = System.IO.Path.GetFullPath(baseDir);
                // Relies on baseDir ending in a separator, because relative is appended without
                // one.
                String fullPath = System.IO.Path.GetFullPath(baseDir + relative);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    [XmlRoot("files")]
    public class Files
    {
        /// <summary>
        /// Repeated file children map straight into this list, which holds the same File type used
        /// for bulletins.
        /// </summary>
        [XmlElement("file")]
        public List<File> File { get; set; }
    }

    [XmlRoot("global")]
    public class Global
    {
        [XmlElement("defautautorise")]
        public DefautAutorise DefautAutorise { get; set; }
    }

    [XmlRoot("ident")]
    public class Ident
    {
        [XmlAttribute("id")]
        public Int32 Id { get; set; }
    }

    [XmlRoot("fluxinfos")]
    public class FluxInfos
    {
        [XmlElement("info")]
        public List<Info> Infos { get; set; }
    }

    [XmlRoot("info")]
    public class Info
    {
        [XmlAttribute("date")]
        public string Date { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("hyperlink")]
        public string Hyperlink { get; set; }
        /// <summary>
        /// Derived and excluded from serialization: 64 when Hyperlink has text, 0 when it is null
        /// or empty.
        /// </summary>
        [XmlIgnore]
        public Int32 HyperlinkWidth
        {
            get
            {
                if (!String.IsNullOrEmpty(Hyperlink))
                {
                    return 64;
                }
                else
                {
                    return 0;
                }
            }
        }

        [XmlAttribute("id")]
        public Int32 Id { get; set; }

        [XmlAttribute("idlog")]
        public Int32 IdLog { get; set; }

        /// <summary>
        /// XmlSerializer reads an enum attribute by member name, so the text must be Information,
        /// Important or Urgent exactly.
        /// </summary>
        [XmlAttribute("level")]
        public InfoLevel Level { get; set; }

        [XmlAttribute("title")]
        public string Title { get; set; }
    }

    [XmlRoot("ini")]
    public class Ini
    {
        [XmlAttribute("path")]
        public String Path { get; set; }
    }

    [XmlRoot("bulletins")]
    public class Bulls
    {
        /// <summary>
        /// Bulletins reuse the File shape, so each bulletin also carries hashes and can be checked
        /// with IsUpToDate.
        /// </summary>
        [XmlElement("bulletin")]
        public List<File> ListBulletins { get; set; }
    }

    [XmlRoot("log")]
    public class Log
    {
        [XmlElement("bulletins")]
        public Bulls Bulletins { get; set; }

        [XmlElement("config")]
        public Conf Config { get; set; }

        [XmlElement("files")]
        public Files Files { get; set; }

        [XmlAttribute("id")]
        public Int32 Id { get; set; }
    }

    [XmlRoot("module")]
    public class Module
    {
        [XmlAttribute("id")]
        public Int32 Id { get; set; }
    }

    [XmlRoot("setup")]
    public class Setup
    {
        public enum SetupAction
        {
            Nothing,
            DownloadInstall
        }
        /// <summary>
        /// Holds the enum default, Nothing, until IsUpToDate assigns it.
        /// </summary>
        private SetupAction _action;

        [XmlAttribute("cmd")]
        public String Command { get; set; }

        [XmlAttribute("linkid")]
        public string LinkID { get; set; }

        /// <summary>
        /// Rebuilt from LinkID on every read. Entries that fail Int32.TryParse are dropped, and
        /// TryParse's default style allows surrounding spaces: "12, 7,,x" yields [12, 7]. A null
        /// LinkID yields an empty list.
        /// </summary>
        [XmlIgnore]
        public List<int> LinkLogIDs
        {
            get
            {
                List<int> lstIDs = new List<int>();
                if (LinkID == null) return lstIDs;
                var arrIDs = LinkID.Split(',');
                Int32 ID;
                foreach (var strID in arrIDs)
                {
                    if (Int32.TryParse(strID, out ID))
                    {
                        lstIDs.Add(ID);
                    }
                }
                return lstIDs;
            }
        }

        [XmlAttribute("md5")]
        public string MD5 { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("param")]
        public string Param { get; set; }

        [XmlAttribute("url")]
        public string Url { get; set; }

        /// <summary>
        /// Read-only from outside; IsUpToDate is the only writer.
        /// </summary>
        public SetupAction Action
        {
            get
            {
                return this._action;
            }
        }

        /// <summary>
        /// Same escape check as File, then DownloadInstall by default. An installed copy whose MD5
        /// matches the manifest lowers it to Nothing. After that, a temp copy whose hash differs
        /// from the installed copy raises it back to DownloadInstall. Example: the installed copy
        /// matches but a stale temp copy exists, so the result is DownloadInstall. Unlike File,
        /// there is no Install-only outcome.
        /// </summary>
        public void IsUpToDate()
        {
            if (Logger.Niveau == Logger.Level.DEBG)
            {
                Logger.Debug("Update.XML.Setup.IsUpToDate", Name);
            }
            if (!IsInsideDirectory(Updates.UPGDIR, Url) || !IsInsideDirectory(Updates.UPGDIRTMP, Url))
            {
                this._action = SetupAction.Nothing;
                if (Logger.Niveau == Logger.Level.DEBG)
                {
                    Logger.Debug("UpdateXML.Setup.IsUpToDate", "Action => " + this._action.ToString());
                }
                return;
            }
            this._action = SetupAction.DownloadInstall;

            if( System.IO.File.Exists( Updates.UPGDIR+Url) )
            {
                if( Logger.Niveau == Logger.Level.DEBG ) {
                    Logger.Debug("UpdateXML.Setup.IsUpToDate", (String.Format("MD5 Local = {0}", Utils.GetMD5(new System.IO.FileInfo(Updates.UPGDIR + Url)).ToLower())));
                }
                    // MD5 must be non-null when the installed file exists, since ToLower is called
                    // on it.
                    if ( Utils.GetMD5( new System.IO.FileInfo( Updates.UPGDIR+Url ) ).ToLower()==MD5.ToLower() ) 
                        {
                        this._action = SetupAction.Nothing;
                    }

            } 
                // Ordered after the installed check so that a differing temp copy can override
                // Nothing.
                if( System.IO.File.Exists( Updates.UPGDIRTMP+Url) )
            {
                if (Logger.Niveau == Logger.Level.DEBG)
                {
                                        Logger.Debug("UpdateXML.Setup.IsUpToDate", "MD5 LocalTmp = " + Utils.GetMD5(new System.IO.FileInfo(Updates.UPGDIRTMP + Url)).ToLower() + " == " + MD5.ToLower() + " MD5 distante");

                }
                    if ( Utils.GetMD5( new System.IO.FileInfo( Updates.UPGDIRTMP+Url ) ).ToLower()!=Utils.GetMD5( new System.IO.FileInfo( Updates.UPGDIR+Url ) ).ToLower() )
                        {
                        this._action = SetupAction.DownloadInstall;
                            }

            }
            if (Logger.Niveau == Logger.Level.DEBG)
            {
                Logger.Debug("UpdateXML.Setup.IsUpToDate", "Action => " + this._action.ToString());
            }

        }

        private static Boolean IsInsideDirectory(String baseDir, String relative)
        {
            try
            {
                String basePath = System.IO.Path.GetFullPath(baseDir);
                String fullPath = System.IO.Path.GetFullPath(baseDir + relative);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    [XmlRoot("tech")]
    public class Tech
    {
        [XmlAttribute("nom")]
        public String Nom { get; set; }

        [XmlAttribute("port")]
        public Int32 Port { get; set; }
    }

    public class AppliTiers
    {
        [XmlElement("setup")]
        public List<Setup> Setups { get; set; }
    }

    public class Assistances
    {
        [XmlAttribute("cat")]
        public Int32 Categorie { get; set; }

        [XmlAttribute("host")]
        public String Host { get; set; }

        [XmlElement("tech")]
        public List<Tech> Techs { get; set; }
    }

    public class Categories
    {
        [XmlElement("cat")]
        public List<Categorie> Cats { get; set; }
    }

    [XmlRoot("logiciels")]
    public class Logiciels
    {
        [XmlElement("log")]
        public List<Log> Logs { get; set; }
    }

    [XmlRoot("update")]
    public class Updates
    {
        public const Int32 MINCHECKINTERVAL = 120000;

        /// <summary>
        /// Ends in a backslash because Url values are concatenated directly onto it; UPGDIRTMP is
        /// nested inside this directory.
        /// </summary>
        public const String UPGDIR = "c:\\euro\\upg\\";

        public const String UPGDIRTMP = "c:\\euro\\upg\\tmp\\";

        public const String UPGURL = "http://updates.example/";

        public const String UPGURLBETA = "http://updatesbeta.example/";

        [XmlElement("applitiers")]
        public AppliTiers AppliTiers { get; set; }

        [XmlElement("assistances")]
        public Assistances Assistances { get; set; }

        [XmlElement("categories")]
        public Categories Categories { get; set; }

        [XmlElement("fluxinfos")]
        public FluxInfos FluxInfos { get; set; }

        [XmlElement("global")]
        public Global Global { get; set; }

        [XmlElement("logiciels")]
        public Logiciels Logiciels { get; set; }
    }
}

/*
 * Loads and saves the configuration of a workstation that tracks installed software and checks it
 * for updates. The constructor acts only when plateforme.xml exists: it reads a timeout from the
 * registry, builds the client record from client.xml (or migrates it from an OLE DB database, or
 * creates it blank), then fills categories, software, maintenance entries and setup checksums in
 * that order. Categories and software are stored at the position given by their XML id, so later
 * steps and GetMAJ find software with Logiciel[id]. GetMAJ sends the installed ids and the client
 * credentials to a web service, fills contract data, updates the static siteUP flag and returns
 * the ids whose server checksum differs from the local one. SauveMD5 writes the current checksums
 * back to md5.xml.
 */
using System;
using System.Xml;
using System.IO;
using System.Threading;
using System.Net;
using System.Security.Cryptography;
using System.Collections;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace Ixroro.Configuration
{
    /// <summary>
    /// Configuration
    /// </summary>
    public class Conf
    {
        #region Constantes
        /// <summary>
        /// Read by the constructor; when this file is missing, Conf leaves Client and every list
        /// null.
        /// </summary>
        public const string path_plateforme_info = @"c:\euro\plateforme.xml";
        const string path_config_client = @"c:\euro\client.xml";
        /// <summary>
        /// Base of the update-check address built in GetMAJ, which appends md5sum.php with login,
        /// passwd and logs query parameters.
        /// </summary>
        public const string path_url_download = @"http://www.plateforme-logiciels.example/telechargement/";        
        /// <summary>
        /// Folder of downloaded setup files. InitMD5 creates it if missing and hashes
        /// path_base_dwnld + Url by plain concatenation, so the trailing backslash is required.
        /// </summary>
        public const string path_base_dwnld = @"c:\euro\upg\";
        /// <summary>
        /// Checksum cache: InitMD5 reads it when present and otherwise builds it, and SauveMD5
        /// rewrites it.
        /// </summary>
        const string path_md5_setup = @"c:\euro\upg\md5.xml";
        public const string path_event_ixroro = @"c:\euro\events.xml";
        public const string url_event_ixroro = @"http://www.plateforme-logiciels.example/events.xml";
        public const string path_event_perso = @"c:\euro\events_perso.xml";
        public const int id_plateforme_ignore = 30;        
        public const string path_tvnserver = @"c:\outils\tvnserver.exe";
                       
        #endregion

        #region Variables Publiques
        /// <summary>
        /// Set true by the constructor when plateforme.xml exists and reset to false by GetMAJ when
        /// the request or its parsing fails; static, so shared by every instance.
        /// </summary>
        public static bool siteUP;
        /// <summary>
        /// Timeout in milliseconds for the update request, loaded from the registry by the
        /// constructor; static, so the last constructed Conf sets it for all.
        /// </summary>
        public static int siteTimeout;
        public cClient Client;
        /// <summary>
        /// One entry per child of the maintenance section, filled by InitMaintenance from the nom
        /// and port attributes; short.Parse limits Port to 32767.
        /// </summary>
        public struct sMaintenance
        {
            public string Nom;
            public short Port;
        }
        /// <summary>
        /// Indexed by software id: InitLogiciel inserts each entry at position Id, and InitMD5 and
        /// GetMAJ read Logiciel[id] with ids taken from XML.
        /// </summary>
        public List<cLogiciel> Logiciel;        
        public List<cCategorie> Categories;
        public List<sMaintenance> Maintenance;
        /// <summary>
        /// Checksum of one software's downloaded setup file keyed by software id, mirroring one
        /// logiciel element of md5.xml.
        /// </summary>
        public struct sMD5Setup
        {
            public short Id;
            public string MD5Sum;
        }
        public List<sMD5Setup> MD5Setup;
        #endregion

        #region Classes
        //Classe public cClient()
        public class cClient
        {
            /// <summary>
            /// Read from the version attribute of client.xml, or set to 1 on migration or creation;
            /// Sauve always writes version 1 whatever this holds.
            /// </summary>
            public short Version;
            public string Dept;
            public string Arrond;
            public string Canton;
            public string Insee;
            //================
            public string Collectivite;
            public string Adresse;
            public string Complement;
            public string CP;
            public string Commune;
            public string Tel;
            public string Fax;
            public string Ordo;
            public string Ordo_Fonc;
            public string Ordo_Titre;
            //=================
            public string Login;
            public string Password;
            public string Email;
            /// <summary>
            /// IP, NbPt, dateContrat and IPIxroro are neither loaded from client.xml nor saved by
            /// Sauve; only GetMAJ fills them from the server reply.
            /// </summary>
            public string IP;
            public short NbPt;
            public DateTime dateContrat;
            public string IPIxroro;
            //==== Constructeur ====
            public cClient()
            {
                // The whole constructor is guarded: any failure, such as malformed XML, a missing
                // client section or an empty database table, is logged and leaves the remaining
                // fields at their defaults.
                try
                {

                    // Three sources in priority order: client.xml, then the Client table of
                    // config.mdb, then blank values. The last two also write client.xml through
                    // Sauve, so the next start takes this first branch.
                    if (File.Exists(path_config_client))
                    {

                        XmlDocument xmlDoc = new XmlDocument();
                        XmlTextReader reader = new XmlTextReader(path_config_client);
                        xmlDoc.Load(reader);
                        XmlNode node = xmlDoc.DocumentElement;
                        XmlNode cfg_node = xmlDoc.DocumentElement;
                        XmlNode child = xmlDoc.DocumentElement;

                        if (node.Name == "config")
                        {
                            Version = Int16.Parse(node.Attributes["version"].Value);
                            cfg_node = node.FirstChild;
                            // Skips siblings until the client element; if there is none, cfg_node
                            // becomes null and the next Name access throws, which the catch logs.
                            while (cfg_node.Name != "client")
                            {
                                cfg_node = cfg_node.NextSibling;
                            }
                            child = cfg_node.FirstChild;
                            while (child != null)
                            {
                                // Unknown element names are ignored, and elements that are absent
                                // leave their field null.
                                switch (child.Name)
                                {
                                    case "dept":
                                        Dept = child.InnerText;
                                        break;

                                    case "arrond":
                                        Arrond = child.InnerText;
                                        break;

                                    case "canton":
                                        Canton = child.InnerText;
                                        break;

                                    case "insee":
                                        Insee = child.InnerText;
                                        break;

                                    case "collectivite":
                                        Collectivite = child.InnerText;
                                        break;

                                    case "adresse":
                                        Adresse = child.InnerText;
                                        break;

                                    case "complement":
                                        Complement = child.InnerText;
                                        break;

                                    case "cp":
                                        CP = child.InnerText;
                                        break;

                                    case "commune":
                                        Commune = child.InnerText;
                                        break;

                                    case "tel":
                                        Tel = child.InnerText;
                                        break;

                                    case "fax":
                                        Fax = child.InnerText;
                                        break;

                                    case "ordo":
                                        Ordo = child.InnerText;
                                        break;

                                    case "ordo_fonc":
                                        Ordo_Fonc = child.InnerText;
                                        break;

                                    case "ordo_titre":
                                        Ordo_Titre = child.InnerText;
                                        break;

                                    case "login":
                                        Login = child.InnerText;
                                        break;

                                    case "password":
                                        Password = child.InnerText;
                                        break;

                                    case "email":
                                        Email = child.InnerText;
                                        break;
                                }
                                child = child.NextSibling;
                            }
                        }
                        reader.Close();
                    }
                    else
                    {


                        if (File.Exists(@"c:\bases\config.mdb"))
                        {

                            string cnConn = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=c:\bases\config.mdb";
                            OleDbConnection oConn = new OleDbConnection(cnConn);
                            OleDbCommand oSql = new OleDbCommand(@"SELECT * FROM Client", oConn);
                            oConn.Open();
                            OleDbDataReader r = oSql.ExecuteReader();

                            // Only the first row of Client is used. The result of Read is not
                            // checked, so an empty table makes the column lookups throw and the
                            // catch logs it before Sauve runs.
                            r.Read();

                            Version = 1;
                            Dept = r["Dept"].ToString();
                            Arrond = r["Arrond"].ToString();
                            Canton = r["Canton"].ToString();
                            Insee = r["Insee"].ToString();
                            Collectivite = r["Collectivite"].ToString();
                            Adresse = r["Adresse"].ToString();
                            Complement = r["Complement"].ToString();
                            CP = r["CP"].ToString();
                            Commune = r["Commune"].ToString();
                            Tel = r["Tel"].ToString();
                            Fax = r["Fax"].ToString();
                            Ordo = r["Ordo"].ToString();
                            Ordo_Fonc = r["Ordo_Fonc"].ToString();
                            Ordo_Titre = r["Ordo_Titre"].ToString();
                            Login = r["Login"].ToString();
                            Password = r["Password"].ToString();
                            Email = r["Email"].ToString();
                            r.Close();
                            oConn.Close();

                            // Copies the database values into client.xml so later starts read the
                            // XML branch instead.
                            Sauve();
                        }
                        else
                        {
                            Version = 1;
                            Dept = "";
                            Arrond = "";
                            Canton = "";
                            Insee = "";
                            Collectivite = "";
                            Adresse = "";
                            Complement = "";
                            CP = "";
                            Commune = "";
                            Tel = "";
                            Fax = "";
                            Ordo = "";
                            Ordo_Fonc = "";
                            Ordo_Titre = "";
                            Login = "";
                            Password = "";
                            Email = "";

                            // Creates client.xml with empty elements so the file exists on the
                            // next start.
                            Sauve();
                        }

                        Application.DoEvents();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("cClient.cClient()", ex);
                }

            }

            /// <summary>
            /// Overwrites client.xml from the current fields as indented UTF-8. Its element names
            /// match those the constructor reads, so a saved file loads back into the same fields.
            /// Errors are logged, not thrown.
            /// </summary>
            public void Sauve()
            {
                try
                {
                    XmlTextWriter writer = new XmlTextWriter(Conf.path_config_client, System.Text.Encoding.UTF8);
                    writer.Formatting = Formatting.Indented;

                    //Start Document
                    writer.WriteStartDocument();
                    writer.WriteStartElement("config");
                    writer.WriteAttributeString("version", "1");
                    writer.WriteStartElement("client");

                    writer.WriteElementString("dept", Dept);
                    writer.WriteElementString("arrond", Arrond);
                    writer.WriteElementString("canton", Canton);
                    writer.WriteElementString("insee", Insee);
                    writer.WriteElementString("collectivite", Collectivite);
                    writer.WriteElementString("adresse", Adresse);
                    writer.WriteElementString("complement", Complement);
                    writer.WriteElementString("cp", CP);
                    writer.WriteElementString("commune", Commune);
                    writer.WriteElementString("tel", Tel);
                    writer.WriteElementString("fax", Fax);
                    writer.WriteElementString("ordo", Ordo);
                    writer.WriteElementString("ordo_fonc", Ordo_Fonc);
                    writer.WriteElementString("ordo_titre", Ordo_Titre);
                    writer.WriteElementString("login", Login);
                    writer.WriteElementString("password", Password);
                    writer.WriteElementString("email", Email);

                    // Closes client; WriteEndDocument then closes the still-open config element.
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    writer.Close();
                }

                catch (Exception ex)
                {
                    Logger.Error("cClient.Sauve()", ex);
                }


            }
            //========
        }
        //Classe public cLogiciel()
        public class cLogiciel
        {
            /// <summary>
            /// Also the position of this entry in Conf.Logiciel.
            /// </summary>
            public short Id { get; set; }
            public string Nom { get; set; }
            public string Exe_Path { get; set; }
            /// <summary>
            /// True when the exe_path file existed at load time. Only installed entries are hashed,
            /// saved to md5.xml and sent to the update check.
            /// </summary>
            public bool Install { get; set; }
            public DateTime Exe_Date { get; set; }
            public string Url { get; set; }
            public string Conf_Path { get; set; }
            /// <summary>
            /// Last line of exactly two characters in the Conf_Path file, as returned by
            /// GetLecteur.
            /// </summary>
            public string Lecteur { get; set; }
            public int Categorie { get; set; }
            /// <summary>
            /// Checksum of the setup file. It is set null at load for installed software and filled
            /// by InitMD5, either from md5.xml or by hashing; GetMAJ compares it with the server
            /// value.
            /// </summary>
            public string Md5 { get; set; }
            public string Data_Path { get; set; }
            public string Data_Path_64 { get; set; }
            public bool SaveByEx { get; set; }            
        }
        //Classe Public cCategorie()
        public class cCategorie
        {
            /// <summary>
            /// Also the position of the category in Conf.Categories.
            /// </summary>
            public int Id;
            public string Nom;
        }
        #endregion

        #region Constructeur
        //Constructeur
        public Conf()
        {
            
            #region Plateforme.xml
            // Nothing is initialised when the platform file is absent, and siteUP keeps its
            // previous value, false by default.
            if (File.Exists(path_plateforme_info))
            {
                siteUP = true;

                try
                {
                    // Recuperation des parametres de communications ===========================
                    RegistryKey rk = Registry.CurrentUser;
                    // Opened writable so defaults can be stored; a missing key is created and
                    // seeded with a 10000 ms timeout.
                    RegistryKey s = rk.OpenSubKey(@"Software\Ixroro\Plateforme", true);

                    if (s == null)
                    {
                        rk.CreateSubKey(@"Software\Ixroro\Plateforme");
                        s = rk.OpenSubKey(@"Software\Ixroro\Plateforme", true);
                        s.SetValue("SiteTimeout", "10000");
                    }

                    // A key that exists but holds no values gets the same default.
                    if (s.ValueCount == 0)
                    {
                        s.SetValue("SiteTimeout", "10000");
                    }

                    // The stored value must be a string holding an integer: "10000" gives 10000
                    // ms, ten seconds. A non-string value makes the cast throw and non-numeric
                    // text makes Parse throw; both are logged, and siteTimeout keeps its previous
                    // value.
                    siteTimeout = int.Parse((string)s.GetValue("SiteTimeout", "10000"));
                    s.Close();

                }
                catch (Exception ex)
                {
                    Logger.Error("Configuration.Conf()", ex);
                }

                // Constructeur
                Client = new cClient();
                Logiciel = new List<cLogiciel>();
                Categories = new List<cCategorie>();
                Maintenance = new List<sMaintenance>();
                MD5Setup = new List<sMD5Setup>();

                // init
                InitCategorie(path_plateforme_info);
                // Order matters: InitLogiciel must run before InitMD5, which indexes Logiciel by
                // id and hashes installed entries. InitMaintenance has no try block, so its
                // failures propagate out of this constructor.
                InitLogiciel(path_plateforme_info, path_base_dwnld);
                InitMaintenance(path_plateforme_info);
                InitMD5();                
            }
            #endregion
        }
        #endregion

        #region Initialisation
        //Init maintenance
        private void InitMaintenance(string Config_Path)
        {
            //Chargement du document xml
            XmlDocument xmlDoc = new XmlDocument();
            // Unlike the other Init methods this one is unguarded: a missing maintenance section,
            // a missing nom or port attribute or a non-numeric port throws to the Conf
            // constructor.
            XmlTextReader reader = new XmlTextReader(Config_Path);
            xmlDoc.Load(reader);
            XmlNode node = xmlDoc.DocumentElement;
            XmlNode cfg_node = xmlDoc.DocumentElement;
            XmlNode child = xmlDoc.DocumentElement;


            if (node.Name == "config")
            {
                cfg_node = node.FirstChild;
                // A plateforme.xml without a maintenance element walks to null here and throws.
                while (cfg_node.Name != "maintenance")
                {
                    cfg_node = cfg_node.NextSibling;
                }

                // Every child node of maintenance, whatever its name, becomes one entry in
                // document order and must carry nom and port.
                child = cfg_node.FirstChild;
                while (child != null)
                {
                    sMaintenance smaintenance;
                    smaintenance = new sMaintenance();

                    smaintenance.Nom = child.Attributes["nom"].Value;
                    smaintenance.Port = short.Parse(child.Attributes["port"].Value);
                    Maintenance.Add(smaintenance);
                    //--
                    child = child.NextSibling;
                }
            }
           
            reader.Close();
        }

        //Init MD5
        private void InitMD5()
        {
            try
            {
                // Creates the folder first so the XmlTextWriter below can create md5.xml inside
                // it.
                if (!Directory.Exists(path_base_dwnld))
                {
                    Directory.CreateDirectory(path_base_dwnld);
                }

                // When the cache exists, its checksums are used as-is and no file is hashed.
                // Otherwise each installed setup is hashed once and the cache is written.
                if (File.Exists(path_md5_setup))
                {
                    //Chargement du document xml
                    XmlDocument xmlDoc = new XmlDocument();
                    XmlTextReader reader = new XmlTextReader(path_md5_setup);
                    xmlDoc.Load(reader);
                    XmlNode node = xmlDoc.DocumentElement;
                    XmlNode child = xmlDoc.DocumentElement;
                    int id = 0;
                    sMD5Setup setup;
                    // One struct value is reused for every entry; Add stores a copy of the struct,
                    // so each list element keeps its own Id and MD5Sum.
                    setup = new sMD5Setup();

                    if (node.Name == "setup")
                    {
                        child = node.FirstChild;

                        while (child != null)
                        {
                            id = int.Parse(child.Attributes["id"].Value);
                            // Relies on Logiciel positions equalling ids. An id beyond the list
                            // throws, the catch logs it, and later entries are not read.
                            Logiciel[id].Md5 = child.Attributes["md5"].Value;
                            setup.Id = short.Parse(child.Attributes["id"].Value);
                            setup.MD5Sum = child.Attributes["md5"].Value;

                            MD5Setup.Add(setup);
                            child = child.NextSibling;
                        }
                    }

                    reader.Close();
                }
                else
                {
                    //Creation du fichier xml avec les md5sum
                    string md5 = "";
                    sMD5Setup setup;
                    setup = new sMD5Setup();

                    XmlTextWriter writer = new XmlTextWriter(path_md5_setup, System.Text.Encoding.UTF8);
                    writer.Formatting = Formatting.Indented;

                    //Start Document
                    writer.WriteStartDocument();
                    writer.WriteStartElement("setup");

                    //--
                    for (int i = 0; i < Logiciel.Count; i++)
                    {
                        if(Logiciel[i].Install == true)
                        {
                            // Hashes the downloaded setup at path_base_dwnld + Url; a missing file
                            // yields an empty string, which is stored and written as the checksum.
                            md5 = GetMD5(Conf.path_base_dwnld + Logiciel[i].Url);
                            Logiciel[i].Md5 = md5;

                            writer.WriteStartElement("logiciel");
                            writer.WriteAttributeString("id", Logiciel[i].Id.ToString());
                            writer.WriteAttributeString("md5", md5);
                            writer.WriteEndElement();

                            setup.Id = Logiciel[i].Id;
                            setup.MD5Sum = md5;
                            MD5Setup.Add(setup);
                        }
                    }
                    //--


                    writer.WriteEndDocument();
                    writer.Flush();
                    writer.Close();
                }
            }

            catch (Exception ex)
            {
                Logger.Error("InitMD5()", ex);
            }
        }

        //Init Logiciel
        private void InitLogiciel(string Config_Path, string MD5Sum_Path)
        {
            try
            {
                //Chargement du document xml
                XmlDocument xmlDoc = new XmlDocument();
                XmlTextReader reader = new XmlTextReader(Config_Path);
                xmlDoc.Load(reader);
                XmlNode node = xmlDoc.DocumentElement;
                XmlNode cfg_node = xmlDoc.DocumentElement;
                XmlNode child = xmlDoc.DocumentElement;
                XmlNode subChild = xmlDoc.DocumentElement;


                if (node.Name == "config")
                {
                    cfg_node = node.FirstChild;
                    while (cfg_node.Name != "logiciels")
                    {
                        cfg_node = cfg_node.NextSibling;
                    }

                    child = cfg_node.FirstChild;
                    // Each child of logiciels describes one software through its subelements;
                    // unknown subelements are ignored and absent ones leave defaults.
                    while (child != null)
                    {
                        Conf.cLogiciel logiciel = new Conf.cLogiciel();
                        subChild = child.FirstChild;
                        while (subChild != null)
                        {
                            switch (subChild.Name)
                            {
                                case "id":
                                    // short.Parse limits ids to 32767 and throws on non-numeric
                                    // text, which stops the load through the catch.
                                    logiciel.Id = short.Parse(subChild.InnerText);
                                    break;

                                case "nom":
                                    logiciel.Nom = subChild.InnerText;
                                    break;

                                case "exe_path":
                                    {
                                        logiciel.Exe_Path = subChild.InnerText;
                                        // Whether the executable exists decides Install. Its last
                                        // write time is kept, and Md5 is cleared so that InitMD5
                                        // supplies the checksum.
                                        if (File.Exists(subChild.InnerText))
                                        {
                                            logiciel.Install = true;
                                            logiciel.Exe_Date = File.GetLastWriteTime(subChild.InnerText);
                                            logiciel.Md5 = null;
                                        }
                                        else { logiciel.Install = false; }
                                        break;
                                    }

                                case "url":
                                    logiciel.Url = subChild.InnerText;
                                    break;

                                case "conf_path":
                                    {
                                        logiciel.Conf_Path = subChild.InnerText;
                                        // GetLecteur runs only for a non-empty path; otherwise
                                        // Lecteur stays null.
                                        if (subChild.InnerText.Length > 0)
                                        {
                                            logiciel.Lecteur = GetLecteur(subChild.InnerText);
                                        }
                                        break;
                                    }

                                case "logcat":
                                    logiciel.Categorie = int.Parse(subChild.InnerText);
                                    break;

                                case "data_path":
                                    logiciel.Data_Path = subChild.InnerText;
                                    break;

                                case "data_path_64":
                                    logiciel.Data_Path_64 = subChild.InnerText;
                                    break;

                                case "save_by_ex":
                                    // bool.Parse accepts True or False in any letter case, with
                                    // surrounding whitespace; any other text throws and stops the
                                    // load through the catch.
                                    logiciel.SaveByEx = bool.Parse(subChild.InnerText);
                                    break;

                            }
                            subChild = subChild.NextSibling;
                        }

                        // Inserts at position Id so that Logiciel[id] finds the entry. With ids 0,
                        // 1, 2 in order, each lands at its own index. A first Id of 1 throws,
                        // because Insert accepts at most Count, and the catch then logs and stops
                        // the load.
                        Logiciel.Insert(logiciel.Id, logiciel);

                        child = child.NextSibling;
                    }

                }
                reader.Close();
            }
            catch (Exception ex)
            {
                Logger.Error("InitLogiciel", ex);
            }
        }

        //Init Categorie
        private void InitCategorie(string Config_Path)
        {
            try
            {
                int id = -1;
                //Chargement du document xml
                XmlDocument xmlDoc = new XmlDocument();
                XmlTextReader reader = new XmlTextReader(Config_Path);
                xmlDoc.Load(reader);
                XmlNode node = xmlDoc.DocumentElement;
                XmlNode cfg_node = xmlDoc.DocumentElement;
                XmlNode child = xmlDoc.DocumentElement;

                if (node.Name == "config")
                {
                    cfg_node = node.FirstChild;
                    // An empty config element is skipped here; a missing categories section still
                    // walks to null and throws, which the catch below logs.
                    if (cfg_node != null)
                    {
                        while (cfg_node.Name != "categories")
                        {
                            cfg_node = cfg_node.NextSibling;
                        }

                        child = cfg_node.FirstChild;
                        while (child != null)
                        {
                            // The category id comes from the element text and its name from the
                            // value attribute. As with software, ids must arrive as 0, 1, 2 and so
                            // on for Insert to keep position equal to id.
                            id = int.Parse(child.InnerText);
                            Conf.cCategorie categorie = new Conf.cCategorie();
                            categorie.Id = id;
                            categorie.Nom = child.Attributes["value"].Value;

                            Categories.Insert(id, categorie);
                            child = child.NextSibling;
                        }
                    }
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                Logger.Error("cCategorie.InitCategorie()", ex);
            }

        }
        #endregion

        #region Methodes
        //GetMD5
        public string GetMD5(string FilePath)
        {
            // Returns the file's MD5 digest as 32 uppercase hex characters, or an empty string
            // when the file is missing or reading fails.
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
	        FileStream myFileStream = null;
	        byte[] result;
	        string md5sum = "";

	        try
	        {
		        if(File.Exists(FilePath))
		        {
                    myFileStream = File.Open(FilePath, FileMode.Open, FileAccess.Read);
                    result = md5.ComputeHash(myFileStream);

                    foreach (byte b in result)
                    {
                        // ToString("X") drops the leading zero, so bytes below 16 are padded: 0x0A
                        // gives "0A" and 0xAB gives "AB", keeping two characters per byte.
                        if (b < 16)
                        {
                            md5sum += "0" + b.ToString("X");
                        }
                        else
                        {
                            md5sum += b.ToString("X");
                        }
                    }

                    myFileStream.Close();
		        }	        
	        }

            catch (Exception ex)
	        {
                Logger.Error("GetMD5", ex);
	        }
            finally
            {
                // Closes the stream also when hashing throws; on success the stream was already
                // closed above, and closing it again has no effect.
                if (myFileStream != null)
                    myFileStream.Close();
                md5.Dispose();
            }

            return md5sum;
        }

        //Get MAJ
        public ArrayList GetMAJ()
        {
            // Holds, as boxed ints, the ids of installed software whose server checksum differs
            // from the local one; it stays empty on failure or on an error reply.
            ArrayList al1 = new ArrayList();
            int id;
            string req_logs = "";
            for (int i = 0; i < Logiciel.Count; i++)
            {
                if (Logiciel[i].Install == true)
                {
                    // Ids are joined with "A": installed ids 0, 2 and 5 give "0A2A5A", which the
                    // trim below turns into "0A2A5".
                    req_logs = req_logs + Logiciel[i].Id + "A";
                }
            }
            if (req_logs.Length > 0)
            {
                req_logs = req_logs.Substring(0, req_logs.Length - 1);
            }
            // Login and password are escaped, with an empty string for null; the ids need no
            // escaping because they hold only digits and the letter A.
            Uri uri = new Uri(path_url_download + "md5sum.php?login=" + Uri.EscapeDataString(Client.Login ?? "") + "&passwd=" + Uri.EscapeDataString(Client.Password ?? "") + "&logs=" + req_logs);

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                CultureInfo enUS = CultureInfo.InvariantCulture;

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                // HttpWebRequest.Timeout is in milliseconds, so the registry value is used
                // directly.
                req.Timeout = siteTimeout;
                using (WebResponse wrs = req.GetResponse())
                using (Stream stream = wrs.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                using (XmlTextReader xrd = new XmlTextReader(reader))
                {
                    xmlDoc.Load(xrd);
                }

                XmlNode node = xmlDoc.DocumentElement;
                XmlNode child = xmlDoc.DocumentElement;

                // A maj root carries contract data and one child per software; an error root shows
                // its cause to the user; any other root is ignored and yields an empty list.
                if (node.Name == "maj")
                {
                    Client.IP = node.Attributes["ip"].Value;
                    Client.IPIxroro = node.Attributes["ipmaintenance"].Value;
                    Client.NbPt = short.Parse(node.Attributes["nbpt"].Value);
                    // The contract date must match yyyyMMdd exactly; the invariant culture makes
                    // parsing independent of the machine's locale.
                    Client.dateContrat = DateTime.ParseExact(node.Attributes["dateContrat"].Value, "yyyyMMdd", enUS);

                    child = node.FirstChild;
                    while (child != null)
                    {
                        id = int.Parse(child.Attributes["id"].Value);

                        // Installed software whose local Md5 is still null differs from any server
                        // value and is listed. A server id beyond Logiciel throws into the catch,
                        // which also clears siteUP.
                        if (child.Attributes["md5"].Value != Logiciel[id].Md5)
                        {
                            al1.Add(id);
                        }

                        child = child.NextSibling;
                    }
                }
                else if (node.Name == "error")
                {
                    MessageBox.Show("Une erreur s'est produite durant la vérification des mise à jour." + "\n" + "Cause : " + node.Attributes["cause"].Value, "Plateforme 2010", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            catch(Exception ex)
            {
                Logger.Error("GetMAJ()", ex);
                // Any failure, network or parsing, marks the site unreachable; nothing in this
                // class sets it back to true after construction.
                siteUP = false;
            }

            return al1;
        }

        //Get Lecteur
        private string GetLecteur(string Config_Path)
        {
            // Returns the last line of exactly two characters: lines "abc", "XY", "z" give "XY".
            // It returns an empty string when there is no such line or no file.
            string Lecteur = "";

            try
            {
                if (File.Exists(Config_Path))
                {
                    StreamReader reader = new StreamReader(Config_Path);
                    string line = reader.ReadLine();
                    while (line != null)
                    {
                        if (line.Length == 2)
                        {
                            Lecteur = line;
                        }
                        line = reader.ReadLine();
                    }
                    reader.Close();
                }
            }

            catch (Exception ex)
            {
                Logger.Error("GetLecteur", ex);
                Logger.Debug("GetLecteur", "FileExist:"+File.Exists(Config_Path)+";"+Config_Path);
            }

            return Lecteur;
        }

        //Sauve md5 setup.xml
        public void SauveMD5()
        {
            // Replaces the whole of md5.xml with the current Md5 values of installed software, so
            // the next InitMD5 reads these values instead of hashing.
            try
            {
                XmlTextWriter writer = new XmlTextWriter(path_md5_setup, System.Text.Encoding.UTF8);
                writer.Formatting = Formatting.Indented;

                //Start Document
                writer.WriteStartDocument();
                writer.WriteStartElement("setup");

                //--
                for (int i = 0; i < Logiciel.Count; i++)
                {
                    if (Logiciel[i].Install == true)
                    {
                        writer.WriteStartElement("logiciel");
                        writer.WriteAttributeString("id", Logiciel[i].Id.ToString());
                        writer.WriteAttributeString("md5", Logiciel[i].Md5);
                        writer.WriteEndElement();
                    }
                }

                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch (Exception ex)
            {
                Logger.Error("SauveMD5", ex);
            }
        }
        #endregion
    }
}

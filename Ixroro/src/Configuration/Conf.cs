/*
 * Loads the client configuration for the platform. When the client XML file exists, the Conf
 * constructor marks the site as up. It then reads a timeout from a per-user registry key, creating
 * the key with a default of 10000 when it is missing or empty. It then builds a cClient, which
 * parses the same XML file into string properties; cClient.Sauve writes them back under the
 * element names the constructor reads. siteTimeout and siteUP are static and shared by every Conf;
 * errors go to Logger.Error and are not rethrown, so a failed read leaves earlier or default
 * values in place.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Xml;

namespace Ixroro.Configuration
{
    public class Conf
    {
        /// <summary>
        /// Built at the end of the constructor whether or not the file exists; when it does not,
        /// every property keeps its default.
        /// </summary>
        public cClient Client;

        /// <summary>
        /// One file shared by the constructor's existence check, cClient's reader and Sauve's
        /// writer.
        /// </summary>
        private const string path_config_client = "c:\\euro\\client.xml";
        /// <summary>
        /// Holds the parsed SiteTimeout registry value; stays 0, or its previous value, when the
        /// client file is absent or the registry read fails.
        /// </summary>
        public static int siteTimeout;

        /// <summary>
        /// Set to true only when the client file exists; nothing here sets it back to false.
        /// </summary>
        public static bool siteUP;

        public Conf()
        {
            // The registry is only touched when the client file exists; otherwise neither static
            // is assigned.
            if (File.Exists(path_config_client))
            {
                siteUP = true;

                try
                {
                    //HKEY UTILISATEUR
                    var key = Registry.CurrentUser;

                    //On créer le PATH
                    var pathkey = "Software\\Ixroro\\Plateforme";
                    // Opened writable because a default may be stored just below; returns null
                    // when the key does not exist yet.
                    var subkey = key.OpenSubKey(pathkey, true);

                    if (subkey == null)
                    {
                        //On initialise le registre avec les paramètres de base
                        key.CreateSubKey(pathkey);
                        // The key returned by CreateSubKey is not kept, so it is reopened for
                        // writing before the default is stored.
                        subkey = key.OpenSubKey(pathkey, true);
                        subkey.SetValue("SiteTimeout", "10000");
                    }

                    // Covers a key that exists but holds no values; a key holding other values but
                    // no SiteTimeout is left as is, and the "10000" default passed to GetValue
                    // applies. The value is kept as a string, so a non-numeric string or a
                    // non-string value makes the parse or cast throw, which is logged.
                    if (subkey.ValueCount == 0)
                    {
                        subkey.SetValue("SiteTimeout", "10000");
                    }

                    //On récupère la valeur écrite dans la registre
                    siteTimeout = Int32.Parse((string)subkey.GetValue("SiteTimeout", "10000"));
                }
                catch (Exception e)
                {
                    Logger.Error("Configuration.Conf()", e);
                }
            }

            Client = new cClient();
        }

        /// <summary>
        /// Flat view of the client element's children; each recognised child name fills one string
        /// property.
        /// </summary>
        public class cClient
        {
            public cClient()
            {
                if (File.Exists(path_config_client))
                {
                    XmlDocument doc = new XmlDocument();
                    XmlTextReader xml = new XmlTextReader(path_config_client);
                    // Clearing the resolver keeps the reader from fetching external DTDs or
                    // entities referenced by the file.
                    xml.XmlResolver = null;
                    try
                    {
                        doc.Load(xml);
                        XmlNode node = doc.DocumentElement;
                        XmlNode cfg_node = doc.DocumentElement;
                        XmlNode child = doc.DocumentElement;


                        // Only a root named config is read; any other root leaves all properties
                        // unset without an error.
                        if (node.Name == "config")
                        {
                            // A missing version attribute or a non-numeric value throws here, and
                            // the logged exception ends parsing before any client field is read.
                            Version = Int16.Parse(node.Attributes["version"].Value);
                            // The first child named client is used; if none exists the sibling
                            // walk reaches null and throws, which is logged, leaving only Version
                            // set.
                            cfg_node = node.FirstChild;
                            // Clients
                            while (cfg_node.Name != "client")
                                cfg_node = cfg_node.NextSibling;

                            child = cfg_node.FirstChild;

                            while (child != null)
                            {
                                // Names match case-sensitively; unknown names are skipped, and a
                                // repeated name overwrites the earlier value, so the last one
                                // wins.
                                switch (child.Name)
                                {
                                    case "dept":
                                        this.Dept = child.InnerText; break;
                                    case "arrond":
                                        this.Arrond = child.InnerText; break;
                                    case "canton":
                                        this.Canton = child.InnerText; break;
                                    case "insee":
                                        this.Insee = child.InnerText; break;
                                    case "collectivite":
                                        this.Collectivite = child.InnerText; break;
                                    case "adresse":
                                        this.Adresse = child.InnerText; break;
                                    case "complement":
                                        this.Complement = child.InnerText; break;
                                    case "cp":
                                        this.CP = child.InnerText; break;
                                    case "commune":
                                        this.Commune = child.InnerText; break;
                                    case "tel":
                                        this.Tel = child.InnerText; break;
                                    case "fax":
                                        this.Fax = child.InnerText; break;
                                    case "ordo":
                                        this.Ordo = child.InnerText; break;
                                    case "ordo_fonc":
                                        this.Ordo_Fonc = child.InnerText; break;
                                    case "ordo_titre":
                                        this.Ordo_Titre = child.InnerText; break;
                                    case "login":
                                        this.Login = child.InnerText; break;
                                    case "password":
                                        this.Password = child.InnerText; break;
                                    case "email":
                                        this.Email = child.InnerText; break;
                                }
                                child = child.NextSibling;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error("cClient.cClient()", e);
                    }
                    finally
                    {
                        // Closes the reader on success and on failure so the file is not left
                        // open.
                        if (xml.ReadState != ReadState.Closed)
                            xml.Close();
                    }
                }
            }

            public string Adresse { get; set; }
            public string Arrond { get; set; }
            public string Canton { get; set; }
            public string Collectivite { get; set; }
            public string Commune { get; set; }
            public string Complement { get; set; }
            public string CP { get; set; }
            /// <summary>
            /// dateContrat, IP, IPIxroro, NbPt and IdJVS are neither read by the constructor nor
            /// written by Sauve.
            /// </summary>
            public DateTime dateContrat { get; set; }
            public string Dept { get; set; }
            public string Email { get; set; }
            public string Fax { get; set; }
            public string Insee { get; set; }
            public string IP { get; set; }
            public string IPIxroro { get; set; }
            public string Login { get; set; }
            public Int16 NbPt { get; set; }
            public string Ordo { get; set; }
            public string Ordo_Fonc { get; set; }
            public string Ordo_Titre { get; set; }
            public string Password { get; set; }
            public string Tel { get; set; }
            /// <summary>
            /// Filled from the root's version attribute on load; Sauve does not read it and always
            /// writes version 1.
            /// </summary>
            public Int16 Version { get; set; }
            public int IdJVS { get; set; }

            /// <summary>
            /// Rewrites the client file as a config root holding one client element whose children
            /// use the names the constructor parses; errors are logged, not rethrown.
            /// </summary>
            public void Sauve()
            {
                XmlTextWriter writer = null;
                try
                {
                    // Opening the writer on the path creates or truncates the file before anything
                    // is written.
                    writer = new XmlTextWriter(path_config_client, System.Text.Encoding.UTF8);
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    writer.WriteStartElement("config");
                    writer.WriteAttributeString("version", "1");
                    writer.WriteStartElement("client");
                    writer.WriteElementString("dept", this.Dept);
                    writer.WriteElementString("arrond", this.Arrond);
                    writer.WriteElementString("canton", this.Canton);
                    writer.WriteElementString("insee", this.Insee);
                    writer.WriteElementString("collectivite", this.Collectivite);
                    writer.WriteElementString("adresse", this.Adresse);
                    writer.WriteElementString("complement", this.Complement);
                    writer.WriteElementString("cp", this.CP);
                    writer.WriteElementString("commune", this.Commune);
                    writer.WriteElementString("tel", this.Tel);
                    writer.WriteElementString("fax", this.Fax);
                    writer.WriteElementString("ordo", this.Ordo);
                    writer.WriteElementString("ordo_fonc", this.Ordo_Fonc);
                    writer.WriteElementString("ordo_titre", this.Ordo_Titre);
                    writer.WriteElementString("login", this.Login);
                    writer.WriteElementString("password", this.Password);
                    writer.WriteElementString("email", this.Email);
                    // Closes client; WriteEndDocument then closes the still-open config element.
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    writer.Close();
                }
                catch (Exception e)
                {
                    Logger.Error("cClient.Sauve()", e);
                }
                finally
                {
                    // Also closes the file when a write threw.
                    if (writer != null)
                        writer.Close();
                }
            }
        }

        public const int id_plateforme_ignore = 30;

        public const string path_base_dwnld = "c:\\euro\\upg\\";

        public const string path_event_ixroro = "c:\\euro\\events.xml";

        public const string path_event_perso = "c:\\euro\\events_perso.xml";

        public const string path_tvnserver = "c:\\outils\\tvnserver.exe";

        public const string url_event_ixroro = "http://www.ixroro.example/events.xml";
    }
}

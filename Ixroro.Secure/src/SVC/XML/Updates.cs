#region

using System.Xml.Serialization;

#endregion

namespace Ixroro.SVC.XML
{
    /// <summary>
    /// Manifest root. Both folder paths are fixed, so the manifest is only ever read from this
    /// drive location.
    /// </summary>
    [XmlRoot("update")]
    public class Updates
    {
        #region Variables

        /// <summary>
        /// Dossier de transfert des fichiers de mise à jour.
        /// </summary>
        public const string UPGDIR = @"c:\euro\upg\";
        /// <summary>
        /// Dossier de réception des fichiers de mise à jour.
        /// </summary>
        public const string UPGDIRTMP = @"c:\euro\upg\tmp\";

        #endregion

        #region Properties

        /// <summary>
        /// Listes des identifiants logs.
        /// </summary>
        [XmlElement("logiciels")]
        public Logiciels Logiciels { get; set; }

        #endregion
    }
}

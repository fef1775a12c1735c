#region

using System.Xml.Serialization;

#endregion

namespace Ixroro.SVC.XML
{
    [XmlRoot("file")]
    public class File
    {
        #region Properties

        /// <summary>
        /// Identifiant technique dans le fichier log.
        /// </summary>
        [XmlAttribute("logid")]
        public int LogId { get; set; }
        /// <summary>
        /// Nom du fichier.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        #endregion
    }
}

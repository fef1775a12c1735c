#region

using System.Xml.Serialization;

#endregion

namespace Ixroro.SVC.XML
{
    /// <summary>
    /// One licensed product; Id and the LogId of its files are expected to match, but only the
    /// file's LogId is read.
    /// </summary>
    [XmlRoot("log")]
    public class Log
    {
        #region Properties

        /// <summary>
        /// Fichiers contenus dans l'identifiant log.
        /// </summary>
        [XmlElement("files")]
        public Files Files { get; set; }
        /// <summary>
        /// Identifiant log.
        /// </summary>
        [XmlAttribute("id")]
        public int Id { get; set; }

        #endregion
    }
}

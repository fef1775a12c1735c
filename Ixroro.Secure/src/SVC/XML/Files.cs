#region

using System.Xml.Serialization;
using System.Collections.Generic;

#endregion

namespace Ixroro.SVC.XML
{
    /// <summary>
    /// Wrapper for the &lt;files&gt; list; File is null when a log has no file elements, which the
    /// lookup's catch absorbs.
    /// </summary>
    [XmlRoot("files")]
    public class Files
    {
        #region Properties

        /// <summary>
        /// Fichiers modifiés dans un identifiant log donné.
        /// </summary>
        [XmlElement("file")]
        public List<File> File { get; set; }

        #endregion
    }
}

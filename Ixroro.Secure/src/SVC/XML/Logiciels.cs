/*
 * Holds the list of log entries read from the logiciels element.
 */
#region

using System.Xml.Serialization;
using System.Collections.Generic;

#endregion

namespace Ixroro.SVC.XML
{
    [XmlRoot("logiciels")]
    public class Logiciels
    {
        [XmlElement("log")]
        public List<Log> Logs { get; set; }
    }
}

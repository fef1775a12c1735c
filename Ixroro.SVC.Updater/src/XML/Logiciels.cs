/*
 * Maps <logiciels>, collecting its repeated <log> children into Logs.
 */
namespace Ixroro.SVC.XML
{
    using System.Xml.Serialization;
    using System.Collections.Generic;

    [XmlRootAttribute("logiciels")]
    public class Logiciels
    {
        [XmlElement("log")]
        public List<Log> Logs { get; set; }
    }
}

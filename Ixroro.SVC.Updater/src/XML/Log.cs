/*
 * Maps one <log> entry of <logiciels>, holding its <files> list.
 */
namespace Ixroro.SVC.XML
{
    using System.Xml.Serialization;

    [XmlRootAttribute("log")]
    public class Log
    {
        [XmlElement("files")]
        public Files Files { get; set; }
    }
}

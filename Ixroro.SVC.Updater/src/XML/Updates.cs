/*
 * Root type for the <update> document, read from the update XML and holding its <logiciels> list.
 */
namespace Ixroro.SVC.XML
{
    using System.Xml.Serialization;

    [XmlRootAttribute("update")]
    public class Updates
    {
        public const string UPGDIR = @"c:\euro\upg\";
        public const string UPGDIRTMP = @"c:\euro\upg\tmp\";

        [XmlElement("logiciels")]
        public Logiciels Logiciels { get; set; }
    }
}

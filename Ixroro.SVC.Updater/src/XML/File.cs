namespace Ixroro.SVC.XML
{
    using System.Xml.Serialization;

    [XmlRootAttribute("file")]
    public class File
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
    }
}

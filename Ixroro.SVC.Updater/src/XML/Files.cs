namespace Ixroro.SVC.XML
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRootAttribute("files")]
    public class Files
    {
        [XmlElement("file")]
        public List<File> File { get; set; }
    }
}

/*
 * Deserializes an XML node into an instance of the given type with XmlSerializer, reading the node
 * in place through an XmlNodeReader; a null node throws ArgumentNullException before any
 * serializer is built.
 */
namespace Ixroro.SVC
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;

    public static class Utils
    {
        public static void XMLNodeToObject(XmlNode xNode, Type ObjectType, out object objectOut)
        {
            XmlSerializer xmlSerializer;
            XmlNodeReader xNodeReader;

            if(null == xNode)
                throw new ArgumentNullException("Node null");

            xmlSerializer = new XmlSerializer(ObjectType);
            xNodeReader = new XmlNodeReader(xNode);

            objectOut = xmlSerializer.Deserialize(xNodeReader);
        }
    }
}

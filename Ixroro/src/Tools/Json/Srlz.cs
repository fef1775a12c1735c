/*
 * Serialize writes an object as JSON with DataContractJsonSerializer for its runtime type, into a
 * memory stream rewound to read the text back; null gives null.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;

namespace Ixroro.Tools.Json
{
    public static class Srlz
    {
        public static string Serialize(Object obj)
        {
            if (obj == null) return null;
            DataContractJsonSerializer json = new DataContractJsonSerializer(obj.GetType());
            MemoryStream ms = new MemoryStream();
            json.WriteObject(ms, obj);
            ms.Position = 0;
            return new StreamReader(ms).ReadToEnd();
        }
    }
}

/*
 * Extension method that serializes any object with XmlSerializer into an indented Windows-1250 XML
 * string, keeping the XML declaration and leaving out the xsi/xsd namespace attributes.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Dravodor.AutoUpdater.MellenoNetModules.Utils
{
    public static class XmlUtils
    {
        /// <summary>
        /// Serializuje obiekt do formatu XML z maksymalnie czyszczoną treścią
        /// Można to odtworzyć XmlSerializerem
        /// </summary>
        public static string SerializeToXml(this object obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));

            var encoding = Encoding.GetEncoding("Windows-1250");
            var settings = new XmlWriterSettings
            {
                Indent = true,
                OmitXmlDeclaration = false,
                Encoding = encoding
            };

            var serializer = new XmlSerializer(obj.GetType());
            var ns = new XmlSerializerNamespaces();
            // An empty prefix/namespace pair stops the default xsi and xsd declarations from being
            // written on the root element.
            ns.Add("", "");

            using (var ms = new MemoryStream())
            {
                // Both writers are disposed before ms is read, so all buffered output is flushed
                // into the stream.
                using (var sw = new StreamWriter(ms, encoding))
                using (var xw = XmlWriter.Create(sw, settings))
                {
                    serializer.Serialize(xw, obj, ns);
                }

                // Decodes the bytes with the same encoding, so the returned string still carries a
                // declaration naming Windows-1250.
                return encoding.GetString(ms.ToArray());
            }
        }
    }
}

/*
 * Turns an XML string into an object of type T with XmlSerializer by encoding the text to bytes
 * and reading them back with the same encoding, which is windows-1250 unless another one is
 * passed.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Melleno2WebServiceGateway.Contracts
{
    public static class XmlUtils
    {
        public static T Deserialize<T>(string source, Encoding encoding = null)
        {
            // Null, empty or whitespace-only input is rejected before any parsing is attempted.
            if (String.IsNullOrWhiteSpace(source)) {
                throw new ArgumentException("Source XML string cannot be null or empty.", nameof(source));
            }

            if (encoding == null) {
                encoding = Encoding.GetEncoding("windows-1250");
            }

            XmlSerializer ser = new XmlSerializer(typeof(T));

            using (MemoryStream memStream = new MemoryStream(encoding.GetBytes(source))) {
                using (StreamReader reader = new StreamReader(memStream, encoding)) {
                    return (T)ser.Deserialize(reader);
                }
            }
        }
    }
}

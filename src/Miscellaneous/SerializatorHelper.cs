/*
 * Converts objects to and from XML with XmlSerializer. SerializeObject builds an XmlDocument with
 * a UTF-8 declaration and no namespace attributes, and returns null after logging any failure.
 * DeserializeObject accepts a root element named with the type's full name by rewriting it to the
 * short name before deserializing from UTF-8 bytes. It does not catch exceptions, so malformed
 * input reaches the caller.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using System.Xml.Schema;
using DradaTra.Helpers;

namespace Miscellaneous
{
    public static class SerializatorHelper
    {
        private static string UTF8ByteArrayToString(Byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            String constructedString = encoding.GetString(characters);
            return (constructedString);
        }

        private static Byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            Byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }

        public static XmlDocument SerializeObject<T>(T obj)
        {
            try
            {
                XmlDocument doc = new XmlDocument();

                XmlDeclaration xmldecl;
                xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);

                doc.AppendChild(xmldecl);
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                //Add an empty namespace and empty value
                ns.Add("", "");
                // The navigator's AppendChild writer places the serialized element after the
                // declaration already in doc.
                XPathNavigator nav = doc.CreateNavigator();

                XmlWriter writer = nav.AppendChild();
                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                serializer.Serialize(writer, obj, ns);
                writer.Flush();
                // Closing the writer commits the written nodes into doc, so it must happen before
                // doc is returned.
                writer.Close();
                return doc;
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("SerializeObject exception", ex);
                return null;
            }
        }

        public static T DeserializeObject<T>(string xml)
        {
            var typeName = typeof(T).ToString();
            // The rewrite applies only when the text begins exactly with the root tag. A leading
            // XML declaration or whitespace skips it.
            if (xml.StartsWith("<" + typeName) && xml.EndsWith(typeName + ">"))
            {
                var typeNameArr = typeName.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                var shortName = typeNameArr[typeNameArr.Length - 1];
                // For T = Foo.Bar, "<Foo.Bar>..</Foo.Bar>" becomes "<Bar>..</Bar>". The dots in
                // the pattern are regex wildcards, which still match the literal dots.
                xml = Regex.Replace(xml, "^(<" + typeName + ")", "<" + shortName);
                xml = Regex.Replace(xml, typeName + ">$", shortName + ">");
            }
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            var xmlBytes = StringToUTF8ByteArray(xml);
            MemoryStream memoryStream = new MemoryStream(xmlBytes);
            var writer = new XmlTextWriter(memoryStream, Encoding.UTF8);
            return (T)serializer.Deserialize(memoryStream);
        }
    }
}

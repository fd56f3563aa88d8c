/*
 * Converts objects to and from XML text over two serializers: Serialize, XMLDeserialize and
 * XMLDeserializeByFile use XmlSerializer, while Deserialize and DeserializeByFile use
 * DataContractSerializer. Both file readers load the whole file as text and hand it to the
 * matching string method. XMLDeserialize first blanks out control characters that XML does not
 * allow, so such characters in a file do not stop parsing.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using System.Runtime.Serialization;

namespace PEMSCommon
{
    public static class XmlConverHelper
    {
        public static string Serialize<T>(T ObjectToSerialize)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace keeps the serializer from adding its
            // default xsi and xsd declarations to the root element.
            ns.Add("", "");
            XmlSerializer xmlSerializer = new XmlSerializer(ObjectToSerialize.GetType());
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // UTF-8 without a byte order mark, so the decoded string does not start with an
                // invisible BOM character; indented formatting puts each element on its own line.
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, new UTF8Encoding(false));
                xmlTextWriter.Formatting = Formatting.Indented;
                xmlSerializer.Serialize(xmlTextWriter, ObjectToSerialize, ns);
                xmlTextWriter.Flush();
                xmlTextWriter.Close();
                // Decoding with throwOnInvalidBytes set makes a malformed byte sequence raise an
                // exception instead of becoming replacement characters.
                return new UTF8Encoding(false, true).GetString(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Lines are read one by one and joined again with line breaks, so text content and tags
        /// that span lines stay as they were.
        /// </summary>
        public static T XMLDeserializeByFile<T>(string fileName)
        {
            var retStr = new StringBuilder();
            StreamReader rd = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read));
            rd.BaseStream.Seek(0, SeekOrigin.Begin);

            string lineStr = rd.ReadLine();
            while (lineStr != null)
            {
                // AppendLine ends every line, the last included, with Environment.NewLine, so CRLF
                // or LF endings in the file become the platform's line break.
                retStr.AppendLine(lineStr);
                lineStr = rd.ReadLine();
            }

            rd.Close();
            return XMLDeserialize<T>(retStr.ToString());
        }

        public static T XMLDeserialize<T>(string Xml)
        {
            XmlSerializer Xser = new XmlSerializer(typeof(T));
            //去掉内容中的所有无效的非字母数字字符
            StreamReader reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(ReplaceLowOrderASCIICharacters(Xml))), Encoding.UTF8);
            return (T)Xser.Deserialize(reader);
        }

        /// <summary>   
        /// Ascii码表0--32的字符都是控制码，如果非法序列最好直接替换或删除.   
        /// 0x0-0x8,0xB-0xC,0xE-0x20   
        /// 去掉内容中的Ascii控制代码   
        /// </summary>   
        /// <param name="tmp"></param>   
        /// <returns></returns>   
        public static string ReplaceLowOrderASCIICharacters(string tmp)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var t in tmp)
            {
                //小于0x20除了0x9(TAB)、0xA(LF)、0xD(CR)这三个字符，其他都属于ASCII控制字符。     
                int ss = Convert.ToInt32(t);
                // Replaces 0x0-0x8, 0xB-0xC and 0xE-0x20 with a space while keeping tab, LF and
                // CR; for example "a", U+0001, "b" becomes "a b". The range ends at 0x20, which is
                // the space itself, so spaces pass through unchanged.
                if ((ss >= 0x0 && ss <= 0x8) || (ss >= 0xB && ss <= 0xC) || (ss >= 0xE && ss <= 0x20))
                {
                    //低于32的字符都不正常,格式化替换成空格   
                    sb.AppendFormat(" ", ss);
                }
                else
                {
                    sb.Append(t);
                }
            }
            return sb.ToString();
        }

        public static T DeserializeByFile<T>(string fileName)
        {
            var retString = new StringBuilder();
            StreamReader rd = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read));
            rd.BaseStream.Seek(0, SeekOrigin.Begin);

            string lineStr = rd.ReadLine();
            while (lineStr != null)
            {
                retString.AppendLine(lineStr);
                lineStr = rd.ReadLine();
            }

            rd.Close();
            return Deserialize<T>(retString.ToString());
        }

        public static T Deserialize<T>(string objStr)
        {
            // Null or empty input gives default(T), which is null for reference types, instead of
            // a parse error.
            if (string.IsNullOrEmpty(objStr))
                return default(T);
            // DataContractSerializer expects the root element name and namespace of T's data
            // contract, unlike the XmlSerializer path above.
            var serializer = new DataContractSerializer(typeof(T));
            T t;
            using (TextReader textReader = new StringReader(objStr))
            {
                var xmlReader = new XmlTextReader(textReader);
                t = (T)serializer.ReadObject(xmlReader);
            }
            return t;
        }
    }
}

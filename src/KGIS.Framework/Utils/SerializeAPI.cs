/*
 * Converts objects to XML with XmlSerializer and back from either XML or JSON. DeserializeToObject
 * picks JSON.NET or XmlSerializer by the first non-blank character. It never throws; it reports
 * failure as default(T) plus log lines.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace KGIS.Framework.Utils
{
    /// <summary>
    /// 对象与文本（XML / JSON）互转
    /// </summary>
    public static class SerializeAPI
    {
        /// <summary>
        /// 对象转 XML（XmlSerializer，声明为 utf-8）
        /// </summary>
        public static string SerializeToXML<T>(T obj)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // A plain StringWriter reports UTF-16, which XmlSerializer would write into the XML
            // declaration. This subclass makes the declaration say utf-8, while the result is
            // still a .NET string.
            using (StringWriter writer = new Utf8StringWriter())
            {
                serializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }

        /// <summary>
        /// XML（SerializeToXML 的结果）或 JSON（去空白后以 '{' 或 '[' 开头）转对象；
        /// 空文本或读不了时返回 default(T)，原因记入日志。
        /// </summary>
        public static T DeserializeToObject<T>(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return default(T);
            try
            {
                // A leading byte order mark character is stripped so that the '{' / '[' test and
                // the XML reader see the real first character.
                string trimmed = text.Trim().TrimStart('\uFEFF');
                // For example, "  [1,2]" goes to JSON.NET, while "<?xml ..." or any other start
                // goes to XmlSerializer.
                if (trimmed.StartsWith("{") || trimmed.StartsWith("["))
                    return JsonConvert.DeserializeObject<T>(trimmed);
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (StringReader reader = new StringReader(trimmed))
                {
                    return (T)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                LogAPI.Debug("DeserializeToObject<" + typeof(T).Name + "> 失败");
                LogAPI.Debug(ex);
                // Reference types come back as null; for a value type such as int the failure
                // value is 0.
                return default(T);
            }
        }

        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}

using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Model.Services
{
    public class EncodeDocument
    {
        /// <summary>
        /// The document as UTF-8 text with its declaration, unindented so that a signature over
        /// it still holds.
        /// </summary>
        public string parseToUtf8(XDocument document)
        {
            using (var stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    document.Save(writer);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public string parseBase64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}

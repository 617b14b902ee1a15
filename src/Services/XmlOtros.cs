using System.Xml.Linq;

namespace Model.Services
{
    /// <summary>
    /// Appends the Otros node to a document's root, empty when there is no text.
    /// </summary>
    public class XmlOtros
    {
        public void appendOtros(XDocument document, string otros)
        {
            XNamespace ns = document.Root.Name.Namespace;
            document.Root.Add(new XElement(ns + "Otros",
                otros == null ? null : new XElement(ns + "OtroTexto", otros)));
        }
    }
}

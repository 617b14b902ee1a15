/*
 * Builds the namespaced MensajeReceptor element, mapping the document type to a message code;
 * every element is always written, and a null value gives an empty element.
 */
using Model.Entities;
using System;
using System.Xml.Linq;

namespace Model.Services
{
    /// <summary>
    /// Builds the root of a receiver message in the tax authority's v4.3 schema.
    /// </summary>
    public class XmlMensajeReceptor
    {
        public XElement createXml(MensajeReceptor mensajeReceptor)
        {
            XNamespace ns = XmlFacturaElectronica.ESQUEMAS + "mensajeReceptor";
            // 05 maps to 1, 06 to 2 and 07 to 3; any other value, null included, throws before
            // anything is built.
            string mensaje = mensajeReceptor.TipoDocumento switch
            {
                "05" => "1",
                "06" => "2",
                "07" => "3",
                _ => throw new ArgumentException($"Tipo de documento desconocido: {mensajeReceptor.TipoDocumento}")
            };

            // FechaEmisionDoc is the build time; TotalFactura is written in invariant form, so
            // 1130m becomes 1130.
            return new XElement(ns + "MensajeReceptor",
                new XElement(ns + "Clave", mensajeReceptor.Clave),
                new XElement(ns + "NumeroCedulaEmisor", mensajeReceptor.CedulaEmisor),
                new XElement(ns + "FechaEmisionDoc", DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz")),
                new XElement(ns + "Mensaje", mensaje),
                new XElement(ns + "TotalFactura", mensajeReceptor.Total),
                new XElement(ns + "NumeroCedulaReceptor", mensajeReceptor.NumeroCedulaReceptor),
                new XElement(ns + "NumeroConsecutivoReceptor", mensajeReceptor.NumeroConsecutivoReceptor));
        }
    }
}

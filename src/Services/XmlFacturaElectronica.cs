/*
 * Produces the namespaced header element of an invoice-type document, with no signature and no
 * declaration. The root name and the namespace are fixed at construction: the public constructor
 * gives FacturaElectronica, while subclasses pass their own through the protected one. createXml
 * maps the header fields to child elements through campo, which drops null values, so optional
 * fields are left out rather than written empty.
 */
using Model.Entities;
using System;
using System.Xml.Linq;

namespace Model.Services
{
    /// <summary>
    /// Builds the root of an electronic invoice in the tax authority's v4.3 schema. The debit and
    /// credit note builders reuse it with their own root and namespace.
    /// </summary>
    public class XmlFacturaElectronica
    {
        public const string ESQUEMAS = "https://cdn.comprobanteselectronicos.go.cr/xml-schemas/v4.3/";

        private readonly string raiz;
        private readonly XNamespace ns;

        public XmlFacturaElectronica() : this("FacturaElectronica", "facturaElectronica")
        {
        }

        protected XmlFacturaElectronica(string raiz, string esquema)
        {
            this.raiz = raiz;
            // The namespace is the schema base plus the schema name, for example
            // .../v4.3/facturaElectronica.
            this.ns = ESQUEMAS + esquema;
        }

        /// <summary>The header fields in schema order; absent ones are left out.</summary>
        public XElement createXml(FacturaElectronica documento)
        {
            // Emisor and its Identificacion are dereferenced unconditionally and must be set; a
            // null Receptor leaves out its element, and a null OtrasSenas leaves out Ubicacion.
            Persona emisor = documento.Emisor;
            Persona receptor = documento.Receptor;

            // FechaEmision is the build time, not a field of documento; every element, nested ones
            // included, uses ns, so the whole tree shares one namespace.
            return new XElement(ns + raiz,
                campo("Clave", documento.Clave),
                campo("NumeroConsecutivo", documento.NumeroConsecutivo),
                campo("FechaEmision", DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz")),
                new XElement(ns + "Emisor",
                    campo("Nombre", emisor.Nombre),
                    new XElement(ns + "Identificacion",
                        campo("Tipo", emisor.Identificacion.Tipo),
                        campo("Numero", emisor.Identificacion.Numero)),
                    campo("CorreoElectronico", emisor.CorreoElectronico)),
                receptor == null ? null : new XElement(ns + "Receptor",
                    campo("Nombre", receptor.Nombre),
                    receptor.OtrasSenas == null ? null : new XElement(ns + "Ubicacion", campo("OtrasSenas", receptor.OtrasSenas)),
                    campo("CorreoElectronico", receptor.CorreoElectronico)),
                campo("CondicionVenta", documento.CondicionVenta),
                campo("PlazoCredito", documento.PlazoCredito),
                campo("MedioPago", documento.MedioPago));
        }

        private XElement campo(string nombre, string valor)
        {
            // Only null is dropped; XElement ignores null content, so an empty string still yields
            // an empty element.
            return valor == null ? null : new XElement(ns + nombre, valor);
        }
    }
}

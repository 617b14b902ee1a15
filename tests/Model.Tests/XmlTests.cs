/*
 * Checks the XML the services build without sending it: the root name and namespace of each
 * document kind, the order of the root's children, a few nested values, and the Mensaje code
 * chosen for each receiver-message type. Further tests cover when Otros is filled and where the
 * signature goes. Entorno still supplies the services and the Empresa whose certificate signs. The
 * signature test loads the signed text into an XmlDocument, checks it with SignedXml, then alters
 * one value to see the check fail.
 */
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;
using Model.Entities;
using Model.Services;
using Xunit;

namespace Model.Tests
{
    /// <summary>Building and signing the documents' XML without sending them.</summary>
    public class XmlTests
    {
        /// <summary>
        /// Each kind's namespace is this prefix plus the root name with a lowercase first letter,
        /// for example facturaElectronica.
        /// </summary>
        const string Esquemas = "https://cdn.comprobanteselectronicos.go.cr/xml-schemas/v4.3/";

        [Fact]
        public void BuildXmlDaLaRaizYLosCamposDeCadaDocumento()
        {
            FacturaElectronica factura = Entorno.Documento<FacturaElectronica>();
            // The same FacturaElectronica is built twice, and isNotaDebito alone decides between
            // the FacturaElectronica and NotaDebitoElectronica roots.
            var raices = new Dictionary<XName, XDocument>
            {
                [XName.Get("FacturaElectronica", Esquemas + "facturaElectronica")] = Entorno.Facturas().BuildXml(factura, Entorno.Factura<Invoice>()),
                [XName.Get("NotaDebitoElectronica", Esquemas + "notaDebitoElectronica")] = Entorno.Facturas().BuildXml(factura, Entorno.Factura<Invoice>(), isNotaDebito: true),
                [XName.Get("NotaCreditoElectronica", Esquemas + "notaCreditoElectronica")] = Entorno.NotasCredito().BuildXml(Entorno.Documento<NotaCreditoElectronica>(), Entorno.Factura<CreditMemo>())
            };
            foreach (var (nombre, documento) in raices)
            {
                Assert.Equal(nombre, documento.Root.Name);
                // Otros is left out of this comparison; the other children must appear in exactly
                // this order.
                Assert.Equal(new[] { "Clave", "NumeroConsecutivo", "FechaEmision", "Emisor", "Receptor", "CondicionVenta", "PlazoCredito", "MedioPago" },
                    documento.Root.Elements().Select(e => e.Name.LocalName).Where(n => n != "Otros"));
                XNamespace ns = nombre.Namespace;
                Assert.Equal("3101123456", documento.Root.Element(ns + "Emisor").Element(ns + "Identificacion").Element(ns + "Numero").Value);
                Assert.Equal("San Jose", documento.Root.Element(ns + "Receptor").Element(ns + "Ubicacion").Element(ns + "OtrasSenas").Value);
            }

            XNamespace receptor = Esquemas + "mensajeReceptor";
            // Types 05, 06 and 07 must give Mensaje 1, 2 and 3.
            foreach (var (tipo, mensaje) in new[] { ("05", "1"), ("06", "2"), ("07", "3") })
            {
                XElement raiz = Entorno.Mensajes().BuildXml(Entorno.Mensaje(tipo), false).Root;
                Assert.Equal(receptor + "MensajeReceptor", raiz.Name);
                Assert.Equal(mensaje, raiz.Element(receptor + "Mensaje").Value);
                Assert.Equal("3101654321", raiz.Element(receptor + "NumeroCedulaEmisor").Value);
            }
            // An unknown type such as 99 makes BuildXml return null instead of a document.
            Assert.Null(Entorno.Mensajes().BuildXml(Entorno.Mensaje("99"), false));
        }

        [Fact]
        public void BuildXmlLlenaOtrosSoloParaAutoMercado()
        {
            XElement comun = Entorno.Facturas().BuildXml(Entorno.Documento<FacturaElectronica>(), Entorno.Factura<Invoice>()).Root;
            // Only the receptor name differs between the two builds. Auto Mercado S.A gets an
            // OtroTexto, while the default name gets an empty Otros.
            XElement autoMercado = Entorno.Facturas().BuildXml(Entorno.Documento<FacturaElectronica>("Auto Mercado S.A"), Entorno.Factura<Invoice>()).Root;

            // Otros is the last child in both, matching XmlOtros, which adds it at the end of the
            // root.
            XElement otros = comun.Elements().Last();
            Assert.Equal("Otros", otros.Name.LocalName);
            Assert.False(otros.HasElements);
            otros = autoMercado.Elements().Last();
            Assert.Equal("Otros", otros.Name.LocalName);
            Assert.Equal("Orden de compra 77", otros.Element(otros.Name.Namespace + "OtroTexto").Value);
        }

        [Fact]
        public void LaFirmaVerificaConElCertificadoDeLaEmpresa()
        {
            XDocument firmado = Entorno.Facturas().BuildXml(Entorno.Documento<FacturaElectronica>(), Entorno.Factura<Invoice>(), includeSign: true);
            var encodeDocument = new EncodeDocument();
            // PreserveWhitespace keeps the text exactly as it was signed, since a change in
            // whitespace would alter the digest.
            var xml = new XmlDocument { PreserveWhitespace = true };
            xml.LoadXml(encodeDocument.parseToUtf8(firmado));

            // The signature is the root's last child, right after Otros.
            XmlElement firma = (XmlElement)xml.DocumentElement.LastChild;
            Assert.Equal("Signature", firma.LocalName);
            Assert.Equal("Otros", firma.PreviousSibling.LocalName);
            var signedXml = new SignedXml(xml);
            signedXml.LoadXml(firma);
            Assert.Equal(SignedXml.XmlDsigRSASHA256Url, signedXml.SignatureMethod);
            // CheckSignature with no argument takes the key from the signature's KeyInfo, so this
            // proves the digests and signature value match that key.
            Assert.True(signedXml.CheckSignature());

            // Altering the text of the root's first child changes the reference digest, so the
            // same SignedXml now fails.
            xml.DocumentElement.FirstChild.InnerText = "0";
            Assert.False(signedXml.CheckSignature());
        }
    }
}

using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;

namespace Model.Services
{
    /// <summary>
    /// Signs a document with an enveloped XML signature (RSA-SHA256, SHA-256 digest) made with
    /// the key of a PKCS#12 certificate, which goes into KeyInfo.
    /// </summary>
    public class AlgoritmoFirmaElectronica
    {
        private readonly XDocument document;

        public AlgoritmoFirmaElectronica(XDocument document)
        {
            this.document = document;
        }

        /// <summary>Appends the signature to the root and returns the document.</summary>
        public XDocument firmar(string rutaCertificado, string clave)
        {
            using (X509Certificate2 certificado = X509CertificateLoader.LoadPkcs12FromFile(rutaCertificado, clave))
            {
                var xml = new XmlDocument { PreserveWhitespace = true };
                xml.LoadXml(document.Root.ToString(SaveOptions.DisableFormatting));

                var signedXml = new SignedXml(xml) { SigningKey = certificado.GetRSAPrivateKey() };
                signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
                var reference = new Reference("") { DigestMethod = SignedXml.XmlDsigSHA256Url };
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signedXml.AddReference(reference);
                signedXml.KeyInfo = new KeyInfo();
                signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificado));
                signedXml.ComputeSignature();

                document.Root.Add(XElement.Parse(signedXml.GetXml().OuterXml));
            }
            return document;
        }
    }
}

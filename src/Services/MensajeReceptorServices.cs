/*
 * Signs and sends a receiver message for a received document and records each answered submission
 * as a RegistroHistorial row. Consultar checks the key lengths, builds and signs the XML through
 * BuildXml, and hands the issuer Empresa, the message and the document to the uploader. When the
 * uploader returns a response, it saves the history row and increments the received-document
 * counter in one SaveChanges. Failures are reported through LogErrores and a null result.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Model.Services
{
    public class MensajeReceptorServices : IMensajeReceptorServices
    {
        IEmpresaCRRepository empresaRepository;
        IConfiguracionRepository configRepository;

        /// <summary>
        /// Reset to empty on each Consultar call, then holds either the uploader's message or the
        /// text of a caught exception.
        /// </summary>
        public string LogErrores { get; set; }

        public MensajeReceptorServices(IEmpresaCRRepository empresaRepository, IConfiguracionRepository configRepository)
        {
            this.empresaRepository = empresaRepository;
            this.configRepository = configRepository;

        }

        /// <summary>
        /// Envia el mensaje receptor
        /// </summary>
        public async Task<RegistroHistorial> Consultar(MensajeReceptor mensajeReceptor)
        {
            LogErrores = "";
            RegistroHistorial registroHistorial = null;

            try
            {
                // Clave must be exactly 50 characters and NumeroConsecutivoReceptor exactly 20;
                // the thrown exception is caught below, so the method returns null.
                if (mensajeReceptor.Clave.Length != 50)
                {
                    throw new Exception($"Revise la configuracion de su empresa. Error al general la clave. Length: {mensajeReceptor.Clave}");
                }

                if (mensajeReceptor.NumeroConsecutivoReceptor.Length != 20)
                {
                    throw new Exception($"Revise la configuracion de su empresa. Error al general la clave. Length: {mensajeReceptor.NumeroConsecutivoReceptor}");
                }
                

                Empresa empresaEmisor = getMiEmpresa();
                Configuracion configuracion = configRepository.getConfiguracion();

                UploaderMensajeReceptor uploader = new UploaderMensajeReceptor(configuracion.Produccion);

                // Generamos el xml
                XDocument xml = this.BuildXml(mensajeReceptor, true);

                // Unlike the invoice flow, no token is requested here: the uploader gets the
                // issuer Empresa and the signed XDocument directly, and a null response means
                // failure.
                RespuestasFacturacion respuesta = await uploader.upload(empresaEmisor, mensajeReceptor, xml, configuracion.UrlFacturacion);

                if (respuesta != null)
                {
                    // Counter increment and history row share one SaveChanges, so both are stored
                    // or neither is; the stored FacturaXml is xml.ToString(), which leaves out the
                    // XML declaration.
                    using (var context = new EFDbContext())
                    {
                        registroHistorial = createRegistro(mensajeReceptor, respuesta, xml.ToString());
                        Empresa empresa = context.Empresas.FirstOrDefault();
                        empresa.NumeroComprobanteActualRecepcionDocumento++;
                        context.HistorialFactura.Add(registroHistorial);
                        context.SaveChanges();
                    }
                }
                else
                {
                    LogErrores = uploader.LogErrores;
                }

            }
            catch (Exception ex)
            {
                LogErrores = ex.ToString();
                Console.WriteLine($"Error: {ex}");
            }

            return registroHistorial;
        }

        /// <summary>
        /// Only called with a non-null response, so its fields are read without null checks; fields
        /// that have no source for a received document get the placeholder "ND", and NumeroItems is
        /// 0.
        /// </summary>
        private RegistroHistorial createRegistro(MensajeReceptor mensajeReceptor, RespuestasFacturacion respuesta, String xml)
        {
            RegistroHistorial registro = new RegistroHistorial();
            registro.Clave = mensajeReceptor.Clave;
            registro.NumeroConsecutivo = mensajeReceptor.NumeroConsecutivoReceptor;
            registro.JsonEnvio = respuesta.JsonEnvio;
            registro.JsonRespuesta = respuesta.JsonRespuesta;
            registro.RespuestaXml = respuesta.XmlRespuesta?.OuterXml ?? "null";
            registro.EstadoFactura = respuesta.EstadoFactura;
            registro.EstatusFactura = respuesta.EstatusFactura;
            registro.FacturaXml = xml;
            registro.TxnID = "ND";
            registro.FechaCreacion = DateTime.Now;
            registro.TipoDocumento = RegistroHistorial.TIPO_RECEPCION; 
            registro.TipoDocumentoRecepcion = mensajeReceptor.TipoDocumento;
            registro.FechaEmision = DateTime.Now;
            registro.NombreEmpresaEmisor = mensajeReceptor.NombreEmisor;
            registro.TipoIdentificacion = mensajeReceptor.TipoIdentificacionEmisor;
            registro.NombreEmpresaReceptor = mensajeReceptor.NombreReceptor;
            registro.CedulaJuridica = mensajeReceptor.CedulaEmisor;
            registro.CorreoElectronico = mensajeReceptor.CorreoElectronicoReceptor;
            registro.InvoiceQbs = "ND";
            registro.CustomerRef = "ND";
            registro.NumeroItems = 0;
            registro.Total = mensajeReceptor.Total;
            registro.Moneda = "ND";
            registro.CondicionVenta = "ND";
            registro.MedioPago = "ND";
            registro.Terminos = "ND";
            return registro;
        }



        /// <summary>
        /// Returns the signed document, or null if generation or signing throws; unlike the invoice
        /// service, signing is on by default, and the error is printed but not stored in
        /// LogErrores.
        /// </summary>
        public XDocument BuildXml(MensajeReceptor mensajeReceptor, bool includeSign = true)
        {
            XDocument xDocument = null;

            try
            {
                XmlMensajeReceptor xmlObj = new XmlMensajeReceptor();
                XElement xElement = xmlObj.createXml(mensajeReceptor);

                xDocument = new XDocument(
                    new XDeclaration("1.0", "utf-8", "yes"),
                    xElement
                    );

                if (includeSign)
                {
                    xDocument = signXml(xDocument);
                }
            }
            catch (Exception ex)
            {
                xDocument = null;
                Console.WriteLine($"Error: {ex}");
            }


            return xDocument;
        }

        private XDocument signXml(XDocument xDocument)
        {
            // Firmamos el documento con la factura electronica
            AlgoritmoFirmaElectronica algoritmoFirmaElectronica = new AlgoritmoFirmaElectronica(xDocument);

            // Uses the certificate path and password of the first Empresa, so a missing Empresa
            // throws and BuildXml returns null.
            Empresa empresaEmisor = getMiEmpresa();

            string rutaCertificadoDigital = empresaEmisor.RutaCertificado;
            string claveCertificadoDigital = empresaEmisor.PasswordCertificado;
            return algoritmoFirmaElectronica.firmar(rutaCertificadoDigital, claveCertificadoDigital);
        }

        private Empresa getMiEmpresa()
        {
            return empresaRepository.Empresas.FirstOrDefault();
        }
    }
}

/*
 * Issues electronic credit notes and queries their status, recording each accepted submission as a
 * RegistroHistorial row. Facturar checks the key lengths, builds and signs the XML through
 * BuildXml, gets an access token, encodes the document as UTF-8 and Base64 and uploads it. After a
 * successful upload it builds the history record and stores it through saveRegistroHistorial
 * together with an incremented credit-note counter. Consultar uses a fresh token to ask the status
 * service about an existing Clave and copies the answer onto the given record. Both reset
 * LogErrores on entry and report failure through it and a null or false result.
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
    public class NotaCreditoElectronicaServices : INotaCreditoElectronicaServices
    {
        IEmpresaCRRepository empresaRepository;
        IConfiguracionRepository configRepository;
        /// <summary>
        /// Created once with the URL configured at construction; after each Consultar call its
        /// status properties hold that query's answer, which is why they are read right after
        /// awaiting it.
        /// </summary>
        WebServiceEstatusFacturacion webServicesEstatus;


        public string LogErrores { get; set; }

        public NotaCreditoElectronicaServices(IEmpresaCRRepository empresaRepository, IConfiguracionRepository configRepository)
        {
            this.empresaRepository = empresaRepository;
            this.configRepository = configRepository;
            String urlFacturacion = this.configRepository.getConfiguracion().UrlFacturacion;
            webServicesEstatus = new WebServiceEstatusFacturacion(urlFacturacion);
        }

        /// <summary>
        /// Returns true only when a usable token was obtained and the status query succeeded; the
        /// record is changed in memory only, so saving it is left to the caller.
        /// </summary>
        public async Task<bool> Consultar(RegistroHistorial registroHistorial)
        {

            bool consultadoConExito = false;
            LogErrores = "";

            // Fetched outside the try block, so exceptions while loading the Empresa or requesting
            // the token reach the caller.
            TokenHacienda tokenHacienda = consultarTokenHacienda();
            bool isProduccion = configRepository.getConfiguracion().Produccion;
            try
            {
                if (tokenHacienda == null)
                {
                    LogErrores = "Error al consultar el token de hacienda.";
                }
                else
                {

                    if (!tokenHacienda.IsFail)
                    {
                        // Actualizamos los datos de consulta de la factura
                        String token = tokenHacienda.accessToken;
                        consultadoConExito = await webServicesEstatus.Consultar(token, registroHistorial.Clave, isProduccion);

                        if (consultadoConExito)
                        {
                            // Values are copied as returned, nulls included; a null XmlRespuesta
                            // makes OuterXml throw, which the catch below turns into a false
                            // result.
                            registroHistorial.EstadoFactura = webServicesEstatus.EstadoFactura;
                            registroHistorial.EstatusFactura = webServicesEstatus.EstatusFactura;
                            registroHistorial.JsonRespuesta = webServicesEstatus.JsonRespuesta;
                            registroHistorial.RespuestaXml = webServicesEstatus.XmlRespuesta.OuterXml;
                        }
                        else
                        {
                            LogErrores = webServicesEstatus.LogErrores;
                        }
                    }
                    else
                    {
                        // Encontramos algún error con loginHacienda
                        LogErrores = "Error al obtener token";
                        LogRepository.append($"Error al obtener token");
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the invoice service, the exception is only stored in LogErrores, not
                // printed.
                LogErrores = $"Error: {ex}";
                consultadoConExito = false;
            }

            return consultadoConExito;
        }

        /// <summary>
        /// Returns the saved record on success and null on any failure, with the reason in
        /// LogErrores.
        /// </summary>
        public async Task<RegistroHistorial> Facturar(NotaCreditoElectronica notaCreditoElectronica, CreditMemo creditMemo)
        {
            RegistroHistorial registroHistorial = null;
            LogErrores = "";

            Empresa empresaEmisor = getMiEmpresa();
            Configuracion configuracion = configRepository.getConfiguracion();

            UploaderNotaCreditoElectronica uploader = new UploaderNotaCreditoElectronica(configuracion.Produccion);

            // MedioPago and Memo come from the credit memo, not from the electronic note, and are
            // captured before BuildXml runs.
            String medioPagoTmp = creditMemo.MedioPago; // Se utiliza para poder guardar en la bd. 
            String memoTmp = creditMemo.Memo;

            // Signed before the try block; BuildXml swallows its own errors and returns null,
            // which the check below turns into an exception.
            XDocument xml = this.BuildXml(notaCreditoElectronica, creditMemo, true);
            try
            {
                // Clave must be exactly 50 characters and NumeroConsecutivo exactly 20; any other
                // length, or a null value, ends in the catch with a null result.
                if (notaCreditoElectronica.Clave.Length != 50)
                    throw new Exception($"Revise la configuracion de su empresa. Error al general la clave. Length: {notaCreditoElectronica.Clave}");

                if (notaCreditoElectronica.NumeroConsecutivo.Length != 20)
                    throw new Exception($"Revise la configuracion de su empresa. Error al general la clave. Length: {notaCreditoElectronica.NumeroConsecutivo}");

                if (xml == null) throw new Exception("No se pudo generar el xml, Revise que la factura contenga datos");

                // Primero consultamos el token
                TokenHacienda tokenHacienda = this.consultarTokenHacienda();

                if (tokenHacienda == null)
                {
                    LogErrores = "Error al consultar el token de hacienda.";
                }
                else
                {
                    if (!tokenHacienda.IsFail)
                    {
                        // Procesar solo si el token es válido
                        String token = tokenHacienda.accessToken;

                        // The UTF-8 string is stored in the history record, and its Base64 form is
                        // the upload payload.
                        var encodeDocument = new EncodeDocument();
                        var xmlInUtf8 = encodeDocument.parseToUtf8(xml);
                        var xmlInBase64 = encodeDocument.parseBase64(xmlInUtf8);

                        // Si la subida fue exitosa creamos un registro
                        bool isUpload = await uploader.upload(notaCreditoElectronica, xmlInBase64, token, configuracion.UrlFacturacion);

                        if (isUpload)
                        {
                            RespuestasFacturacion respuesta = uploader.RespuestaFacturacion;
                            // A failed save throws, and the catch below returns null.
                            registroHistorial = createRegistro(notaCreditoElectronica, creditMemo, respuesta, xmlInUtf8, medioPagoTmp, memoTmp);
                            saveRegistroHistorial(registroHistorial);
                        }
                        else
                        {
                            LogErrores = uploader.LogErrores;
                        }
                    }
                    else
                    {
                        // LogErrores is still empty at this point, so this effectively sets it to
                        // the token's failure description.
                        LogErrores += tokenHacienda.FailDescription;
                    }
                }
            }
            catch (Exception ex)
            {
                LogErrores = ex.ToString();
                registroHistorial = null;
                Console.WriteLine($"Error: {ex}");
            }

            return registroHistorial;
        }

        /// <summary>
        /// Increments NumeroComprobanteActualCreditMemo and adds the history row in one
        /// SaveChanges, so both persist or neither. Exceptions are printed and rethrown.
        /// </summary>
        private void saveRegistroHistorial(RegistroHistorial registroHistorial)
        {
            try
            {
                using (var context = new EFDbContext())
                {
                    Empresa empresa = context.Empresas.FirstOrDefault();
                    empresa.NumeroComprobanteActualCreditMemo++;
                    context.HistorialFactura.Add(registroHistorial);
                    context.SaveChanges();
                }
            }
            catch (Exception ex) 
            {
                Console.WriteLine("Error al guardar registro: " + ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the document with an explicit UTF-8 declaration, signed only when includeSign is
        /// true, or null if anything throws; the error is printed but not stored in LogErrores.
        /// </summary>
        public XDocument BuildXml(NotaCreditoElectronica notaCreditoElectronica, CreditMemo creditMemo, bool includeSign = false)
        {
            XDocument xDocument = null;

            try
            {
                XmlNotaCreditoElectronica xmlObj = new XmlNotaCreditoElectronica();
                XElement xElement = xmlObj.createXml(notaCreditoElectronica);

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

        /// <summary>
        /// The response must be non-null, because JsonEnvio and the status fields are read without
        /// null checks. A missing XML answer is stored as the text "null", a missing receptor email
        /// as "NoDefinido" and a null memo or payment method as an empty string.
        /// </summary>
        private RegistroHistorial createRegistro(NotaCreditoElectronica notaCreditoElectronica, CreditMemo creditMemo, RespuestasFacturacion respuesta, String xml, String medioPagoTmp, String memoTmp)
        {
            RegistroHistorial registro = new RegistroHistorial();
            registro.Clave = notaCreditoElectronica.Clave;
            registro.NumeroConsecutivo = notaCreditoElectronica.NumeroConsecutivo;
            registro.JsonEnvio = respuesta.JsonEnvio;
            registro.JsonRespuesta = respuesta.JsonRespuesta;
            registro.RespuestaXml = respuesta?.XmlRespuesta?.OuterXml ?? "null";
            registro.EstadoFactura = respuesta.EstadoFactura;
            registro.EstatusFactura = respuesta.EstatusFactura;
            registro.FacturaXml = xml;
            registro.TxnID = creditMemo.TxnID;
            registro.FechaCreacion = DateTime.Now;
            registro.TipoDocumento = RegistroHistorial.TIPO_DOC_NOTACREDITO;
            registro.FechaEmision = DateTime.Now;
            registro.NombreEmpresaEmisor = notaCreditoElectronica.Emisor.Nombre;
            registro.TipoIdentificacion = notaCreditoElectronica.Emisor.Identificacion.Tipo.ToString();
            registro.NombreEmpresaReceptor = notaCreditoElectronica.Receptor.Nombre;
            registro.CedulaJuridica = notaCreditoElectronica.Emisor.Identificacion.Numero.ToString();
            registro.CorreoElectronico = notaCreditoElectronica.Emisor.CorreoElectronico;
            registro.CorreoElectronicoCustomer = notaCreditoElectronica?.Receptor?.CorreoElectronico ?? "NoDefinido";
            registro.InvoiceQbs = creditMemo.RefNumber;
            registro.CustomerRef = creditMemo.CustomerRef;
            registro.NumeroItems = creditMemo.Items.Count;
            registro.Total = creditMemo.Total;
            registro.Moneda = creditMemo.Moneda;
            registro.CondicionVenta = notaCreditoElectronica.CondicionVenta;
            registro.MedioPago = medioPagoTmp ?? ""; 

            registro.Memo = memoTmp ?? "";
            registro.Terminos = creditMemo.Terminos;
            return registro;
        }

        /// <summary>
        /// Blocks on the token request through .Result and returns null when consultar reports
        /// failure; callers still check IsFail on a non-null token.
        /// </summary>
        private TokenHacienda consultarTokenHacienda()
        {
            Empresa empresaEmisor = getMiEmpresa();
            Configuracion configuracion = configRepository.getConfiguracion();

            TokenHacienda tokenHacienda = new TokenHacienda();
            bool isSuccess = tokenHacienda.consultar(empresaEmisor.ApiUsuario, empresaEmisor.ApiClave, configuracion.Produccion).Result;

            if (!isSuccess)
            {
                tokenHacienda = null;
            }

            return tokenHacienda;
        }

        /// <summary>
        /// Signs with the certificate path and password stored on the first Empresa; a missing
        /// Empresa throws, and BuildXml then returns null.
        /// </summary>
        private XDocument signXml(XDocument xDocument)
        {
            // Firmamos el documento con la factura electronica
            AlgoritmoFirmaElectronica algoritmoFirmaElectronica = new AlgoritmoFirmaElectronica(xDocument);

            Empresa empresaEmisor = getMiEmpresa();

            string rutaCertificadoDigital = empresaEmisor.RutaCertificado;
            string claveCertificadoDigital = empresaEmisor.PasswordCertificado;
            return algoritmoFirmaElectronica.firmar(rutaCertificadoDigital, claveCertificadoDigital);
        }

        /// <summary>
        /// Every caller uses the first Empresa, giving null when the repository is empty.
        /// </summary>
        private Empresa getMiEmpresa()
        {
            return empresaRepository.Empresas.FirstOrDefault();
        }
    }
}

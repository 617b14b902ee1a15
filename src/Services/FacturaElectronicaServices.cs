/*
 * Issues electronic invoices and debit notes and queries their status, recording each accepted
 * submission as a RegistroHistorial row. Facturar builds the document through BuildXml, which
 * picks the invoice or debit-note generator, appends an Otros node and signs the result. It then
 * gets an access token, turns the XML into UTF-8 text and Base64, uploads it and, on success,
 * saves the history row together with an incremented invoice counter. Consultar gets a token and
 * asks the status service about an existing Clave, copying the answer onto the given record. Both
 * methods reset LogErrores to empty on entry and report most failures through it and their return
 * value rather than by throwing.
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
    public class FacturaElectronicaServices : IFacturaElectronicaServices
    {
        IEmpresaCRRepository empresaRepository;
        IConfiguracionRepository configRepository;
        /// <summary>
        /// Created once in the constructor, and it carries the outcome of its last query:
        /// EstatusFactura, EstadoFactura, JsonRespuesta, XmlRespuesta and LogErrores are read from
        /// it right after each awaited Consultar call.
        /// </summary>
        WebServiceEstatusFacturacion webServicesEstatus;

        /// <summary>
        /// Reads the configuration at once, so getConfiguracion() must return a non-null value
        /// here, and this instance keeps the UrlFacturacion it saw at construction.
        /// </summary>
        public FacturaElectronicaServices(IEmpresaCRRepository empresaRepository, IConfiguracionRepository configRepository)
        {
            this.empresaRepository = empresaRepository;
            this.configRepository = configRepository;
            String urlFacturacion = this.configRepository.getConfiguracion().UrlFacturacion; 
            this.webServicesEstatus = new WebServiceEstatusFacturacion(urlFacturacion);
        }

        /// <summary>
        /// Returns true only when a usable token was obtained and the status query succeeded;
        /// registroHistorial is then updated in memory only, so persisting it is left to the
        /// caller.
        /// </summary>
        public async Task<bool> Consultar(RegistroHistorial registroHistorial) 
        {
            
            bool consultadoConExito = false;
            LogErrores = "";

            // The token is fetched before the try block, so an exception while loading the Empresa
            // or requesting the token reaches the caller instead of becoming a false result.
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
                            registroHistorial.EstatusFactura = webServicesEstatus?.EstatusFactura ?? "";
                            registroHistorial.EstadoFactura = webServicesEstatus?.EstadoFactura ?? "";
                            registroHistorial.JsonRespuesta = webServicesEstatus?.JsonRespuesta ?? "";
                            registroHistorial.RespuestaXml = webServicesEstatus?.XmlRespuesta?.OuterXml ?? "";

                            LogRepository.append($"Consultado con exito. Produccion: {isProduccion}");
                        }
                        else 
                        {
                            LogErrores = webServicesEstatus.LogErrores;
                            Console.WriteLine($"No consultado con exito: {LogErrores}");
                        }
                    }
                    else 
                    {
                        LogErrores = "Error al obtener token";
                        Console.WriteLine($"{LogErrores}");
                    }
                }
            }
            catch (Exception ex)
            {
                LogErrores = $"Error: {ex}";
                Console.WriteLine($"Error en FacturaElectronicaServices: {ex}");
                LogRepository.append($"ex: {ex}");
                consultadoConExito = false;
            }

            return consultadoConExito;
        }

        public string LogErrores { get; set; }

        /// <summary>
        /// Returns the saved record on success and null otherwise, with the reason in LogErrores;
        /// isNotaDebito selects both the debit-note XML generator and the TipoDocumento stored on
        /// the record.
        /// </summary>
        public async Task<RegistroHistorial> Facturar(FacturaElectronica facturaElectronica, Invoice invoice, bool isNotaDebito = false, string archivosAsjuntos = "")
        {
            RegistroHistorial registroHistorial = null;
            LogErrores = "";

            Empresa empresaEmisor = getMiEmpresa();
            Configuracion configuracion = configRepository.getConfiguracion();

            UploaderFacturaElectronica uploader = new UploaderFacturaElectronica(configuracion.Produccion);

            String medioPagoTmp = facturaElectronica.MedioPago; // Se utiliza para poder guardar en la bd.

           
            // MedioPago and Memo are captured before BuildXml runs, so the record keeps the values
            // the document held on entry.
            String memoTmp = facturaElectronica.Memo;

            // Built and signed before the try block; BuildXml catches its own errors and returns
            // null, which the check below turns into an exception and a null result.
            XDocument xml = this.BuildXml(facturaElectronica, invoice, true, isNotaDebito);

            

            try
            {
                // Clave must be exactly 50 characters and NumeroConsecutivo exactly 20; any other
                // length, or a null value through Length, ends in the catch and a null result.
                if (facturaElectronica.Clave.Length != 50)
                    throw new Exception($"Revise la configuracion de su empresa. Error al general la clave. Length: {facturaElectronica.Clave}");

                if (facturaElectronica.NumeroConsecutivo.Length != 20)
                    throw new Exception($"Revise la configuracion de su empresa. Error al general la clave. Length: {facturaElectronica.NumeroConsecutivo}");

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

                        // The UTF-8 string is kept for the history record's FacturaXml, while its
                        // Base64 form is what gets uploaded.
                        var encodeDocument = new EncodeDocument();
                        var xmlInUtf8 = encodeDocument.parseToUtf8(xml);
                        var xmlInBase64 = encodeDocument.parseBase64(xmlInUtf8);

                        // Si la subida fue exitosa creamos un registro
                        bool isUpload = await uploader.upload(facturaElectronica, xmlInBase64, token, configuracion.UrlFacturacion);

                        if (isUpload)
                        {
                            RespuestasFacturacion respuesta = uploader.RespuestaFacturacion;

                            // The counter increment and the new history row go through one
                            // SaveChanges on a fresh context, so they are stored together; if this
                            // step throws, the method returns null even though the upload was
                            // already accepted.
                            using (var context = new EFDbContext())
                            {
                                registroHistorial = createRegistro(facturaElectronica, invoice, respuesta, xmlInUtf8, medioPagoTmp, memoTmp, archivosAsjuntos, isNotaDebito);
                                Empresa empresa = context.Empresas.FirstOrDefault();
                                empresa.NumeroComprobanteActual++;
                                context.HistorialFactura.Add(registroHistorial);
                                context.SaveChanges();
                            }
                        }
                        else
                        {
                            LogErrores = uploader.LogErrores;
                        }
                    }
                    else 
                    {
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
            finally
            {
                
                // Runs on every outcome, success included, and overwrites fail.xml in the working
                // directory with the built document; when xml is null, Save throws and the inner
                // catch only prints it.
                try 
                {
                    var path = "fail.xml";
                    Console.WriteLine("PRe: " + path);
                    xml.Save(path);
                    Console.WriteLine("Post: " + path);
                }
                catch (Exception ex) 
                {
                    Console.WriteLine(ex);
                }
            }            

            return registroHistorial;
        }

        /// <summary>
        /// Returns the document, signed when includeSign is true, or null if generation or signing
        /// throws, with the exception text in LogErrores; no XML declaration is added here.
        /// </summary>
        public XDocument BuildXml(FacturaElectronica facturaElectronica, Invoice invoice, bool includeSign = false, bool isNotaDebito = false)
        {
            XDocument xDocument = null;

            try 
            {
                XmlFacturaElectronica xmlObj = new XmlFacturaElectronica();
                XmlNotaDeDebitoCredito xmlNotaDebito = new XmlNotaDeDebitoCredito();
                XElement xElement = isNotaDebito? xmlNotaDebito.createXml(facturaElectronica): xmlObj.createXml(facturaElectronica);

                xDocument = new XDocument(xElement);

                if (this.includeNodeOtros(facturaElectronica))
                {
                    // Procesamos la logica del nodo Otros para este receptor
                    var xmlOtros = new XmlOtros();
                    xmlOtros.appendOtros(xDocument, facturaElectronica.Otros);
                }
                else 
                {
                    // Solo agregamos para que el nodo se coloque en orden
                    var xmlOtros = new XmlOtros();
                    xmlOtros.appendOtros(xDocument, null);
                }

                if (includeSign)
                {
                    xDocument = signXml(xDocument);
                }
            }
            catch (Exception ex)
            {
                xDocument = null;
                LogErrores = ex.ToString();
                Console.WriteLine($"Error: {ex}");
            }


            return xDocument;
        }

        /// <summary>
        /// Upper-cases the receptor's name and tests whether it contains a fixed company name, so
        /// differences in case or surrounding text still match; a null Receptor or Nombre throws,
        /// and BuildXml then returns null.
        /// </summary>
        private bool includeNodeOtros(FacturaElectronica facturaElectronica)
        {
            return facturaElectronica.Receptor.Nombre.ToUpper().Contains("AUTO MERCADO S.A");
        }

        /// <summary>
        /// The response may be null: the JSON fields then become empty strings, RespuestaXml
        /// becomes the text "null" and both status fields stay null. FechaCreacion and FechaEmision
        /// come from two separate local DateTime.Now reads.
        /// </summary>
        private RegistroHistorial createRegistro(FacturaElectronica facturaElectronica, Invoice invoice, RespuestasFacturacion respuesta, String xml, String medioPagoTmp, String memoTmp, String archivosAsjuntos, bool isNotaDebito)
        {
            String tipoDocumento = isNotaDebito ? RegistroHistorial.TIPO_DOC_NOTADEBITO : RegistroHistorial.TIPO_DOC_FACTURA;

            RegistroHistorial registro = new RegistroHistorial();
            registro.Clave = facturaElectronica.Clave;
            registro.NumeroConsecutivo = facturaElectronica.NumeroConsecutivo;
            registro.JsonEnvio = respuesta?.JsonEnvio ?? "";
            registro.JsonRespuesta = respuesta?.JsonRespuesta ?? "";
            registro.RespuestaXml = respuesta?.XmlRespuesta?.OuterXml ?? "null";
            registro.EstadoFactura = respuesta?.EstadoFactura;
            registro.EstatusFactura = respuesta?.EstatusFactura;
            registro.FacturaXml = xml;
            registro.TxnID = invoice.TxnID;
            registro.FechaCreacion = DateTime.Now;
            registro.TipoDocumento = tipoDocumento;
            registro.FechaEmision = DateTime.Now;
            registro.NombreEmpresaEmisor = facturaElectronica.Emisor.Nombre;
            registro.TipoIdentificacion = facturaElectronica.Emisor.Identificacion.Tipo.ToString();
            registro.NombreEmpresaReceptor = facturaElectronica.Receptor.Nombre;
            registro.CedulaJuridica = facturaElectronica.Emisor.Identificacion.Numero.ToString();
            registro.CorreoElectronico = facturaElectronica.Emisor.CorreoElectronico;
            registro.CorreoElectronicoCustomer = facturaElectronica.Receptor.CorreoElectronico ?? "Sin Correo";
            registro.InvoiceQbs = invoice.RefNumber;
            registro.CustomerRef = invoice.CustomerRef;
            registro.NumeroItems = invoice.Items.Count;
            registro.Total = invoice.Total;
            registro.Moneda = invoice.Moneda;
            registro.CondicionVenta = facturaElectronica.CondicionVenta;
            registro.MedioPago = medioPagoTmp ?? "";
            registro.Terminos = invoice.Terminos;
            registro.OtrasSenas = facturaElectronica.Receptor.OtrasSenas;
            registro.Memo = memoTmp;
            registro.PlazoCredito = facturaElectronica.PlazoCredito;

            registro.ArchivosAdjuntos = archivosAsjuntos;
            return registro;
        }

        /// <summary>
        /// Blocks on the asynchronous request through .Result and returns null when consultar
        /// reports failure; a non-null token can still have IsFail set, so callers check both.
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

        public XDocument signXml(XDocument xDocument)
        {
            // Firmamos el documento con la factura electronica
            AlgoritmoFirmaElectronica algoritmoFirmaElectronica = new AlgoritmoFirmaElectronica(xDocument);

            Empresa empresaEmisor = getMiEmpresa();

            string rutaCertificadoDigital = empresaEmisor.RutaCertificado;
            string claveCertificadoDigital = empresaEmisor.PasswordCertificado;
            return algoritmoFirmaElectronica.firmar(rutaCertificadoDigital, claveCertificadoDigital);
        }

        /// <summary>
        /// Every caller takes the first Empresa, giving null when the repository is empty.
        /// </summary>
        private Empresa getMiEmpresa()
        {
            return empresaRepository.Empresas.FirstOrDefault();
        }

    }
}

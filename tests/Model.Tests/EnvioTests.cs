/*
 * Runs the library's services end to end against the Hacienda program that Entorno starts. Each
 * test sends an invoice, a debit note, a credit note or a receiver message, then checks the
 * returned RegistroHistorial, the row saved with state aceptado, and which Empresa counter moved.
 * Failures are checked by their effects: a null or false result, the text left in LogErrores and a
 * counter that didn't move. Tests that break the environment with a wrong API password or an
 * unopenable database path restore it in finally, since every test shares Entorno's one database
 * and Empresa.
 */
using Model.Concrete;
using Model.Entities;
using Model.Services;
using Xunit;

namespace Model.Tests
{
    /// <summary>Sending documents to the reception API's stand-in and refreshing their state.</summary>
    public class EnvioTests
    {
        /// <summary>
        /// Reads through a new context, so it sees only what the service committed. Matching Id and
        /// Clave ties the row to this call, since other tests add rows to the same table.
        /// </summary>
        static bool Guardado(RegistroHistorial registro)
        {
            using var context = new EFDbContext();
            return context.HistorialFactura.Any(r => r.Id == registro.Id && r.Clave == registro.Clave && r.EstadoFactura == "aceptado");
        }

        [Theory]
        [InlineData(false, "<FacturaElectronica")]
        [InlineData(true, "<NotaDebitoElectronica")]
        public async Task FacturarRegistraElDocumentoAceptadoYAvanzaElConsecutivo(bool isNotaDebito, string raiz)
        {
            int antes = Entorno.Empresa().NumeroComprobanteActual;
            FacturaElectronicaServices servicio = Entorno.Facturas();

            RegistroHistorial registro = await servicio.Facturar(Entorno.Documento<FacturaElectronica>(), Entorno.Factura<Invoice>(), isNotaDebito);

            // LogErrores is the assertion message, so a null result reports the service's own
            // cause.
            Assert.True(registro != null, servicio.LogErrores);
            Assert.StartsWith("<?xml", registro.FacturaXml);
            Assert.Contains(raiz, registro.FacturaXml);
            // TipoDocumento is the expected root name without its leading <, for example
            // FacturaElectronica.
            Assert.Equal(raiz.Substring(1), registro.TipoDocumento);
            // Recepcion sends respuesta-xml in base64, so finding <Clave> here means the stored
            // text is the decoded MensajeHacienda.
            Assert.Contains("<Clave>", registro.RespuestaXml);
            Assert.Equal(2, registro.NumeroItems);
            Assert.True(Guardado(registro));
            // The invoice and the debit-note case both advance NumeroComprobanteActual by exactly
            // one.
            Assert.Equal(antes + 1, Entorno.Empresa().NumeroComprobanteActual);
        }

        [Fact]
        public async Task FacturarNotaCreditoRegistraLaNotaAceptadaYAvanzaSuConsecutivo()
        {
            Empresa antes = Entorno.Empresa();
            NotaCreditoElectronicaServices servicio = Entorno.NotasCredito();

            RegistroHistorial registro = await servicio.Facturar(Entorno.Documento<NotaCreditoElectronica>(), Entorno.Factura<CreditMemo>());

            Assert.True(registro != null, servicio.LogErrores);
            Assert.Equal(RegistroHistorial.TIPO_DOC_NOTACREDITO, registro.TipoDocumento);
            Assert.True(Guardado(registro));
            // A credit note moves only its own counter; the next line checks that the invoice
            // counter stays put.
            Assert.Equal(antes.NumeroComprobanteActualCreditMemo + 1, Entorno.Empresa().NumeroComprobanteActualCreditMemo);
            Assert.Equal(antes.NumeroComprobanteActual, Entorno.Empresa().NumeroComprobanteActual);

            // The database can't be opened when the row is saved: the accepted note isn't reported as saved.
            servicio = Entorno.NotasCredito();
            string baseDeDatos = Environment.GetEnvironmentVariable("FACTURACION_DB");
            // A directory path is given where a database file is expected. A fresh Documento keeps
            // the clave new, so only the save step can fail.
            Environment.SetEnvironmentVariable("FACTURACION_DB", Path.GetDirectoryName(baseDeDatos));
            try
            {
                Assert.Null(await servicio.Facturar(Entorno.Documento<NotaCreditoElectronica>(), Entorno.Factura<CreditMemo>()));
                Assert.Contains("SqliteException", servicio.LogErrores);
            }
            finally
            {
                // Restored in finally so later tests, which read the same variable, reach the real
                // file again.
                Environment.SetEnvironmentVariable("FACTURACION_DB", baseDeDatos);
            }
        }

        [Fact]
        public async Task MensajeReceptorRegistraElMensajeAceptadoYAvanzaSuConsecutivo()
        {
            int antes = Entorno.Empresa().NumeroComprobanteActualRecepcionDocumento;
            MensajeReceptorServices servicio = Entorno.Mensajes();

            RegistroHistorial registro = await servicio.Consultar(Entorno.Mensaje());

            Assert.True(registro != null, servicio.LogErrores);
            Assert.Equal(RegistroHistorial.TIPO_RECEPCION, registro.TipoDocumento);
            // Because the JSON carries consecutivoReceptor, Recepcion keys this message as
            // clave-consecutivoReceptor.
            Assert.Contains("\"consecutivoReceptor\":\"00100001050000000001\"", registro.JsonEnvio);
            Assert.True(Guardado(registro));
            Assert.Equal(antes + 1, Entorno.Empresa().NumeroComprobanteActualRecepcionDocumento);
        }

        [Fact]
        public async Task ConsultarRefrescaElEstadoDeUnDocumentoEnviado()
        {
            FacturaElectronicaServices facturas = Entorno.Facturas();
            NotaCreditoElectronicaServices notas = Entorno.NotasCredito();
            RegistroHistorial factura = await facturas.Facturar(Entorno.Documento<FacturaElectronica>(), Entorno.Factura<Invoice>());
            RegistroHistorial nota = await notas.Facturar(Entorno.Documento<NotaCreditoElectronica>(), Entorno.Factura<CreditMemo>());
            foreach (RegistroHistorial registro in new[] { factura, nota })
            {
                // Clearing these three fields shows that Consultar fills them again from the GET
                // answer rather than keeping what Facturar set.
                registro.EstadoFactura = registro.EstatusFactura = registro.RespuestaXml = null;
            }

            Assert.True(await facturas.Consultar(factura), facturas.LogErrores);
            Assert.True(await notas.Consultar(nota), notas.LogErrores);

            foreach (RegistroHistorial registro in new[] { factura, nota })
            {
                Assert.Equal("aceptado", registro.EstadoFactura);
                // 200 matches the status of Recepcion's GET answer, and aceptado comes from its
                // ind-estado for a valid signature.
                Assert.Equal("200", registro.EstatusFactura);
                Assert.Contains(registro.Clave, registro.RespuestaXml);
            }
        }

        [Fact]
        public async Task UnaClaveApiErradaNoEnviaNiConsultaYDiceLaCausa()
        {
            // Sent first with the right password, so there is a record to query once the password
            // is wrong.
            RegistroHistorial enviado = await Entorno.Facturas().Facturar(Entorno.Documento<FacturaElectronica>(), Entorno.Factura<Invoice>());
            int antes = Entorno.Empresa().NumeroComprobanteActual;
            // From here the token endpoint rejects every request with 401 and error_description
            // Invalid user credentials.
            Entorno.CambiarApiClave("errada");
            try
            {
                FacturaElectronicaServices facturas = Entorno.Facturas();
                NotaCreditoElectronicaServices notas = Entorno.NotasCredito();
                MensajeReceptorServices mensajes = Entorno.Mensajes();

                Assert.False(await facturas.Consultar(enviado));
                // Consultar reports a generic token message, while Facturar and the receiver
                // message pass on the error_description from the 401 body.
                Assert.Equal("Error al obtener token", facturas.LogErrores);
                Assert.False(await notas.Consultar(enviado));
                Assert.Equal("Error al obtener token", notas.LogErrores);

                Assert.Null(await facturas.Facturar(Entorno.Documento<FacturaElectronica>(), Entorno.Factura<Invoice>()));
                Assert.Equal("Invalid user credentials", facturas.LogErrores);
                Assert.Null(await mensajes.Consultar(Entorno.Mensaje()));
                Assert.Equal("Invalid user credentials", mensajes.LogErrores);
            }
            finally
            {
                Entorno.CambiarApiClave(Entorno.Clave);
            }
            // The rejected sign-ins left the invoice counter where it was.
            Assert.Equal(antes, Entorno.Empresa().NumeroComprobanteActual);
        }

        [Fact]
        public async Task UnaClaveCortaORepetidaNoSeRegistra()
        {
            FacturaElectronicaServices servicio = Entorno.Facturas();
            FacturaElectronica corta = Entorno.Documento<FacturaElectronica>();
            // Dropping the first digit leaves 49 digits, short of the 50 that Recepcion also
            // demands.
            corta.Clave = corta.Clave.Substring(1);

            Assert.Null(await servicio.Facturar(corta, Entorno.Factura<Invoice>()));
            Assert.Contains("Error al general la clave", servicio.LogErrores);

            FacturaElectronica repetida = Entorno.Documento<FacturaElectronica>();
            Assert.NotNull(await servicio.Facturar(repetida, Entorno.Factura<Invoice>()));
            int antes = Entorno.Empresa().NumeroComprobanteActual;
            // The second send reuses the clave, so Recepcion's TryAdd fails and it answers 400
            // with the cause El comprobante ya fue recibido. The next assertions find both in
            // LogErrores and see that the counter didn't advance.
            Assert.Null(await servicio.Facturar(repetida, Entorno.Factura<Invoice>()));
            Assert.Contains("400", servicio.LogErrores);
            Assert.Contains("ya fue recibido", servicio.LogErrores);
            Assert.Equal(antes, Entorno.Empresa().NumeroComprobanteActual);
        }
    }
}

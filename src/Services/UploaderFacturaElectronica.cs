/*
 * Sends a signed, base64-encoded document to the reception API and then reads its state back.
 * upload builds the JSON body from the clave and the issuer's identification through crearEnvio,
 * and enviar posts it; when the post is accepted, enviar queries WebServiceEstatusFacturacion and
 * stores the sent JSON together with that answer. Subclasses reuse crearEnvio and enviar with
 * extra body fields and their own lookup key. RespuestaFacturacion and LogErrores are instance
 * state that later calls overwrite, so read them right after the call that set them.
 */
using Model.Entities;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Model.Services
{
    /// <summary>
    /// Uploads a signed invoice or debit note to the reception API and reads back its state.
    /// </summary>
    public class UploaderFacturaElectronica
    {
        private static readonly HttpClient http = new HttpClient();
        /// <summary>
        /// Passed through to the state query; the receiver-message subclass also uses it when
        /// requesting tokens.
        /// </summary>
        protected readonly bool produccion;

        public RespuestasFacturacion RespuestaFacturacion { get; set; }
        public string LogErrores { get; set; }

        public UploaderFacturaElectronica(bool produccion)
        {
            this.produccion = produccion;
        }

        /// <summary>
        /// The token must already be obtained, and url must end in a slash because paths are
        /// appended to it as they are: .../v1/ plus recepcion gives .../v1/recepcion.
        /// </summary>
        public Task<bool> upload(FacturaElectronica documento, string xmlBase64, string token, string url)
        {
            // Emisor and its Identificacion are dereferenced here, so both must be set.
            Identificacion emisor = documento.Emisor.Identificacion;
            JsonObject envio = crearEnvio(documento.Clave, emisor.Tipo, emisor.Numero, xmlBase64);
            return enviar(envio, documento.Clave, token, url);
        }

        /// <summary>
        /// The fecha field is the local send time with its +hh:mm offset, taken from
        /// DateTimeOffset.Now rather than from the document.
        /// </summary>
        protected static JsonObject crearEnvio(string clave, string tipoIdentificacion, string numeroIdentificacion, string xmlBase64)
        {
            return new JsonObject
            {
                ["clave"] = clave,
                ["fecha"] = DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                ["emisor"] = new JsonObject
                {
                    ["tipoIdentificacion"] = tipoIdentificacion,
                    ["numeroIdentificacion"] = numeroIdentificacion
                },
                ["comprobanteXml"] = xmlBase64
            };
        }

        /// <summary>
        /// POSTs {url}recepcion. On 201/202 queries the state under llave, fills
        /// RespuestaFacturacion and returns true; else sets LogErrores and returns false.
        /// </summary>
        protected async Task<bool> enviar(JsonObject envio, string llave, string token, string url)
        {
            string jsonEnvio = envio.ToJsonString();
            var request = new HttpRequestMessage(HttpMethod.Post, $"{url}recepcion")
            {
                Content = new StringContent(jsonEnvio, Encoding.UTF8, "application/json")
            };
            // The token is sent under the bearer scheme in the Authorization header.
            request.Headers.Authorization = new AuthenticationHeaderValue("bearer", token);

            using (HttpResponseMessage response = await http.SendAsync(request).ConfigureAwait(false))
            {
                int estatus = (int)response.StatusCode;
                // Only 201 and 202 mean the document was received; any other status, 200 included,
                // counts as a failure here.
                if (estatus != 201 && estatus != 202)
                {
                    // On failure RespuestaFacturacion is not touched, so it may still hold an
                    // earlier call's answer.
                    LogErrores = WebServiceEstatusFacturacion.describirError(response);
                    return false;
                }
            }

            // The state may not be ready yet; the document was received all the same.
            var webServiceEstatus = new WebServiceEstatusFacturacion(url);
            // The query's result is ignored: when the query fails, this method still returns true
            // and the state fields come from a fresh query object, so they stay null.
            await webServiceEstatus.Consultar(token, llave, produccion).ConfigureAwait(false);
            RespuestaFacturacion = new RespuestasFacturacion
            {
                JsonEnvio = jsonEnvio,
                JsonRespuesta = webServiceEstatus.JsonRespuesta,
                XmlRespuesta = webServiceEstatus.XmlRespuesta,
                EstadoFactura = webServiceEstatus.EstadoFactura,
                EstatusFactura = webServiceEstatus.EstatusFactura
            };
            return true;
        }
    }
}

/*
 * Queries the reception API for one document's state and exposes the parsed answer through its
 * properties: the raw JSON, the ind-estado value, the status code as text and the decoded answer
 * XML. The base url is set per instance and must end in a slash, since path segments are appended
 * to it. describirError is shared with the uploaders so that every failed response is described in
 * the same way. After a failure the answer properties keep whatever they held before.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml;

namespace Model.Services
{
    /// <summary>
    /// Queries the state of a sent document at the reception API.
    /// </summary>
    public class WebServiceEstatusFacturacion
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly string url;

        public string JsonRespuesta { get; set; }
        public string EstadoFactura { get; set; }
        public string EstatusFactura { get; set; }
        public XmlDocument XmlRespuesta { get; set; }
        public string LogErrores { get; set; }

        public WebServiceEstatusFacturacion(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// GETs {url}recepcion/{clave}. On 200 fills the answer and returns true; else sets
        /// LogErrores and returns false.
        /// </summary>
        public async Task<bool> Consultar(string token, string clave, bool isProduccion)
        {
            // The key goes into the path unescaped; for receiver messages it has the form
            // clave-consecutive.
            var request = new HttpRequestMessage(HttpMethod.Get, $"{url}recepcion/{clave}");
            request.Headers.Authorization = new AuthenticationHeaderValue("bearer", token);

            using (HttpResponseMessage response = await http.SendAsync(request).ConfigureAwait(false))
            {
                // Any 2xx status passes this check, not only 200.
                if (!response.IsSuccessStatusCode)
                {
                    LogErrores = describirError(response);
                    return false;
                }

                JsonRespuesta = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // The status code as decimal text, such as "200".
                EstatusFactura = ((int)response.StatusCode).ToString();
                using (JsonDocument documento = JsonDocument.Parse(JsonRespuesta))
                {
                    JsonElement raiz = documento.RootElement;
                    // Null when the answer has no ind-estado, for instance when the state is not
                    // ready yet.
                    EstadoFactura = raiz.TryGetProperty("ind-estado", out JsonElement estado) ? estado.GetString() : null;
                    // Cleared first so that an answer without respuesta-xml does not keep the XML
                    // from an earlier query.
                    XmlRespuesta = null;
                    if (raiz.TryGetProperty("respuesta-xml", out JsonElement respuestaXml))
                    {
                        XmlRespuesta = new XmlDocument();
                        // The field is base64 of UTF-8 XML; malformed base64 or XML throws out of
                        // Consultar.
                        XmlRespuesta.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(respuestaXml.GetString())));
                    }
                }
                return true;
            }
        }

        /// <summary>The status code and the API's X-Error-Cause header, when it sent one.</summary>
        internal static string describirError(HttpResponseMessage response)
        {
            // Only the first header value is used, and an empty string when the header is absent.
            string causa = response.Headers.TryGetValues("X-Error-Cause", out var valores) ? valores.First() : "";
            // A 401 without the header gives "401 Unauthorized: " with nothing after the colon.
            return $"{(int)response.StatusCode} {response.StatusCode}: {causa}";
        }
    }
}

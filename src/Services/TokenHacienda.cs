/*
 * Fetches an access token from the tax authority's identity server, leaving the outcome in
 * accessToken, IsFail and FailDescription for the caller to read once consultar completes. Each
 * instance keeps only its last outcome, while the HTTP client is static and shared by all of them.
 * The leer helper pulls one string property out of a JSON body.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Model.Services
{
    /// <summary>
    /// Asks the tax authority's sign-in server for an access token (password grant). The endpoint
    /// is env HACIENDA_IDP_URL, else the real one for staging or production.
    /// </summary>
    public class TokenHacienda
    {
        private static readonly HttpClient http = new HttpClient();

        public string accessToken { get; set; }
        public bool IsFail { get; set; }
        public string FailDescription { get; set; }

        /// <summary>
        /// Returns false only when no answer came. A refusal returns true with IsFail and
        /// FailDescription set.
        /// </summary>
        public async Task<bool> consultar(string usuario, string clave, bool produccion)
        {
            // One flag chooses both the realm and the client_id: production uses rut with
            // api-prod, staging uses rut-stag with api-stag.
            string realm = produccion ? "rut" : "rut-stag";
            // The environment variable replaces the whole URL, realm included, so when it is set
            // the flag affects only client_id.
            string url = Environment.GetEnvironmentVariable("HACIENDA_IDP_URL")
                ?? $"https://idp.comprobanteselectronicos.go.cr/auth/realms/{realm}/protocol/openid-connect/token";
            var formulario = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password",
                ["client_id"] = produccion ? "api-prod" : "api-stag",
                ["username"] = usuario,
                ["password"] = clave
            });

            try
            {
                using (HttpResponseMessage response = await http.PostAsync(url, formulario).ConfigureAwait(false))
                {
                    string cuerpo = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // Any status outside 2xx counts as a refusal.
                    IsFail = !response.IsSuccessStatusCode;
                    if (IsFail)
                    {
                        // The server's error_description is used first; if the body is not JSON or
                        // lacks it, a 401 gives "401 " followed by the raw body.
                        FailDescription = leer(cuerpo, "error_description") ?? $"{(int)response.StatusCode} {cuerpo}";
                    }
                    else
                    {
                        // This can still be null if a success body lacks access_token, and IsFail
                        // stays false in that case.
                        accessToken = leer(cuerpo, "access_token");
                    }
                }
                return true;
            }
            catch (HttpRequestException)
            {
                // Only connection-level failures land here; a timeout surfaces from HttpClient as
                // a TaskCanceledException and is not caught.
                return false;
            }
        }

        private static string leer(string json, string propiedad)
        {
            try
            {
                using (JsonDocument documento = JsonDocument.Parse(json))
                {
                    // Null when the property is absent; a body that is not valid JSON also ends in
                    // null through the catch below.
                    return documento.RootElement.TryGetProperty(propiedad, out JsonElement valor) ? valor.GetString() : null;
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}

/*
 * Sends a receiver message. It gets a fresh token from the company's API credentials and encodes
 * the signed XML as UTF-8, then base64. It extends the base body with the receptor's id and
 * consecutive number and leaves the post and the state query to the base class's enviar.
 */
using Model.Entities;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Model.Services
{
    /// <summary>
    /// Uploads a signed receiver message with a token of its own. The API keys it by clave and
    /// the receiver's consecutive number.
    /// </summary>
    public class UploaderMensajeReceptor : UploaderFacturaElectronica
    {
        public UploaderMensajeReceptor(bool produccion) : base(produccion)
        {
        }

        /// <summary>Returns the answer, or null with the reason in LogErrores.</summary>
        public async Task<RespuestasFacturacion> upload(Empresa empresa, MensajeReceptor mensajeReceptor, XDocument xml, string url)
        {
            var tokenHacienda = new TokenHacienda();
            // Either no answer at all or a refusal aborts the send before anything is posted.
            if (!await tokenHacienda.consultar(empresa.ApiUsuario, empresa.ApiClave, produccion).ConfigureAwait(false))
            {
                LogErrores = "Error al consultar el token de hacienda.";
                return null;
            }
            if (tokenHacienda.IsFail)
            {
                LogErrores = tokenHacienda.FailDescription;
                return null;
            }

            var encodeDocument = new EncodeDocument();
            // The XML is written unindented first, so the base64 covers the same bytes the
            // signature was computed over.
            string xmlBase64 = encodeDocument.parseBase64(encodeDocument.parseToUtf8(xml));
            JsonObject envio = crearEnvio(mensajeReceptor.Clave, mensajeReceptor.TipoIdentificacionEmisor, mensajeReceptor.CedulaEmisor, xmlBase64);
            envio["receptor"] = new JsonObject { ["numeroIdentificacion"] = mensajeReceptor.NumeroCedulaReceptor };
            envio["consecutivoReceptor"] = mensajeReceptor.NumeroConsecutivoReceptor;

            // The state lookup key joins clave and consecutive with a hyphen: clave A and
            // consecutive B give A-B.
            string llave = $"{mensajeReceptor.Clave}-{mensajeReceptor.NumeroConsecutivoReceptor}";
            bool enviado = await enviar(envio, llave, tokenHacienda.accessToken, url).ConfigureAwait(false);
            // enviar fills RespuestaFacturacion only on success.
            return enviado ? RespuestaFacturacion : null;
        }
    }
}

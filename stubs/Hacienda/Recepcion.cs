// Stand-in for Hacienda's reception API (recepcion/v1): receives signed documents, checks their
// clave and signature, and answers their state. A receiver message is keyed by clave-consecutivoReceptor.
using System.Collections.Concurrent;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

static class Recepcion
{
    record Comprobante(string Clave, DateTimeOffset Fecha, bool FirmaValida);

    static readonly ConcurrentDictionary<string, Comprobante> recibidos = new();

    static IResult Rechazar(HttpContext contexto, string causa)
    {
        contexto.Response.Headers["X-Error-Cause"] = causa;
        return Results.BadRequest();
    }

    public static void Map(WebApplication app)
    {
        app.MapPost("/recepcion/v1/recepcion", async (HttpContext contexto) =>
        {
            if (!InicioSesion.Emitido(contexto.Request)) return Results.Unauthorized();

            JsonNode envio = await JsonNode.ParseAsync(contexto.Request.Body);
            string clave = (string)envio["clave"];
            if (clave == null || !Regex.IsMatch(clave, "^[0-9]{50}$")) return Rechazar(contexto, "La clave debe tener 50 digitos");

            var xml = new XmlDocument { PreserveWhitespace = true };
            xml.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String((string)envio["comprobanteXml"])));
            if (xml.DocumentElement["Clave", xml.DocumentElement.NamespaceURI]?.InnerText != clave)
                return Rechazar(contexto, "La clave no coincide con la del comprobante");

            bool firmaValida = false;
            if (xml.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0] is XmlElement firma)
            {
                var signedXml = new SignedXml(xml);
                signedXml.LoadXml(firma);
                // This accepts whatever key the signature carries and checks no schema, while
                // Hacienda also checks that the certificate belongs to the issuer and that the XML
                // fits its schema.
                firmaValida = signedXml.CheckSignature();
            }

            string consecutivoReceptor = (string)envio["consecutivoReceptor"];
            string llave = consecutivoReceptor == null ? clave : $"{clave}-{consecutivoReceptor}";
            if (!recibidos.TryAdd(llave, new Comprobante(clave, DateTimeOffset.Now, firmaValida)))
                return Rechazar(contexto, "El comprobante ya fue recibido");
            return Results.Accepted();
        });

        app.MapGet("/recepcion/v1/recepcion/{llave}", (string llave, HttpContext contexto) =>
        {
            if (!recibidos.TryGetValue(llave, out Comprobante comprobante)) return Rechazar(contexto, "El comprobante no ha sido recibido");

            XNamespace ns = "https://cdn.comprobanteselectronicos.go.cr/xml-schemas/v4.3/mensajeHacienda";
            var mensaje = new XElement(ns + "MensajeHacienda",
                new XElement(ns + "Clave", comprobante.Clave),
                new XElement(ns + "Mensaje", comprobante.FirmaValida ? "1" : "3"),
                new XElement(ns + "DetalleMensaje", comprobante.FirmaValida ? "Aceptado" : "La firma del comprobante no es valida"));
            // The state is final at once here, whereas Hacienda may first answer recibido or
            // procesando before aceptado or rechazado.
            return Results.Json(new Dictionary<string, object>
            {
                ["clave"] = comprobante.Clave,
                ["fecha"] = comprobante.Fecha,
                ["ind-estado"] = comprobante.FirmaValida ? "aceptado" : "rechazado",
                ["respuesta-xml"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(mensaje.ToString()))
            });
        });
    }
}

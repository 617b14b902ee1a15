// Stand-in for SAT's ConsultaCFDIService (SOAP 1.1): reads re, rr, tt and id from the expresion
// impresa and looks the CFDI up in cfdis.json.
using System.Globalization;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.AspNetCore.WebUtilities;

static class ConsultaCFDI
{
    record Cfdi(string Re, string Rr, decimal Tt, string Id, string Estado);

    public static void Map(WebApplication app)
    {
        string datos = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "cfdis.json"));
        Cfdi[] cfdis = JsonSerializer.Deserialize<Cfdi[]>(datos, new JsonSerializerOptions(JsonSerializerDefaults.Web));

        app.MapPost("/ConsultaCFDIService.svc", async (HttpRequest request) =>
        {
            XDocument sobre = await XDocument.LoadAsync(request.Body, LoadOptions.None, CancellationToken.None);
            string expresion = sobre.Descendants().FirstOrDefault(e => e.Name.LocalName == "expresionImpresa")?.Value ?? "";
            var campos = QueryHelpers.ParseQuery(expresion);

            string codigo = "N - 601: La expresión impresa proporcionada no es válida.";
            Cfdi cfdi = null;
            if (new[] { "re", "rr", "tt", "id" }.All(campos.ContainsKey)
                && decimal.TryParse(campos["tt"], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal tt))
            {
                cfdi = cfdis.FirstOrDefault(c => c.Re == campos["re"] && c.Rr == campos["rr"] && c.Tt == tt
                    && string.Equals(c.Id, campos["id"], StringComparison.OrdinalIgnoreCase));
                codigo = cfdi == null ? "N - 602: Comprobante no encontrado." : "S - Comprobante obtenido satisfactoriamente.";
            }

            XNamespace s = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace t = "http://tempuri.org/";
            XNamespace a = "http://schemas.datacontract.org/2004/07/Sat.Cfdi.Negocio.ConsultaCfdi.Servicio";
            // This answer carries only CodigoEstatus and Estado, while SAT's service also returns
            // fields such as EsCancelable and EstatusCancelacion.
            var respuesta = new XElement(s + "Envelope", new XElement(s + "Body",
                new XElement(t + "ConsultaResponse", new XElement(t + "ConsultaResult",
                    new XElement(a + "CodigoEstatus", codigo),
                    cfdi == null ? null : new XElement(a + "Estado", cfdi.Estado)))));
            return Results.Text(respuesta.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
        });
    }
}

/*
 * Queries the ConsultaCFDI service that Entorno starts, through the WCF client over basic HTTP,
 * using one expresion impresa three ways: a known id gives the success code and Vigente, an
 * unknown id gives N - 602, and no id at all gives N - 601.
 */
using System.ServiceModel;
using Model.ServiceCFDI;
using Xunit;

namespace Model.Tests
{
    /// <summary>Querying a CFDI's status at SAT's stand-in through the WCF client.</summary>
    public class ConsultaCFDITests
    {
        [Fact]
        public void ConsultaDaElEstadoDelCfdiOElCodigoDeError()
        {
            var cliente = new ConsultaCFDIServiceClient(new BasicHttpBinding(), new EndpointAddress(Entorno.Raiz + "ConsultaCFDIService.svc"));
            const string expresion = "?re=AAA010101AAA&rr=XAXX010101000&tt=0000001160.000000";

            Acuse vigente = cliente.Consulta(expresion + "&id=5803EB8D-81CD-4557-8719-26632D2FA434");
            Assert.Equal("S - Comprobante obtenido satisfactoriamente.", vigente.CodigoEstatus);
            Assert.Equal("Vigente", vigente.Estado);

            Assert.StartsWith("N - 602", cliente.Consulta(expresion + "&id=00000000-0000-0000-0000-000000000000").CodigoEstatus);
            // Without id, the service's check for all four keys fails before any lookup, so its
            // default 601 code comes back.
            Assert.StartsWith("N - 601", cliente.Consulta(expresion).CodigoEstatus);
        }
    }
}

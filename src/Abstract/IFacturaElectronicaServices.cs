/*
 * Contract for invoicing: Facturar sends an invoice, or a debit note when isNotaDebito is set, and
 * returns its history record; Consultar refreshes a record; BuildXml and signXml build and sign
 * separately.
 */
using Model.Entities;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Model.Abstract
{
    public interface IFacturaElectronicaServices
    {
        string LogErrores { get; set; }
        Task<bool> Consultar(RegistroHistorial registroHistorial);
        Task<RegistroHistorial> Facturar(FacturaElectronica facturaElectronica, Invoice invoice, bool isNotaDebito = false, string archivosAsjuntos = "");
        XDocument BuildXml(FacturaElectronica facturaElectronica, Invoice invoice, bool includeSign = false, bool isNotaDebito = false);
        XDocument signXml(XDocument xDocument);
    }
}

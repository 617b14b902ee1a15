/*
 * Contract for credit notes, like the invoice service but with no debit-note or attachment
 * options; Facturar pairs the note with its CreditMemo, and BuildXml signs only on request.
 */
using Model.Entities;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Model.Abstract
{
    public interface INotaCreditoElectronicaServices
    {
        string LogErrores { get; set; }
        Task<bool> Consultar(RegistroHistorial registroHistorial);
        Task<RegistroHistorial> Facturar(NotaCreditoElectronica notaCreditoElectronica, CreditMemo creditMemo);
        XDocument BuildXml(NotaCreditoElectronica notaCreditoElectronica, CreditMemo creditMemo, bool includeSign = false);
    }
}

/*
 * Contract for receiver messages; unlike invoices, BuildXml signs by default, and Consultar yields
 * a history record.
 */
using Model.Entities;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Model.Abstract
{
    public interface IMensajeReceptorServices
    {
        string LogErrores { get; set; }
        Task<RegistroHistorial> Consultar(MensajeReceptor mensajeReceptor);
        XDocument BuildXml(MensajeReceptor mensajeReceptor, bool includeSign = true);
    }
}

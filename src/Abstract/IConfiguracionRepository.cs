/*
 * Contract for fetching the application's Configuracion, such as the reception URL.
 */
using Model.Entities;

namespace Model.Abstract
{
    public interface IConfiguracionRepository
    {
        Configuracion getConfiguracion();
    }
}

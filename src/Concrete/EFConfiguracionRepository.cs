/*
 * Reads configuration through a database context held for the repository's whole lifetime.
 */
using Microsoft.EntityFrameworkCore;
using Model.Abstract;
using Model.Entities;
using System.Linq;

namespace Model.Concrete
{
    public class EFConfiguracionRepository : IConfiguracionRepository
    {
        private EFDbContext context = new EFDbContext();

        public Configuracion getConfiguracion()
        {
            // Untracked first row, or null on an empty table; without ordering, the database picks
            // which row.
            return context.Configuraciones.AsNoTracking().FirstOrDefault();
        }
    }
}

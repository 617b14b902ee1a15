using Microsoft.EntityFrameworkCore;
using Model.Abstract;
using Model.Entities;
using System.Collections.Generic;

namespace Model.Concrete
{
    public class EFEmpresaCRRepository : IEmpresaCRRepository
    {
        private EFDbContext context = new EFDbContext();

        // Untracked, so each read sees the counters that the services saved in their own contexts.
        public IEnumerable<Empresa> Empresas
        {
            get { return context.Empresas.AsNoTracking(); }
        }
    }
}

using Microsoft.EntityFrameworkCore;
using Model.Entities;
using System;

namespace Model.Concrete
{
    /// <summary>
    /// The SQLite database: the file named by env FACTURACION_DB, else Facturacion.db in the
    /// working directory. The schema is created on first use.
    /// </summary>
    public class EFDbContext : DbContext
    {
        public DbSet<Empresa> Empresas { get; set; }
        public DbSet<Configuracion> Configuraciones { get; set; }
        public DbSet<RegistroHistorial> HistorialFactura { get; set; }

        public EFDbContext()
        {
            Database.EnsureCreated();
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            string archivo = Environment.GetEnvironmentVariable("FACTURACION_DB") ?? "Facturacion.db";
            optionsBuilder.UseSqlite($"Data Source={archivo}");
        }
    }
}

// Issues one invoice, prints the record saved in the database, then refreshes its state.
// Usage: dotnet run --project example -- <certificado.p12> <clave del certificado> <usuario API> <clave API> <UrlFacturacion>
using Model.Concrete;
using Model.Entities;
using Model.Services;

// Any count other than five prints the usage and exits with 2, which keeps it apart from the code
// 1 used for billing or query failures.
if (args.Length != 5)
{
    Console.WriteLine("Uso: example <certificado.p12> <clave del certificado> <usuario API> <clave API> <UrlFacturacion>");
    return 2;
}

// The company and configuration rows are seeded only while their tables are empty, so on later
// runs the certificate, credential and URL arguments are ignored in favour of the stored rows;
// SaveChanges runs before the repositories below open their own contexts.
using (var context = new EFDbContext())
{
    if (!context.Empresas.Any())
        context.Empresas.Add(new Empresa { RutaCertificado = Path.GetFullPath(args[0]), PasswordCertificado = args[1], ApiUsuario = args[2], ApiClave = args[3] });
    if (!context.Configuraciones.Any())
        context.Configuraciones.Add(new Configuracion { UrlFacturacion = args[4] });
    context.SaveChanges();
}

var empresas = new EFEmpresaCRRepository();
var servicio = new FacturaElectronicaServices(empresas, new EFConfiguracionRepository());

// Clave: country, date, issuer id (12), consecutive number (20), situation and an 8-digit security code.
string cedula = "3101123456";
// Ten fixed digits, then the company's last invoice number plus one, padded to ten digits: a
// stored 41 gives 00100001010000000042, twenty characters.
string consecutivo = $"0010000101{empresas.Empresas.First().NumeroComprobanteActual + 1:D10}";
// The Clave is 50 characters: 3 + 6 date + 12 padded id (003101123456) + 20 consecutive + 1 + 8
// random digits.
var factura = new FacturaElectronica
{
    Clave = $"506{DateTime.Now:ddMMyy}{cedula.PadLeft(12, '0')}{consecutivo}1{Random.Shared.Next(100000000):D8}",
    NumeroConsecutivo = consecutivo,
    Emisor = new Persona { Nombre = "Empresa de Ejemplo S.A.", Identificacion = new Identificacion { Tipo = "02", Numero = cedula }, CorreoElectronico = "facturas@example.com" },
    Receptor = new Persona { Nombre = "Cliente de Ejemplo", CorreoElectronico = "cliente@example.com", OtrasSenas = "San Jose" },
    CondicionVenta = "01",
    MedioPago = "01"
};
var invoice = new Invoice { TxnID = "EJ-1", RefNumber = "1", CustomerRef = "Cliente de Ejemplo", Items = { "Servicio" }, Total = 1130m, Moneda = "CRC", Terminos = "Contado" };

// A null record means the invoice was not billed, and LogErrores then holds the reason.
RegistroHistorial registro = await servicio.Facturar(factura, invoice);
if (registro == null)
{
    Console.WriteLine($"No se pudo facturar: {servicio.LogErrores}");
    return 1;
}

using (var context = new EFDbContext())
{
    // A fresh context reads the stored row by Id, so what is printed is what was persisted and not
    // the in-memory object; Single throws if the row is missing.
    RegistroHistorial guardado = context.HistorialFactura.Single(r => r.Id == registro.Id);
    Console.WriteLine($"Guardado: clave {guardado.Clave}, estado {guardado.EstadoFactura}, comprobante {context.Empresas.First().NumeroComprobanteActual}");
}

// Exits with 0 only when the state query succeeded.
bool consultado = await servicio.Consultar(registro);
Console.WriteLine(consultado ? $"Consultado: estado {registro.EstadoFactura}" : $"No se pudo consultar: {servicio.LogErrores}");
return consultado ? 0 : 1;

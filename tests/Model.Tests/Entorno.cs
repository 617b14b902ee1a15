/*
 * Prepares the shared test environment the first time any member of Entorno is touched. It sets
 * environment variables that point the database and the token endpoint at a temporary folder and a
 * free loopback port. It writes a self-signed certificate and one Empresa and Configuracion row,
 * then runs the Hacienda program on a background thread of this process. The assembly attribute
 * turns off parallel runs, since every test shares this one database, its counters and the API
 * password that CambiarApiClave swaps. The other members hand out services, read or change that
 * Empresa, and build documents whose clave doesn't repeat within a run.
 */
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Model.Concrete;
using Model.Entities;
using Model.Services;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Model.Tests
{
    /// <summary>
    /// Starts the stand-ins of stubs/Hacienda in this process on a free loopback port, with a
    /// temporary database holding one Empresa whose PKCS#12 certificate is made here.
    /// </summary>
    static class Entorno
    {
        public const string Usuario = "usuario-prueba";
        public const string Clave = "clave-prueba";
        public static readonly string Raiz;
        static int documentos;

        static Entorno()
        {
            string carpeta = Directory.CreateTempSubdirectory("facturacion").FullName;
            Environment.SetEnvironmentVariable("FACTURACION_DB", Path.Combine(carpeta, "prueba.db"));
            // Binding port 0 makes the system choose a free loopback port. Stopping the listener
            // releases it for the Hacienda host, which receives the same Raiz through --urls.
            var escucha = new TcpListener(System.Net.IPAddress.Loopback, 0);
            escucha.Start();
            Raiz = $"http://127.0.0.1:{((System.Net.IPEndPoint)escucha.LocalEndpoint).Port}/";
            escucha.Stop();
            // The token endpoint is InicioSesion's /token on that same host, so every service
            // signs in there.
            Environment.SetEnvironmentVariable("HACIENDA_IDP_URL", Raiz + "token");

            string certificado = Path.Combine(carpeta, "prueba.p12");
            using (RSA rsa = RSA.Create(2048))
            using (X509Certificate2 propio = new CertificateRequest("CN=Prueba", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
            {
                // The PKCS#12 file is exported with the same password that is stored on the
                // Empresa, so it can be opened again for signing.
                File.WriteAllBytes(certificado, propio.Export(X509ContentType.Pkcs12, "1234"));
            }
            // The context is created only after FACTURACION_DB is set, so this row lands in the
            // temporary database. UrlFacturacion ends in recepcion/v1/, the prefix Recepcion maps
            // its routes under.
            using (var context = new EFDbContext())
            {
                context.Empresas.Add(new Empresa { RutaCertificado = certificado, PasswordCertificado = "1234", ApiUsuario = Usuario, ApiClave = Clave });
                context.Configuraciones.Add(new Configuracion { UrlFacturacion = Raiz + "recepcion/v1/" });
                context.SaveChanges();
            }

            // The arguments are made here: the stand-in's thread must not wait on this type's initializer.
            var argumentos = new object[] { new[] { "--urls", Raiz, "--usuario", Usuario, "--clave", Clave } };
            // EntryPoint is the Hacienda program's entry method. Invoke passes argumentos as its
            // one string[] parameter and blocks inside app.Run, hence the background thread, which
            // doesn't keep the test process alive.
            MethodInfo inicio = Assembly.Load("Hacienda").EntryPoint;
            new Thread(() => inicio.Invoke(null, argumentos)) { IsBackground = true }.Start();
            using var cliente = new HttpClient();
            // Any HTTP answer, even a 404 for the root, ends the wait, because only a failed
            // connection makes Wait throw. Once 100 tries of 200 ms have failed, about 20 seconds,
            // the filter stops matching and the exception leaves the static constructor.
            for (int intento = 0; ; intento++)
            {
                try { cliente.GetAsync(Raiz).Wait(); break; }
                catch (AggregateException) when (intento < 100) { Thread.Sleep(200); }
            }
        }

        // The services joined to the EF repositories, as a caller of the library joins them.
        public static FacturaElectronicaServices Facturas() => new FacturaElectronicaServices(new EFEmpresaCRRepository(), new EFConfiguracionRepository());
        public static NotaCreditoElectronicaServices NotasCredito() => new NotaCreditoElectronicaServices(new EFEmpresaCRRepository(), new EFConfiguracionRepository());
        public static MensajeReceptorServices Mensajes() => new MensajeReceptorServices(new EFEmpresaCRRepository(), new EFConfiguracionRepository());

        /// <summary>
        /// Each call opens a new context, so counters the services have just advanced are read from
        /// the database. First is used because this class adds exactly one Empresa.
        /// </summary>
        public static Empresa Empresa()
        {
            using var context = new EFDbContext();
            return context.Empresas.First();
        }

        /// <summary>
        /// Changes the stored API password of the one Empresa. Callers must put Clave back
        /// afterwards, because the token endpoint accepts only the pair given at start.
        /// </summary>
        public static void CambiarApiClave(string apiClave)
        {
            using var context = new EFDbContext();
            context.Empresas.First().ApiClave = apiClave;
            context.SaveChanges();
        }

        /// <summary>A document with a new 50-digit clave and a 20-digit consecutive number.</summary>
        public static T Documento<T>(string receptor = "Cliente de Prueba S.A.") where T : FacturaElectronica, new()
        {
            // Clave is 506 plus the shared counter padded to 47 digits, 50 digits in all. The 3rd
            // call, for example, gives 506, then 46 zeros, then 3. Interlocked lets Documento and
            // Mensaje draw from one counter without repeats, which matters because Recepcion
            // refuses a clave it has already seen.
            return new T
            {
                Clave = "506" + Interlocked.Increment(ref documentos).ToString("D47"),
                NumeroConsecutivo = "00100001010000000001",
                Emisor = new Persona { Nombre = "Emisor S.A.", Identificacion = new Identificacion { Tipo = "02", Numero = "3101123456" }, CorreoElectronico = "emisor@example.com" },
                Receptor = new Persona { Nombre = receptor, CorreoElectronico = "receptor@example.com", OtrasSenas = "San Jose" },
                CondicionVenta = "02",
                PlazoCredito = "30",
                MedioPago = "04",
                Otros = "Orden de compra 77"
            };
        }

        /// <summary>
        /// tipoDocumento defaults to 05. XmlTests also passes 06, 07 and 99 to reach the other
        /// Mensaje codes and the null result.
        /// </summary>
        public static MensajeReceptor Mensaje(string tipoDocumento = "05")
        {
            return new MensajeReceptor
            {
                Clave = "506" + Interlocked.Increment(ref documentos).ToString("D47"),
                NumeroConsecutivoReceptor = "00100001050000000001",
                TipoDocumento = tipoDocumento,
                NombreEmisor = "Proveedor S.A.",
                TipoIdentificacionEmisor = "02",
                CedulaEmisor = "3101654321",
                NombreReceptor = "Emisor S.A.",
                NumeroCedulaReceptor = "3101123456",
                CorreoElectronicoReceptor = "emisor@example.com",
                Total = 5650m
            };
        }

        /// <summary>
        /// Items uses a collection initializer, which adds to the collection T already holds. The
        /// two entries give a sent document NumeroItems 2.
        /// </summary>
        public static T Factura<T>() where T : Invoice, new()
        {
            return new T { TxnID = "TX-1", RefNumber = "1001", CustomerRef = "Cliente", Items = { "A", "B" }, Total = 1130m, Moneda = "CRC", Terminos = "Contado" };
        }
    }
}

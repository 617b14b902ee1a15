// Stand-ins, on this machine, for three services that can't be reached here: Hacienda's sign-in
// server (InicioSesion.cs), Hacienda's reception API (Recepcion.cs) and SAT's ConsultaCFDIService
// (ConsultaCFDI.cs). Start: dotnet run --project stubs/Hacienda -- --urls http://127.0.0.1:5005 --usuario U --clave C
var app = WebApplication.CreateBuilder(args).Build();
InicioSesion.Map(app, app.Configuration["usuario"], app.Configuration["clave"]);
Recepcion.Map(app);
ConsultaCFDI.Map(app);
app.Run();

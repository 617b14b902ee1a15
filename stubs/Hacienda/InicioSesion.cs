// Stand-in for Hacienda's sign-in server: POST /token takes the password grant and issues a new
// random access token when username and password are the pair the stand-in was started with.
using System.Collections.Concurrent;
using System.Security.Cryptography;

static class InicioSesion
{
    static readonly ConcurrentDictionary<string, bool> emitidos = new();

    public static bool Emitido(HttpRequest request)
    {
        string autorizacion = request.Headers.Authorization.ToString();
        return autorizacion.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) && emitidos.ContainsKey(autorizacion[7..]);
    }

    public static void Map(WebApplication app, string usuario, string clave)
    {
        app.MapPost("/token", async (HttpRequest request) =>
        {
            IFormCollection form = await request.ReadFormAsync();
            if (form["grant_type"] != "password" || form["username"] != usuario || form["password"] != clave)
            {
                return Results.Json(new { error = "invalid_grant", error_description = "Invalid user credentials" }, statusCode: 401);
            }
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            emitidos[token] = true;
            return Results.Json(new { access_token = token, token_type = "bearer", expires_in = 300 });
        });
    }
}

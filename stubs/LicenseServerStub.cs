// Stand-in for the vendor's licence server, which can't be had here. It ALWAYS REFUSES: no
// serial, demo, demo recovery or licence check is ever granted. It answers the JSON that
// LicenseService posts to {LicenseApiUrl}/activate, /demo, /demo/recover and /check.
namespace Stubs;

internal static class LicenseServerStub
{
    public static (int, string, string) Answer(string path, string requestBody)
    {
        string message;
        if (path.EndsWith("/demo"))
        {
            message = "Este equipo ya usó el período demo.";
        }
        else if (path.EndsWith("/demo/recover"))
        {
            message = "No hay una demo vigente para este equipo.";
        }
        else if (path.EndsWith("/activate"))
        {
            message = "El código de licencia no es válido.";
        }
        else if (path.EndsWith("/check"))
        {
            message = "La licencia no es válida para este equipo.";
        }
        else
        {
            return (404, "text/plain", "No encontrado");
        }

        return (200, "application/json; charset=utf-8", "{\"success\":false,\"isValid\":false,\"message\":\"" + message + "\"}");
    }
}

// Starts the two stand-ins of this folder on 127.0.0.1 for a local run of the program:
// the licence server stand-in (LicenseServerStub.cs) and the SAT status service stand-in
// (SatConsultaStub.cs). Usage: Stubs.exe LICENCE_PORT SAT_PORT; it runs until it is stopped.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs;

internal static class Program
{
    private static void Main(string[] args)
    {
        var registry = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sat-registry.csv");
        Serve($"http://127.0.0.1:{args[0]}/", LicenseServerStub.Answer);
        Serve($"http://127.0.0.1:{args[1]}/", new SatConsultaStub(registry).Answer);
        Console.WriteLine($"Stand-ins: licencias en el puerto {args[0]}, SAT en el puerto {args[1]}.");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Answers each request on its own thread with what answer returns for its path and body:
    /// an HTTP status, a content type and a body.
    /// </summary>
    private static void Serve(string prefix, Func<string, string, (int, string, string)> answer)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                    var (status, contentType, body) = answer(context.Request.Url.AbsolutePath, reader.ReadToEnd());
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = contentType;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                });
            }
        }) { IsBackground = true }.Start();
    }
}

/*
 * Test helpers: TestData finds the repository's examples folder, makes unique temporary folders
 * and reads sheets, and LoopbackServer is a local HTTP endpoint that answers with a test-supplied
 * function.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using OfficeOpenXml;

namespace Xml_report.Tests;

/// <summary>
/// The CFDI files of examples/ and fresh temporary folders.
/// </summary>
internal static class TestData
{
    /// <summary>
    /// Resolved once per test run, from the test assembly's folder upward.
    /// </summary>
    public static string Examples { get; } = FindExamples(AppDomain.CurrentDomain.BaseDirectory);

    public static string Example(string name) => Path.Combine(Examples, name);

    public static string NewFolder()
    {
        // A new GUID in "N" form gives each call its own folder under a shared temp subfolder.
        var dir = Path.Combine(Path.GetTempPath(), "xml-report-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static string CopyExamples()
    {
        var dir = NewFolder();
        // Only the files directly inside examples are copied; subfolders are not.
        foreach (var file in Directory.GetFiles(Examples))
        {
            File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
        }

        return dir;
    }

    public static string WriteFile(string dir, string name, string content)
    {
        var path = Path.Combine(dir, name);
        File.WriteAllText(path, content);
        return path;
    }

    /// <summary>
    /// The data rows of a sheet, each as a map from header to value (the first of two equal headers).
    /// </summary>
    public static List<Dictionary<string, object>> Rows(ExcelWorksheet ws)
    {
        var last = ws.Dimension.End;
        // Headers are read as cell text from row 1, while data values below keep the cell's raw
        // Value.
        var headers = Enumerable.Range(1, last.Column).Select(c => ws.Cells[1, c].Text).ToList();
        return Enumerable.Range(2, last.Row - 1).Select(r =>
        {
            var row = new Dictionary<string, object>();
            for (int c = 1; c <= last.Column; c++)
            {
                // With headers A, B, A, the row holds A from column 1 and B from column 2; column
                // 3 is dropped.
                if (!row.ContainsKey(headers[c - 1])) row[headers[c - 1]] = ws.Cells[r, c].Value;
            }

            return row;
        }).ToList();
    }

    private static string FindExamples(string dir)
    {
        while (!Directory.Exists(Path.Combine(dir, "examples")))
        {
            // The trailing separator is trimmed first, because GetDirectoryName of a path ending
            // in a separator returns that same folder instead of its parent.
            dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
        }

        return Path.Combine(dir, "examples");
    }
}

/// <summary>
/// A test's own HTTP server on 127.0.0.1 that answers every request with respond(body) and keeps
/// what it received.
/// </summary>
internal sealed class LoopbackServer : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();

    public List<(string Path, string SoapAction, string Body)> Requests { get; } = new();

    public LoopbackServer(string prefix, Func<string, string> respond)
    {
        _listener.Prefixes.Add(prefix);
        _listener.Start();
        // Requests are served one at a time on a background task until the listener stops.
        Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                // The raw SOAPAction header is kept with its quotes, and the entry is added before
                // the answer is written.
                lock (Requests) Requests.Add((context.Request.Url.AbsolutePath, context.Request.Headers["SOAPAction"], body));
                var bytes = Encoding.UTF8.GetBytes(respond(body));
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        });
    }

    /// <summary>
    /// Closing the listener makes the pending wait fail, which ends the background loop.
    /// </summary>
    public void Dispose() => _listener.Close();
}

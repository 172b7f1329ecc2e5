using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using OfficeOpenXml;
using Xunit;

namespace Xml_report.Tests;

/// <summary>
/// The report job as Form1's BackgroundWorker runs it, from behind the licence check.
/// </summary>
public class ReportJobTests
{
    /// <summary>
    /// The private handler is invoked through reflection on the test thread, and the result array
    /// it sets is returned as is.
    /// </summary>
    private static object[] RunJob(string dir, bool validarSat)
    {
        using var form = new Form1();
        // The argument order is folder, then validation flag.
        var args = new DoWorkEventArgs(new object[] { dir, validarSat });
        typeof(Form1).GetMethod("Worker_DoWork", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(form, new object[] { null, args });
        return (object[])args.Result;
    }

    [Fact]
    public void FolderOfCfdiBecomesReporteXlsxWithFourSheets()
    {
        var dir = TestData.CopyExamples();

        var result = RunJob(dir, validarSat: false);

        // 6 files read, 1 with errors (the broken one); the 3.2 file is skipped, not an error.
        Assert.Equal(new object[] { 6, 1, dir, false, 0, 0 }, result);
        using var package = new ExcelPackage(new FileInfo(Path.Combine(dir, "Reporte.xlsx")));
        var sheets = package.Workbook.Worksheets;
        Assert.Equal(new[] { "Documentos", "Conceptos", "Pagos", "Nómina" }, sheets.Select(s => s.Name));

        var docs = TestData.Rows(sheets["Documentos"]);
        Assert.Equal(new[] { "factura-ingreso-40.xml", "nomina-40.xml", "nota-credito-33.xml", "pago-40.xml" },
            docs.Select(r => (string)r["Archivo"]).OrderBy(a => a));
        // Without validation every document shows "No consultado".
        Assert.All(docs, r => Assert.Equal("No consultado", r["SAT_Estado"]));
        var factura = docs.Single(r => (string)r["Archivo"] == "factura-ingreso-40.xml");
        Assert.Equal(1186.61, factura["Total"]);
        Assert.Equal(177.28, factura["IVA"]);
        Assert.Equal("Tasa", factura["IVA_TipoFactor"]);

        // The concept rows of all documents add up to 5.
        Assert.Equal(5, TestData.Rows(sheets["Conceptos"]).Count);
        Assert.Equal(new object[] { 1160.0, 840.0 }, TestData.Rows(sheets["Pagos"]).Select(r => r["ImpPagado"]));
        Assert.Equal(new object[] { "Sueldo", "Horas extra" }, TestData.Rows(sheets["Nómina"]).Select(r => r["P_Concepto"]));
    }

    [Fact]
    public void GenerarWhileAReportRunsLeavesThatRunGoing()
    {
        using var form = new Form1();
        var flags = BindingFlags.NonPublic | BindingFlags.Instance;
        // Setting the licence flag skips the licence check.
        typeof(Form1).GetField("_hasValidLicense", flags).SetValue(form, true);
        typeof(Form1).GetField("folderPath", flags).SetValue(form, TestData.NewFolder());
        var worker = (BackgroundWorker)typeof(Form1).GetField("worker", flags).GetValue(form);
        using var release = new System.Threading.ManualResetEventSlim();
        // The handler blocks, so the worker stays busy through the second click.
        worker.DoWork += (s, e) => { release.Wait(); e.Cancel = true; };
        var generar = typeof(Form1).GetMethod("btnGenerar_Click", flags);

        generar.Invoke(form, new object[] { null, System.EventArgs.Empty });
        // A second RunWorkerAsync on a busy worker would throw, which would surface here as a
        // TargetInvocationException.
        generar.Invoke(form, new object[] { null, System.EventArgs.Empty });

        Assert.True(worker.IsBusy);
        // Releasing the handler lets the worker thread end.
        release.Set();
    }

    [Fact]
    public void EachSatResultIsCountedOnceAcrossBatches()
    {
        var dir = TestData.NewFolder();
        // With no UUID no query is sent, so the test needs no network.
        var sinTimbre = File.ReadAllText(TestData.Example("factura-ingreso-40.xml"))
            .Replace("UUID=\"6F1B8C1E-3D5A-4B7C-9E2F-1A2B3C4D5E01\"", "");
        // 150 documents span two batches of 100.
        for (int i = 0; i < 150; i++)
        {
            TestData.WriteFile(dir, $"f{i:000}.xml", sinTimbre);
        }

        var result = RunJob(dir, validarSat: true);

        // Without a UUID no query is made: 150 documents give 150 incidencias, not 200.
        Assert.Equal(new object[] { 150, 0, dir, true, 0, 150 }, result);
    }
}

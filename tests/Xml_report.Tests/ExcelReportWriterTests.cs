using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using Xunit;

namespace Xml_report.Tests;

public class ExcelReportWriterTests
{
    /// <summary>
    /// The whole report is written, then one sheet is read back by name.
    /// </summary>
    private static List<Dictionary<string, object>> WriteAndRead(string sheet, params CfdiDocument[] docs)
    {
        var path = Path.Combine(TestData.NewFolder(), "Reporte.xlsx");
        new ExcelReportWriter().WriteReport(docs.ToList(), path);
        using var package = new ExcelPackage(new FileInfo(path));
        return TestData.Rows(package.Workbook.Worksheets[sheet]);
    }

    [Fact]
    public void PagosSheetWritesARowPerDoctoWithTotalsOnTheFirst()
    {
        var rows = WriteAndRead("Pagos", new CfdiReader().Read(TestData.Example("pago-40.xml")));

        Assert.Equal(2, rows.Count);
        // The complement version and payment totals go on the first row of the payment only. Monto
        // repeats on every docto row.
        Assert.Equal(new object[] { "2.0", null }, rows.Select(r => r["Complemento_Ver"]));
        // Numbers come back from the sheet as double.
        Assert.Equal(new object[] { 2000.0, null }, rows.Select(r => r["MontoTotalPagos"]));
        Assert.Equal(new object[] { 2000.0, 2000.0 }, rows.Select(r => r["Monto"]));
        Assert.Equal(new object[] { "0A1B2C3D-0000-4000-8000-000000000101", "0A1B2C3D-0000-4000-8000-000000000102" }, rows.Select(r => r["IdDocumento"]));
        // 1000.00 + 160.00 = 1160.00 and 724.14 + 115.86 = 840.00, the amounts paid on each docto.
        Assert.Equal(new object[] { 1000.0, 724.14 }, rows.Select(r => r["IVA_DR_Base"]));
        Assert.Equal(new object[] { 160.0, 115.86 }, rows.Select(r => r["IVA_DR_Importe"]));
        Assert.All(rows, r => Assert.Equal("pago-40.xml", r["Archivo"]));
    }

    [Fact]
    public void NominaSheetPairsPercepcionesAndDeduccionesByPosition()
    {
        var rows = WriteAndRead("Nómina", new CfdiReader().Read(TestData.Example("nomina-40.xml")));

        Assert.Equal(2, rows.Count);
        Assert.Equal(new object[] { "P001", "P019" }, rows.Select(r => r["P_Clave"]));
        // The single deducción fills only the first row.
        Assert.Equal(new object[] { 450.0, null }, rows.Select(r => r["D_Importe"]));
        Assert.All(rows, r => Assert.Equal(
            "Tipo=002; Clave=O002; Concepto=Subsidio para el empleo; Importe=10.00; SubsidioCausado=10.00", r["OtroPago_Detalle"]));
        Assert.All(rows, r => Assert.Equal("nomina-40.xml", r["Nombre_Archivo"]));
    }

    [Fact]
    public void ConceptTaxesOfOneCodeAreAggregated()
    {
        var doc = new CfdiDocument { Archivo = "a.xml" };
        var concepto = new Concepto { Cantidad = 1, Importe = 100m };
        concepto.ImpuestosTrasladados.Add(new ConceptoImpuesto { Impuesto = "002", TipoFactor = "Tasa", Base = 60m, TasaOCuota = 0.16m, Importe = 9.60m });
        concepto.ImpuestosTrasladados.Add(new ConceptoImpuesto { Impuesto = "002", TipoFactor = "Exento", Base = 40m });
        concepto.ImpuestosRetenidos.Add(new ConceptoImpuesto { Impuesto = "001", Base = 100m, Importe = 10m });
        doc.Conceptos.Add(concepto);

        var row = Assert.Single(WriteAndRead("Conceptos", doc));

        // Two IVA rows with different TipoFactor give "Mixto". Bases add up, 60 + 40 = 100, the
        // rate is empty because it differs, and only the Tasa row carries an amount, 9.6.
        Assert.Equal(("Mixto", 100.0, null, 9.6), (row["IVA_TipoFactor"], row["IVA_Base"], row["IVA_TasaOCuota"], row["IVA_Importe"]));
        Assert.Null(row["IEPS_Base"]);
        Assert.Equal((100.0, 10.0), (row["ISR_Retencion_Base"], row["ISR_Retencion_Importe"]));
    }

    [Fact]
    public void DocumentosSheetWritesTheSatResult()
    {
        var consultada = new CfdiDocument { Archivo = "a.xml" };
        consultada.SatValidation = new SatCfdiValidationResult
        {
            Estado = "Cancelado", CodigoEstatus = "S - Comprobante obtenido satisfactoriamente.", ValidacionEFOSCodigo = "200",
            FechaConsulta = new DateTime(2026, 12, 1, 10, 0, 0), Mensaje = "Consulta SAT completada"
        };

        var rows = WriteAndRead("Documentos", consultada, new CfdiDocument { Archivo = "b.xml" });

        // A document without a SAT result is written as "No consultado".
        Assert.Equal(new object[] { "Cancelado", "No consultado" }, rows.Select(r => r["SAT_Estado"]));
        Assert.Equal(new object[] { "Consulta SAT completada", "No consultado" }, rows.Select(r => r["SAT_Mensaje"]));
        // The query date is stored as an OLE Automation number.
        Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), DateTime.FromOADate((double)rows[0]["SAT_FechaConsulta"]));
        Assert.Equal("200", rows[0]["SAT_ValidacionEFOS_Codigo"]);
    }
}

using System.IO;
using System.Linq;
using Xunit;

namespace Xml_report.Tests;

public class CfdiReaderTests
{
    private readonly CfdiReader _reader = new CfdiReader();

    /// <summary>
    /// Read takes a path, so each inline document is written to a fresh folder of its own.
    /// </summary>
    private CfdiDocument ReadXml(string xml) => _reader.Read(TestData.WriteFile(TestData.NewFolder(), "cfdi.xml", xml));

    [Fact]
    public void Invoice40SumsHeaderTaxesByCodeAndKeepsConceptTaxes()
    {
        var doc = _reader.Read(TestData.Example("factura-ingreso-40.xml"));

        Assert.Equal(("4.0", "I", "6F1B8C1E-3D5A-4B7C-9E2F-1A2B3C4D5E01"), (doc.Version, doc.TipoComprobante, doc.UUID));
        Assert.Equal(("CSU150101AB1", "M&A0101017B3", "G03"), (doc.EmisorRFC, doc.ReceptorRFC, doc.R_UsoCfdi));
        // 1200.00 + 193.28 − 106.67 − 100.00 = 1186.61, and the transferred total is 177.28 +
        // 16.00 = 193.28.
        Assert.Equal((1200.00m, 1186.61m, 193.28m), (doc.Subtotal, doc.Total, doc.TotalImpuestosTrasladados.Value));
        // Two IVA rows (16 % and 8 %) add up; IEPS and both retentions go by their own codes.
        Assert.Equal(new decimal?[] { 177.28m, 16.00m, 106.67m, 100.00m },
            new[] { doc.ImpuestoIva, doc.ImpuestoIeps, doc.RetencionIva, doc.RetencionIsr });

        Assert.Equal(2, doc.Conceptos.Count);
        var primero = doc.Conceptos[0];
        // Importe is 2 × 500.00 = 1000.00.
        Assert.Equal((2m, 500.00m, 1000.00m, "02"), (primero.Cantidad, primero.ValorUnitario, primero.Importe, primero.ObjetoImp));
        var iva = Assert.Single(primero.ImpuestosTrasladados);
        // 1000.00 × 0.16 = 160.00.
        Assert.Equal(("002", "Traslado", "Tasa", 1000.00m, 0.16m, 160.00m), (iva.Impuesto, iva.Direccion, iva.TipoFactor, iva.Base.Value, iva.TasaOCuota.Value, iva.Importe.Value));
        // Retentions keep document order, ISR "001" before IVA "002".
        Assert.Equal(new[] { "001", "002" }, primero.ImpuestosRetenidos.Select(t => t.Impuesto));
        Assert.All(primero.ImpuestosRetenidos, t => Assert.Equal("Retencion", t.Direccion));
        Assert.Equal(new[] { "003", "002" }, doc.Conceptos[1].ImpuestosTrasladados.Select(t => t.Impuesto));
    }

    [Fact]
    public void CreditNote33IsReadWithItsNamespace()
    {
        var doc = _reader.Read(TestData.Example("nota-credito-33.xml"));

        // TipoCambio stays a string, with its trailing zeros.
        Assert.Equal(("3.3", "E", "USD", "18.5000"), (doc.Version, doc.TipoComprobante, doc.Moneda, doc.TipoCambio));
        Assert.Equal((116.00m, 16.00m), (doc.Total, doc.ImpuestoIva.Value));
        Assert.Equal("Devolución de mercancía", Assert.Single(doc.Conceptos).Descripcion);
        Assert.Equal(new System.DateTime(2021, 6, 10, 9, 1, 30), doc.FechaEmision);
    }

    [Fact]
    public void HeaderWithoutTrasladosTakesTotalAsIva()
    {
        var doc = ReadXml(@"<cfdi:Comprobante xmlns:cfdi=""http://www.sat.gob.mx/cfd/4"" Version=""4.0"" TipoDeComprobante=""I"" Total=""116"">
  <cfdi:Impuestos TotalImpuestosTrasladados=""16.00"" /></cfdi:Comprobante>");

        // With no Traslado rows, the header total becomes the IVA.
        Assert.Equal(16.00m, doc.ImpuestoIva);
        // An absent tax is null, not zero.
        Assert.Null(doc.ImpuestoIeps);
    }

    [Fact]
    public void Pagos20PutsTotalsOnTheFirstPagoOnly()
    {
        var doc = ReadXml(@"<cfdi:Comprobante xmlns:cfdi=""http://www.sat.gob.mx/cfd/4"" xmlns:pago20=""http://www.sat.gob.mx/Pagos20"" Version=""4.0"" TipoDeComprobante=""P"">
  <cfdi:Complemento><pago20:Pagos Version=""2.0"">
    <pago20:Totales MontoTotalPagos=""300.00"" TotalTrasladosImpuestoIVA16=""41.38"" />
    <pago20:Pago FechaPago=""2026-11-19T00:00:00"" MonedaP=""MXN"" Monto=""100.00"" FormaDePagoP=""03"">
      <pago20:DoctoRelacionado IdDocumento=""D1"" NumParcialidad=""1"" ImpSaldoAnt=""100.00"" ImpPagado=""100.00"" ImpSaldoInsoluto=""0"">
        <pago20:ImpuestosDR><pago20:RetencionesDR><pago20:RetencionDR BaseDR=""86.21"" ImpuestoDR=""001"" ImporteDR=""8.62"" /></pago20:RetencionesDR></pago20:ImpuestosDR>
      </pago20:DoctoRelacionado>
    </pago20:Pago>
    <pago20:Pago FechaPago=""2026-11-20T00:00:00"" MonedaP=""MXN"" Monto=""200.00"" FormaDePagoP=""01"" />
  </pago20:Pagos></cfdi:Complemento></cfdi:Comprobante>");

        Assert.Equal(2, doc.Pagos.Count);
        // Totales lands only on the first Pago of the complement.
        Assert.Equal(("2.0", 300.00m, 41.38m), (doc.Pagos[0].ComplementoVer, doc.Pagos[0].MontoTotalPagos.Value, doc.Pagos[0].TotalTrasladosImpuestoIVA16.Value));
        // Later payments keep null totals.
        Assert.Null(doc.Pagos[1].MontoTotalPagos);
        Assert.Equal((200.00m, "01"), (doc.Pagos[1].Monto, doc.Pagos[1].FormaPago));
        var dr = Assert.Single(doc.Pagos[0].DoctosRelacionados);
        // An absent EquivalenciaDR reads as 0.
        Assert.Equal(("D1", 1, 100.00m, 0m), (dr.IdDocumento, dr.NumParcialidad, dr.ImpPagado, dr.EquivalenciaDR));
        // The retention under ImpuestosDR belongs to its DoctoRelacionado.
        Assert.Equal(8.62m, Assert.Single(dr.ImpuestosRetenidos).Importe);
    }

    [Fact]
    public void Pagos10IsReadFromA33Payment()
    {
        var doc = ReadXml(@"<cfdi:Comprobante xmlns:cfdi=""http://www.sat.gob.mx/cfd/3"" xmlns:pago10=""http://www.sat.gob.mx/Pagos"" Version=""3.3"" TipoDeComprobante=""P"">
  <cfdi:Complemento><pago10:Pagos Version=""1.0"">
    <pago10:Pago FechaPago=""2021-03-01T00:00:00"" FormaDePagoP=""03"" MonedaP=""USD"" TipoCambioP=""20.1"" Monto=""50.00"">
      <pago10:DoctoRelacionado IdDocumento=""D9"" MonedaDR=""USD"" NumParcialidad=""2"" ImpSaldoAnt=""80.00"" ImpPagado=""50.00"" ImpSaldoInsoluto=""30.00"" />
    </pago10:Pago>
  </pago10:Pagos></cfdi:Complemento></cfdi:Comprobante>");

        var pago = Assert.Single(doc.Pagos);
        Assert.Equal(("1.0", "USD", "20.1", 50.00m), (pago.ComplementoVer, pago.Moneda, pago.TipoCambio, pago.Monto));
        // Pagos 1.0 has no Totales, so the total stays null.
        Assert.Null(pago.MontoTotalPagos);
        var dr = Assert.Single(pago.DoctosRelacionados);
        // 80.00 − 50.00 leaves an outstanding balance of 30.00.
        Assert.Equal(("D9", 2, 80.00m, 50.00m, 30.00m), (dr.IdDocumento, dr.NumParcialidad, dr.ImpSaldoAnterior, dr.ImpPagado, dr.ImpSaldoInsoluto));
    }

    [Fact]
    public void Nomina12IsReadWithPercepcionesDeduccionesAndOtrosPagos()
    {
        var doc = _reader.Read(TestData.Example("nomina-40.xml"));

        var nomina = Assert.Single(doc.Nominas);
        Assert.Equal(("1.2", "O", 15m, 5500.00m, 450.00m, 10.00m),
            (nomina.ComplementoVer, nomina.TipoNomina, nomina.NumDiasPagados, nomina.TotalPercepciones, nomina.TotalDeducciones, nomina.TotalOtrosPagos));
        Assert.Equal(("Y6012345107", "0042", "P358W", "YUC", 352.50m),
            (nomina.EmisorRegistroPatronal, nomina.ReceptorNumEmpleado, nomina.ReceptorAntiguedad, nomina.ClaveEntFed, nomina.ReceptorSalarioDiarioIntegrado));
        // 250.00 exempt + 5250.00 taxed = 5500.00 TotalPercepciones.
        Assert.Equal((250.00m, 5250.00m, 450.00m), (nomina.P_TotalExento, nomina.P_TotalGravado, nomina.TotalImpuestosRetenidos));
        Assert.Equal(new[] { "001", "019" }, nomina.Percepciones.Select(p => p.TipoPercepcion));
        // The whole exempt total comes from the second percepción.
        Assert.Equal((250.00m, 250.00m), (nomina.Percepciones[1].ImporteGravado, nomina.Percepciones[1].ImporteExento));
        var deduccion = Assert.Single(nomina.Deducciones);
        Assert.Equal(("002", "ISR", 450.00m), (deduccion.TipoDeduccion, deduccion.Concepto, deduccion.Importe));
        var otroPago = Assert.Single(nomina.OtrosPagos);
        Assert.Equal(("002", 10.00m, 10.00m), (otroPago.TipoOtroPago, otroPago.Importe, otroPago.SubsidioCausado));
    }

    [Fact]
    public void EachNominaElementKeepsItsOwnData()
    {
        var doc = ReadXml(@"<cfdi:Comprobante xmlns:cfdi=""http://www.sat.gob.mx/cfd/4"" xmlns:nomina12=""http://www.sat.gob.mx/nomina12"" Version=""4.0"" TipoDeComprobante=""N"">
  <cfdi:Complemento>
    <nomina12:Nomina Version=""1.2"" TipoNomina=""O""><nomina12:Receptor NumEmpleado=""1"" />
      <nomina12:Percepciones><nomina12:Percepcion TipoPercepcion=""001"" ImporteGravado=""100"" ImporteExento=""0"" /></nomina12:Percepciones></nomina12:Nomina>
    <nomina12:Nomina Version=""1.2"" TipoNomina=""E""><nomina12:Receptor NumEmpleado=""2"" />
      <nomina12:Deducciones><nomina12:Deduccion TipoDeduccion=""002"" Importe=""5"" /></nomina12:Deducciones></nomina12:Nomina>
  </cfdi:Complemento></cfdi:Comprobante>");

        // Two Nomina elements in one complement are never merged. Each keeps its own receptor and
        // lists.
        Assert.Equal(new[] { ("1", 1, 0), ("2", 0, 1) },
            doc.Nominas.Select(n => (n.ReceptorNumEmpleado, n.Percepciones.Count, n.Deducciones.Count)));
    }

    [Fact]
    public void Version32AndUnknownVersionsGiveNull()
    {
        // Unsupported versions give null rather than an exception; the report job skips such files
        // without counting them as errors.
        Assert.Null(_reader.Read(TestData.Example("factura-32.xml")));
        Assert.Null(ReadXml(@"<cfdi:Comprobante xmlns:cfdi=""http://www.sat.gob.mx/cfd/4"" Version=""5.0"" />"));
    }

    [Fact]
    public void MissingOrUnreadableFileThrowsReaderException()
    {
        // A missing file also ends in ReaderException.
        Assert.Throws<ReaderException>(() => _reader.Read(Path.Combine(TestData.NewFolder(), "no-existe.xml")));
        var ex = Assert.Throws<ReaderException>(() => _reader.Read(TestData.Example("archivo-danado.xml")));
        // Malformed XML comes wrapped, with the XmlException as its cause.
        Assert.IsType<System.Xml.XmlException>(ex.InnerException);
        // A malformed amount in the body fails the whole document instead of returning it half read.
        var factura = File.ReadAllText(TestData.Example("factura-ingreso-40.xml")).Replace("Importe=\"1000.00\"", "Importe=\"\"");
        ex = Assert.Throws<ReaderException>(() => ReadXml(factura));
        Assert.IsType<System.FormatException>(ex.InnerException);
    }
}

/*
 * Tests for SatCfdiValidationService, each run against a LoopbackServer that returns a canned SOAP
 * answer and records the request that reached it. The Validate helper runs ValidateBatchesAsync to
 * completion and collects the progress callbacks as (processed, batch) pairs. The tests check the
 * result and message written into each document's SatValidation, the SOAP request sent, and how
 * failures stay per document. They also check batching and cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace Xml_report.Tests;

/// <summary>
/// SatCfdiValidationService against the test's own loopback server at the SatConsultaCfdiUrl of
/// App.config.
/// </summary>
public class SatCfdiValidationServiceTests
{
    private const string ServerPrefix = "http://127.0.0.1:18732/";

    /// <summary>
    /// Builds a SOAP answer from the four given values; EstatusCancelacion is always an empty
    /// element, which the first test expects to read back as an empty string.
    /// </summary>
    private static string Answer(string codigoEstatus, string estado, string esCancelable, string efos) =>
        "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><ConsultaResponse xmlns=\"http://tempuri.org/\">" +
        "<ConsultaResult xmlns:a=\"http://schemas.datacontract.org/2004/07/Sat.Cfdi.Negocio.ConsultaCfdi.Servicio\">" +
        $"<a:CodigoEstatus>{codigoEstatus}</a:CodigoEstatus><a:EsCancelable>{esCancelable}</a:EsCancelable><a:Estado>{estado}</a:Estado>" +
        $"<a:EstatusCancelacion /><a:ValidacionEFOS>{efos}</a:ValidacionEFOS></ConsultaResult></ConsultaResponse></s:Body></s:Envelope>";

    /// <summary>
    /// Each callback is stored in order, so the list shows how many documents were done after each
    /// batch and the number of that batch.
    /// </summary>
    private static List<(int, int)> Validate(List<CfdiDocument> docs, CancellationToken token = default)
    {
        var batches = new List<(int, int)>();
        using var service = new SatCfdiValidationService();
        // GetAwaiter().GetResult() rethrows the task's own exception rather than an
        // AggregateException, which lets the cancellation test see an OperationCanceledException
        // directly.
        service.ValidateBatchesAsync(docs, token, (processed, batch) => batches.Add((processed, batch))).GetAwaiter().GetResult();
        return batches;
    }

    [Fact]
    public void AnsweredQueryFillsTheResult()
    {
        var doc = new CfdiReader().Read(TestData.Example("factura-ingreso-40.xml"));
        using var server = new LoopbackServer(ServerPrefix,
            _ => Answer("S - Comprobante obtenido satisfactoriamente.", "Vigente", "Cancelable sin aceptación", "200"));

        var batches = Validate(new List<CfdiDocument> { doc });

        Assert.Equal(new[] { (1, 1) }, batches);
        var sat = doc.SatValidation;
        Assert.Equal(("Vigente", "S - Comprobante obtenido satisfactoriamente.", "Cancelable sin aceptación", ""),
            (sat.Estado, sat.CodigoEstatus, sat.EsCancelable, sat.EstatusCancelacion));
        // The service turns the EFOS code into a text: 200 yields the "not listed" description
        // here, while 100 yields the "listed" one in the next test.
        Assert.Equal(("200", "El emisor no se encuentra en el listado de EFOS del SAT."), (sat.ValidacionEFOSCodigo, sat.ValidacionEFOSDescripcion));
        Assert.Equal("Consulta SAT completada", sat.Mensaje);
        // The query time is local time, taken during the call, so it must fall within the last
        // minute.
        Assert.InRange(sat.FechaConsulta.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);

        // The server records a request before it answers, so the entry is already there once
        // Validate returns.
        var request = Assert.Single(server.Requests);
        Assert.Equal("\"http://tempuri.org/IConsultaCFDIService/Consulta\"", request.SoapAction);
        var expresion = XDocument.Parse(request.Body).Descendants(XName.Get("expresionImpresa", "http://tempuri.org/")).Single();
        Assert.Equal("Consulta", expresion.Parent.Name.LocalName);
        // The printed expression is built from the example file's issuer, receiver, total and
        // UUID.
        Assert.Equal("?re=CSU150101AB1&rr=M&A0101017B3&tt=1186.61&id=6F1B8C1E-3D5A-4B7C-9E2F-1A2B3C4D5E01", expresion.Value);
    }

    [Fact]
    public void NotFoundAnswerIsACompletedQuery()
    {
        var doc = new CfdiDocument { UUID = "00000000-0000-0000-0000-000000000000" };
        // The canned answer ignores the request, so any UUID gets this not-found reply.
        using var server = new LoopbackServer(ServerPrefix, _ => Answer("N - 602: Comprobante no encontrado.", "No Encontrado", "", "100"));

        Validate(new List<CfdiDocument> { doc });

        Assert.Equal(("No Encontrado", "N - 602: Comprobante no encontrado.", "Consulta SAT completada"),
            (doc.SatValidation.Estado, doc.SatValidation.CodigoEstatus, doc.SatValidation.Mensaje));
        Assert.Equal("El emisor se encuentra en el listado de EFOS del SAT.", doc.SatValidation.ValidacionEFOSDescripcion);
    }

    [Fact]
    public void AnswerThatIsNotTheExpectedXmlIsReported()
    {
        var docs = new List<CfdiDocument> { new CfdiDocument { UUID = "1" }, new CfdiDocument { UUID = "2" } };
        // Document "1" puts "id=1" in its request and gets well-formed XML without ConsultaResult;
        // document "2" gets text that does not parse as XML, so the two failure messages differ.
        using var server = new LoopbackServer(ServerPrefix, body => body.Contains("id=1") ? "<html>mantenimiento</html>" : "mantenimiento");

        Validate(docs);

        Assert.Equal(new[] { "Respuesta del SAT no válida: no contiene ConsultaResult.", "Respuesta del SAT no válida: no es XML." },
            docs.Select(d => d.SatValidation.Mensaje));
        Assert.All(docs, d => Assert.Equal("No consultado", d.SatValidation.Estado));
    }

    [Fact]
    public void UnreachableServerOrMissingUuidFailsOnlyThatDocument()
    {
        // No server is listening, so the first document fails to connect, while the second has no
        // UUID and is never sent; both still finish in one batch.
        var docs = new List<CfdiDocument> { new CfdiDocument { UUID = "6F1B8C1E-3D5A-4B7C-9E2F-1A2B3C4D5E01" }, new CfdiDocument() };

        var batches = Validate(docs);

        Assert.Equal(new[] { (2, 1) }, batches);
        Assert.StartsWith("Error de conexión con el SAT: ", docs[0].SatValidation.Mensaje);
        Assert.Equal("El CFDI no tiene UUID (timbre fiscal); no se consultó al SAT.", docs[1].SatValidation.Mensaje);
        Assert.All(docs, d => Assert.Equal("No consultado", d.SatValidation.Estado));
        Assert.All(docs, d => Assert.True(d.SatValidation.FechaConsulta.HasValue));
    }

    [Fact]
    public void DocumentsGoInBatchesOf100()
    {
        // None of these documents has a UUID, so no network call is made and only the batching is
        // measured: 101 documents give a full batch of 100 and a second batch of 1.
        var docs = Enumerable.Range(0, 101).Select(_ => new CfdiDocument()).ToList();

        Assert.Equal(new[] { (100, 1), (101, 2) }, Validate(docs));
    }

    [Fact]
    public void CancelledTokenStopsWithOperationCanceledException()
    {
        using var cancellation = new CancellationTokenSource();
        // The token is already cancelled before the call starts.
        cancellation.Cancel();

        Assert.ThrowsAny<OperationCanceledException>(() => Validate(new List<CfdiDocument> { new CfdiDocument() }, cancellation.Token));
    }
}

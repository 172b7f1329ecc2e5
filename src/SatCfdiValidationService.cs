using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace Xml_report;

/// <summary>
/// Queries the SAT's public CFDI status service (SOAP 1.1, at the SatConsultaCfdiUrl setting) for
/// each document, in batches of 100, and sets each document's SatValidation.
/// </summary>
public sealed class SatCfdiValidationService : IDisposable
{
    public const int BatchSize = 100;
    private static readonly XNamespace SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace TempuriNs = "http://tempuri.org/";

    /// <summary>
    /// One client serves every request of this service, and each request has its own 30-second
    /// timeout.
    /// </summary>
    private readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
    private readonly string _serviceUrl = ConfigurationManager.AppSettings["SatConsultaCfdiUrl"];

    /// <summary>
    /// After each batch, onBatch gets the documents processed so far and the batch number from 1.
    /// One document's failure is kept in its own result and never stops the others.
    /// </summary>
    public async Task ValidateBatchesAsync(List<CfdiDocument> docs, CancellationToken token, Action<int, int> onBatch)
    {
        // The list goes in batches of 100, and the batch number starts at 1. An empty list sends
        // no request and never calls onBatch.
        for (int start = 0, batchNumber = 1; start < docs.Count; start += BatchSize, batchNumber++)
        {
            token.ThrowIfCancellationRequested();
            // Select is lazy, so the requests start only when WhenAll enumerates them. At most 100
            // are in flight at once.
            var batch = docs.Skip(start).Take(BatchSize).Select(doc => ValidateAsync(doc, token));
            await Task.WhenAll(batch).ConfigureAwait(false);
            // A batch can finish even though cancellation was requested meanwhile. This check
            // keeps onBatch from reporting it.
            token.ThrowIfCancellationRequested();
            // For 250 documents onBatch gets (100, 1), (200, 2) and then (250, 3).
            onBatch(Math.Min(start + BatchSize, docs.Count), batchNumber);
        }
    }

    private async Task ValidateAsync(CfdiDocument doc, CancellationToken token)
    {
        // The result is attached before any check, so every document gets one and FechaConsulta is
        // set even when no query is made. Estado keeps its default unless an answer is parsed.
        var result = new SatCfdiValidationResult { FechaConsulta = DateTime.Now };
        doc.SatValidation = result;
        if (string.IsNullOrEmpty(doc.UUID))
        {
            result.Mensaje = "El CFDI no tiene UUID (timbre fiscal); no se consultó al SAT.";
            return;
        }

        try
        {
            // InvariantCulture keeps a dot in the total on any machine culture, e.g. tt=1186.61.
            var expresionImpresa = string.Format(CultureInfo.InvariantCulture, "?re={0}&rr={1}&tt={2}&id={3}",
                doc.EmisorRFC, doc.ReceptorRFC, doc.Total, doc.UUID);
            var envelope = new XElement(SoapNs + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", SoapNs.NamespaceName),
                new XElement(SoapNs + "Body",
                    new XElement(TempuriNs + "Consulta",
                        new XElement(TempuriNs + "expresionImpresa", expresionImpresa))));

            using var request = new HttpRequestMessage(HttpMethod.Post, _serviceUrl)
            {
                Content = new StringContent(envelope.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml")
            };
            // The quotes are part of the header value as sent.
            request.Headers.TryAddWithoutValidation("SOAPAction", "\"http://tempuri.org/IConsultaCFDIService/Consulta\"");

            using var response = await _httpClient.SendAsync(request, token).ConfigureAwait(false);
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                result.Mensaje = $"El SAT respondió con error HTTP {(int)response.StatusCode} ({response.ReasonPhrase}).";
                return;
            }

            // Matching goes by local name only, because the wrapper and its children use different
            // namespaces and prefixes.
            var consultaResult = XDocument.Parse(body).Descendants().FirstOrDefault(e => e.Name.LocalName == "ConsultaResult");
            if (consultaResult == null)
            {
                result.Mensaje = "Respuesta del SAT no válida: no contiene ConsultaResult.";
                return;
            }

            // A missing child gives null. An empty one gives "".
            string Valor(string localName) =>
                consultaResult.Elements().FirstOrDefault(e => e.Name.LocalName == localName)?.Value;

            result.Estado = Valor("Estado");
            result.CodigoEstatus = Valor("CodigoEstatus");
            result.EsCancelable = Valor("EsCancelable");
            result.EstatusCancelacion = Valor("EstatusCancelacion");
            result.ValidacionEFOSCodigo = Valor("ValidacionEFOS");
            result.ValidacionEFOSDescripcion = DescribeEfos(result.ValidacionEFOSCodigo);
            // This message is set last, so it appears only after the whole answer has been read.
            result.Mensaje = "Consulta SAT completada";
        }
        catch (XmlException)
        {
            result.Mensaje = "Respuesta del SAT no válida: no es XML.";
        }
        catch (TaskCanceledException) when (!token.IsCancellationRequested)
        {
            result.Mensaje = "Tiempo de espera agotado al consultar el SAT.";
        }
        catch (Exception ex) when (!token.IsCancellationRequested)
        {
            // GetBaseException gives the innermost cause, such as the socket error beneath the
            // HTTP exception.
            result.Mensaje = $"Error de conexión con el SAT: {ex.GetBaseException().Message}";
        }
    }

    /// <summary>
    /// Unknown codes come back unchanged, and null stays null.
    /// </summary>
    private static string DescribeEfos(string code)
    {
        switch (code)
        {
            case "200": return "El emisor no se encuentra en el listado de EFOS del SAT.";
            case "100": return "El emisor se encuentra en el listado de EFOS del SAT.";
            default: return code;
        }
    }

    public void Dispose()
    {
        _httpClient.Dispose();
    }
}

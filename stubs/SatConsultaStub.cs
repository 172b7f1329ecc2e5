// Stand-in for the SAT's public CFDI status service (ConsultaCFDIService.svc, SOAP 1.1
// Consulta), which can't be reached here. It answers from sat-registry.csv, a registry of issued
// CFDIs: a UUID whose emisor RFC, receptor RFC and total match gets its row's status; anything
// else "N - 602: Comprobante no encontrado.".
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Stubs;

internal sealed class SatConsultaStub
{
    private static readonly Regex Expresion = new Regex(@"^\?re=(?<re>.*)&rr=(?<rr>.*)&tt=(?<tt>.*)&id=(?<id>.*)$");

    // UUID, EmisorRFC, ReceptorRFC, Total, Estado, EsCancelable, EstatusCancelacion, ValidacionEFOS
    private readonly string[][] _registry;

    public SatConsultaStub(string registryPath)
    {
        _registry = File.ReadAllLines(registryPath).Skip(1)
            .Where(line => line.Trim().Length > 0)
            .Select(line => line.Split(','))
            .ToArray();
    }

    public (int, string, string) Answer(string path, string requestBody)
    {
        var expresion = XDocument.Parse(requestBody).Descendants()
            .FirstOrDefault(e => e.Name.LocalName == "expresionImpresa")?.Value;
        var match = Expresion.Match(expresion ?? "");
        if (!match.Success)
        {
            return (400, "text/plain", "Consulta sin expresionImpresa válida");
        }

        var row = _registry.FirstOrDefault(r =>
            string.Equals(r[0], match.Groups["id"].Value, StringComparison.OrdinalIgnoreCase)
            && r[1] == match.Groups["re"].Value
            && r[2] == match.Groups["rr"].Value
            && decimal.TryParse(match.Groups["tt"].Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var total)
            && total == decimal.Parse(r[3], CultureInfo.InvariantCulture));

        var result = row == null
            ? new[] { "N - 602: Comprobante no encontrado.", "", "No Encontrado", "", "" }
            : new[] { "S - Comprobante obtenido satisfactoriamente.", row[5], row[4], row[6], row[7] };
        var body =
            "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
            "<ConsultaResponse xmlns=\"http://tempuri.org/\"><ConsultaResult " +
            "xmlns:a=\"http://schemas.datacontract.org/2004/07/Sat.Cfdi.Negocio.ConsultaCfdi.Servicio\">" +
            string.Concat(new[] { "CodigoEstatus", "EsCancelable", "Estado", "EstatusCancelacion", "ValidacionEFOS" }
                .Select((name, i) => $"<a:{name}>{SecurityElement.Escape(result[i])}</a:{name}>")) +
            "</ConsultaResult></ConsultaResponse></s:Body></s:Envelope>";
        return (200, "text/xml; charset=utf-8", body);
    }
}

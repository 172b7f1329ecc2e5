/*
 * Holds the outcome of a SAT status query; Estado and Mensaje read "No consultado" and
 * FechaConsulta stays null until filled.
 */
using System;

namespace Xml_report;

public sealed class SatCfdiValidationResult
{
    public string Estado { get; set; } = "No consultado";
    public string Mensaje { get; set; } = "No consultado";
    public string CodigoEstatus { get; set; }
    public string EsCancelable { get; set; }
    public string EstatusCancelacion { get; set; }
    public string ValidacionEFOSCodigo { get; set; }
    public string ValidacionEFOSDescripcion { get; set; }
    public DateTime? FechaConsulta { get; set; }
}

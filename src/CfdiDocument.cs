/*
 * Plain data model for one parsed CFDI: header fields, the fiscal stamp, issuer and receiver data,
 * tax totals, and child lists for line items, payments and payroll entries, plus small result
 * shapes for licensing and activation. Every collection is created in a constructor and exposed
 * with a private setter, so callers fill the existing lists instead of replacing them, and an
 * empty document has empty lists rather than null ones. The only derived value is IvaTipoFactor,
 * recomputed on each read from the line items' transferred taxes.
 */
using System;
using System.Collections.Generic;

namespace Xml_report
{
    public class CfdiDocument
    {
        /// <summary>
        /// Created up front so a new document never has a null validation result; its defaults read
        /// "No consultado" until a real result replaces it.
        /// </summary>
        public SatCfdiValidationResult SatValidation { get; set; } = new SatCfdiValidationResult();
        public CfdiDocument()
        {
            // A document with no line items, payments or payroll entries keeps empty lists here,
            // so loops over them need no null checks.
            Conceptos = new List<Concepto>();
            Pagos = new List<Pago>();
            Nominas = new List<Nomina>();
        }

        public string Version { get; set; }
        public string Serie { get; set; }
        public string Folio { get; set; }
        public DateTime? Fecha { get; set; }
        public string TipoComprobante { get; set; } // I, E, P, N, T
        public string FormaPago { get; set; }
        public string MetodoPago { get; set; }
        public string TipoCambio { get; set; }
        public string LugarExpedicion { get; set; }
        public string Moneda { get; set; }

        /// <summary>
        /// Subtotal and Total are non-nullable and read 0 when never set, while Descuento and the
        /// tax totals are nullable, keeping "absent" distinct from zero.
        /// </summary>
        public decimal Subtotal { get; set; }
        public decimal? Descuento { get; set; }

        public decimal Total { get; set; }

        // Timbre Fiscal
        public string UUID { get; set; }
        public DateTime? FechaEmision { get; set; }
        public string FechaCertificacion { get; set; }

        // Emisor
        public string EmisorRFC { get; set; }
        public string EmisorNombre { get; set; }
        public string EmisorRegimenFiscal { get; set; }

        // Receptor
        public string ReceptorRFC { get; set; }
        public string ReceptorNombre { get; set; }
        public string ReceptorDomicilioFiscal { get; set; }
        public string ReceptorRegimenFiscal { get; set; }
        public string R_UsoCfdi { get; set; }

        // Impuestos Generales del comprobante
        public decimal? TotalImpuestosTrasladados { get; set; }
        public decimal? TotalImpuestosRetenidos { get; set; }
        public decimal? ImpuestoIva { get; set; }
        public decimal? ImpuestoIeps { get; set; }
        public decimal? RetencionIva { get; set; }
        public decimal? RetencionIsr { get; set; }

        /// <summary>
        /// Not cached: each read walks every concepto and every transferred tax with code "002", in
        /// list order. The first such entry's TipoFactor is kept, and the first later entry that
        /// differs returns "Mixto" at once. For example, IVA entries "Tasa" then "Exento" give
        /// "Mixto", two "Tasa" entries give "Tasa", and no IVA entry gives null.
        /// </summary>
        public string IvaTipoFactor
        {
            get
            {
                string tipoFactor = null;
                bool hasIva = false;
                bool hasTipoFactor = false;

                foreach (var concepto in Conceptos)
                {
                    foreach (var imp in concepto.ImpuestosTrasladados)
                    {
                        if (imp.Impuesto == "002") // IVA
                        {
                            hasIva = true;
                            // A flag is used instead of a null check so that a first entry with a
                            // null TipoFactor still counts as recorded; a later non-null value
                            // then compares unequal and yields "Mixto".
                            if (!hasTipoFactor)
                            {
                                tipoFactor = imp.TipoFactor;
                                hasTipoFactor = true;
                            }
                            else if (tipoFactor != imp.TipoFactor)
                            {
                                return "Mixto";
                            }
                        }
                    }
                }

                // Both flags are set together, so this returns null only when no IVA entry was
                // found.
                if (!hasIva || !hasTipoFactor) return null;
                
                return tipoFactor;
            }
        }

        public string Archivo { get; set; }

        /// <summary>
        /// Private setters keep these list instances fixed for the document's lifetime.
        /// </summary>
        public List<Concepto> Conceptos { get; private set; }
        public List<Pago> Pagos { get; private set; }
        public List<Nomina> Nominas { get; private set; }
    }

    public class Concepto
    {
        public Concepto()
        {
            // Transferred and withheld taxes are kept in separate lists, both created empty here.
            ImpuestosTrasladados = new List<ConceptoImpuesto>();
            ImpuestosRetenidos = new List<ConceptoImpuesto>();
        }

        public decimal Cantidad { get; set; }
        public string Unidad { get; set; }
        public string ClaveUnidad { get; set; }
        public string Descripcion { get; set; }
        public decimal ValorUnitario { get; set; }
        public decimal Importe { get; set; }
        public decimal? Descuento { get; set; }
        public string ClaveProdServ { get; set; }
        public string NoIdentificacion { get; set; }
        public string ObjetoImp { get; set; }

        public List<ConceptoImpuesto> ImpuestosTrasladados { get; private set; }
        public List<ConceptoImpuesto> ImpuestosRetenidos { get; private set; }
    }

    public class ConceptoImpuesto
    {
        public string Impuesto { get; set; }
        public string Direccion { get; set; } // Traslado / Retencion
        public string TipoFactor { get; set; }
        /// <summary>
        /// Nullable so a tax entry can omit base, rate or amount without reading as zero.
        /// </summary>
        public decimal? Base { get; set; }
        public decimal? TasaOCuota { get; set; }
        public decimal? Importe { get; set; }
    }

    public class DoctoRelacionado
    {
        public DoctoRelacionado()
        {
            // Same tax-list shape as Concepto, reusing ConceptoImpuesto for the related document's
            // taxes.
            ImpuestosTrasladados = new List<ConceptoImpuesto>();
            ImpuestosRetenidos = new List<ConceptoImpuesto>();
        }

        public string Folio { get; set; }
        public string IdDocumento { get; set; }
        public decimal ImpPagado { get; set; }

        public decimal ImpSaldoInsoluto { get; set; }

        public decimal ImpSaldoAnterior { get; set; }
        public string Moneda { get; set; }
        public decimal EquivalenciaDR { get; set; }

        // Datos del documento relacionado
        public string ObjetoImpDR { get; set; } // 01, 02, 03, 04
        public string MetodoDePagoDR { get; set; } // PPD, PUE
        /// <summary>
        /// Defaults to 0 when the source gives no installment number.
        /// </summary>
        public int NumParcialidad { get; set; }

        public List<ConceptoImpuesto> ImpuestosTrasladados { get; private set; }
        public List<ConceptoImpuesto> ImpuestosRetenidos { get; private set; }
    }

    // ============================================================================
    // LICENSING / ACTIVATION MODELS
    // ============================================================================

    /// <summary>Datos de licencia</summary>
    public class LicenseData
    {
        /// <summary>
        /// Holds the stored licence details; both dates are nullable and stay null when absent.
        /// </summary>
        public string Serial { get; set; }
        public string Rfc { get; set; }
        public string MachineId { get; set; }
        public DateTime? ActivatedAt { get; set; }
        public string LicenseType { get; set; }
        public DateTime? Expires { get; set; }
    }

    /// <summary>Estado de la licencia actual</summary>
    public class LicenseStatus
    {
        /// <summary>
        /// Defaults to false, so a status that is never filled in reads as invalid.
        /// </summary>
        public bool IsValid { get; set; }
        public DateTime? Expires { get; set; }
        public string LicenseType { get; set; }
        public string Message { get; set; }
    }

    /// <summary>Resultado de activar licencia</summary>
    public class ActivateResult
    {
        /// <summary>
        /// Success defaults to false until it is set explicitly.
        /// </summary>
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    /// <summary>Resultado de solicitar demo</summary>
    public class DemoResult
    {
        /// <summary>
        /// Serial and Expires stay null unless a demo is actually granted.
        /// </summary>
        public bool Success { get; set; }
        public string Serial { get; set; }
        public DateTime? Expires { get; set; }
        public string Message { get; set; }
    }
}

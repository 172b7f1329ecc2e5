/*
 * Models one payment entry of a payment complement and the documents it settles, held in a list
 * created empty in the constructor. Monto is non-nullable, while the summary totals are nullable
 * so missing totals stay null.
 */
using System;
using System.Collections.Generic;

namespace Xml_report
{
    public class Pago
    {
        public Pago()
        {
            DoctosRelacionados = new List<DoctoRelacionado>();
        }

        public DateTime? FechaPago { get; set; }
        public string FormaPago { get; set; }
        public decimal Monto { get; set; }
        public string Moneda { get; set; }
        /// <summary>
        /// Kept as the source string, not parsed to a number.
        /// </summary>
        public string TipoCambio { get; set; }
        public string NumOperacion { get; set; }
        public string RfcEmisorCtaOrd { get; set; }
        public string RfcEmisorCtaBenef { get; set; }
        public string NomBancoOrdExt { get; set; }
        public string TipoCadPago { get; set; }
        public string ComplementoVer { get; set; }

        public decimal? MontoTotalPagos { get; set; }
        public decimal? TotalTrasladosBaseIVA16 { get; set; }
        public decimal? TotalTrasladosImpuestoIVA16 { get; set; }
        public decimal? TotalRetencionesIVA { get; set; }
        public decimal? TotalRetencionesISR { get; set; }

        public List<DoctoRelacionado> DoctosRelacionados { get; private set; }
    }
}

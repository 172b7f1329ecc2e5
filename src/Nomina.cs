/*
 * Models one payroll complement attached to a CFDI: pay period dates, totals, employer and
 * employee data, and three child lists of perceptions, deductions and other payments. The lists
 * are created empty in the constructor and have private setters, so callers add entries to them.
 * The totals are stored as given; no member here sums the lists, so nothing keeps totals and
 * entries consistent. Each perception splits its amount into taxed and exempt parts, while
 * deductions and other payments carry a single Importe.
 */
using System;
using System.Collections.Generic;

namespace Xml_report
{
    public class Nomina
    {
        public Nomina()
        {
            Percepciones = new List<Percepcion>();
            Deducciones = new List<Deduccion>();
            OtrosPagos = new List<OtroPago>();
        }

        public string ComplementoVer { get; set; }
        public string TipoNomina { get; set; }
        /// <summary>
        /// Nullable dates stay null when the source omits them.
        /// </summary>
        public DateTime? FechaPago { get; set; }
        public DateTime? FechaInicialPago { get; set; }
        public DateTime? FechaFinalPago { get; set; }
        /// <summary>
        /// Decimal, so fractional day counts are kept exactly; it reads 0 when unset.
        /// </summary>
        public decimal NumDiasPagados { get; set; }
        public decimal TotalPercepciones { get; set; }
        public decimal TotalDeducciones { get; set; }
        public decimal TotalOtrosPagos { get; set; }

        public string EmisorCurp { get; set; }
        public string EmisorRegistroPatronal { get; set; }
        public string EmisorRfcPatron { get; set; }

        public string ReceptorCurp { get; set; }
        public string ReceptorNumSeguridadSocial { get; set; }
        public DateTime? ReceptorFechaInicioRelLaboral { get; set; }
        /// <summary>
        /// Seniority is kept as text as given and is not computed from the start date above.
        /// </summary>
        public string ReceptorAntiguedad { get; set; }
        public string ReceptorTipoContrato { get; set; }
        public string ReceptorTipoJornada { get; set; }
        public string ReceptorRegimenTipo { get; set; }
        public string ReceptorNumEmpleado { get; set; }
        public string ReceptorDepartamento { get; set; }
        public string ReceptorPuesto { get; set; }
        public string ReceptorRiesgoPuesto { get; set; }
        /// <summary>
        /// Non-nullable salaries read 0 when the source gives no value.
        /// </summary>
        public decimal ReceptorSalarioBaseCotApor { get; set; }
        public decimal ReceptorSalarioDiarioIntegrado { get; set; }
        public string ReceptorSindicalizado { get; set; }
        public string OrigenRecurso { get; set; }

        // Agregados
        public string ClaveEntFed { get; set; }
        public string PeriodicidadPago { get; set; }
        public decimal TotalImpuestosRetenidos { get; set; }
        public decimal TotalOtrasDeducciones { get; set; }
        /// <summary>
        /// Stored independently of Percepciones; no property recomputes them from ImporteGravado or
        /// ImporteExento.
        /// </summary>
        public decimal P_TotalExento { get; set; }
        public decimal P_TotalGravado { get; set; }
        public decimal P_TotalSueldos { get; set; }

        public List<Percepcion> Percepciones { get; private set; }
        public List<Deduccion> Deducciones { get; private set; }
        public List<OtroPago> OtrosPagos { get; private set; }
    }

    public class Percepcion
    {
        public string TipoPercepcion { get; set; }
        public string Clave { get; set; }
        public string Concepto { get; set; }
        public decimal ImporteGravado { get; set; }
        public decimal ImporteExento { get; set; }
    }

    public class Deduccion
    {
        public string TipoDeduccion { get; set; }
        public string Clave { get; set; }
        public string Concepto { get; set; }
        public decimal Importe { get; set; }
    }

    public class OtroPago
    {
        public string TipoOtroPago { get; set; }
        public string Clave { get; set; }
        public string Concepto { get; set; }
        public decimal Importe { get; set; }
        /// <summary>
        /// Kept apart from Importe so the subsidy can be reported alongside the amount paid.
        /// </summary>
        public decimal SubsidioCausado { get; set; }
    }
}

/*
 * Builds an Excel workbook with EPPlus from parsed CFDI documents and saves it to a path. The
 * workbook has four sheets: one row per document, one per concepto, one per payment or related
 * document, and one per payroll line that pairs percepciones with deducciones by index.
 * WriteReport resets the per-sheet row cursor fields, then runs the sheet writers in a fixed
 * order. Each writer puts headers in row 1, appends data from row 2 while advancing its cursor,
 * and finishes with ApplySheetStyles. Cells are placed by a running column index passed by ref, so
 * each header array must match its write order exactly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace Xml_report
{
    /// <summary>
    /// Its only state is the four row cursors, one per sheet, which the sheet writers read and
    /// advance while filling rows.
    /// </summary>
    public class ExcelReportWriter
    {
        /// <summary>
        /// Each cursor holds the next free row of its sheet; after a sheet is written, the cursor
        /// minus one is its last data row.
        /// </summary>
        private int _rowDocs, _rowConc, _rowPagos, _rowNomina;

        /// <summary>
        /// Fills a new in-memory package and writes it to outputPath in one call, so nothing
        /// reaches disk until every sheet has been built.
        /// </summary>
        public void WriteReport(List<CfdiDocument> documents, string outputPath)
        {
            if (documents == null) throw new ArgumentNullException(nameof(documents));
            // An empty path is rejected with the same exception type as a null one.
            if (string.IsNullOrEmpty(outputPath)) throw new ArgumentNullException(nameof(outputPath));

            // Disposing the package releases its in-memory workbook after SaveAs, or if any sheet
            // writer throws.
            using (var package = new ExcelPackage())
            {
                // Sheets are added in tab order, so Documentos is the first tab and Nómina the
                // last.
                var wsDocs = package.Workbook.Worksheets.Add("Documentos");
                var wsConc = package.Workbook.Worksheets.Add("Conceptos");
                var wsPagos = package.Workbook.Worksheets.Add("Pagos");
                var wsNomina = package.Workbook.Worksheets.Add("Nómina");

                // Cursors are reset on every call so a reused writer starts clean; each sheet
                // writer then moves its own cursor to row 2 after writing the headers.
                _rowDocs = 1;
                _rowConc = 1;
                _rowPagos = 1;
                _rowNomina = 1;

                // The writers share only the documents list and are independent of each other, but
                // each must run after its sheet is created and before SaveAs.
                WriteDocumentosSheet(wsDocs, documents);
                WriteConceptosSheet(wsConc, documents);
                WritePagosSheet(wsPagos, documents);
                WriteNominaSheet(wsNomina, documents);

                package.SaveAs(new FileInfo(outputPath));
            }
        }

        #region Documentos

        /// <summary>
        /// Writes one row per document with the 37 columns in the header array: 29 document fields
        /// followed by 8 SAT validation fields.
        /// </summary>
        private void WriteDocumentosSheet(ExcelWorksheet ws, List<CfdiDocument> documents)
        {
            string[] headers = new string[] {
                "Fecha","Folio","Serie","FechaTimbrado","Version","UUID","LugarExpedicion","MetodoPago","FormaPago",
                "TipoDeComprobante","Total","Moneda","TipoCambio","Descuento","SubTotal","IVA","IVA_TipoFactor","IEPS","RetIVA","RetISR",
                "E_Regimen","E_Nombre","E_RFC","R_Regimen","R_Nombre","R_RFC","R_DomicilioFiscal","R_UsoCfdi","Archivo",
                "SAT_Estado","SAT_CodigoEstatus","SAT_EsCancelable","SAT_EstatusCancelacion","SAT_ValidacionEFOS_Codigo","SAT_ValidacionEFOS_Descripcion","SAT_FechaConsulta","SAT_Mensaje"
            };
            // Headers go in row 1, and ApplySheetStyles later takes the column count from this
            // same array, so adding a header without a matching write shifts every later column.
            WriteHeaders(ws, headers);
            _rowDocs = 2;

            foreach (var doc in documents)
            {
                int col = 1;
                // Nullable dates and amounts go through SetDateCell and SetDecimalCell so that a
                // missing value leaves a blank, formatted cell rather than a zero.
                SetDateCell(ws, _rowDocs, col++, doc.Fecha, "dd/MM/yyyy HH:mm");
                ws.Cells[_rowDocs, col++].Value = doc.Folio;
                ws.Cells[_rowDocs, col++].Value = doc.Serie;
                SetDateCell(ws, _rowDocs, col++, doc.FechaEmision, "dd/MM/yyyy HH:mm");
                ws.Cells[_rowDocs, col++].Value = doc.Version;
                ws.Cells[_rowDocs, col++].Value = doc.UUID;
                ws.Cells[_rowDocs, col++].Value = doc.LugarExpedicion;
                ws.Cells[_rowDocs, col++].Value = doc.MetodoPago;
                ws.Cells[_rowDocs, col++].Value = doc.FormaPago;
                ws.Cells[_rowDocs, col++].Value = doc.TipoComprobante;
                SetDecimalCell(ws, _rowDocs, col++, doc.Total, "#,##0.00");
                ws.Cells[_rowDocs, col++].Value = doc.Moneda;
                ws.Cells[_rowDocs, col++].Value = doc.TipoCambio;
                SetDecimalCell(ws, _rowDocs, col++, doc.Descuento, "#,##0.00");
                SetDecimalCell(ws, _rowDocs, col++, doc.Subtotal, "#,##0.00");
                SetDecimalCell(ws, _rowDocs, col++, doc.ImpuestoIva, "#,##0.00");
                // This sheet has an IVA_TipoFactor column between IVA and IEPS that the other
                // sheets lack, which is why it writes its document columns inline instead of
                // calling WriteDocumentHeaderColumns.
                ws.Cells[_rowDocs, col++].Value = doc.IvaTipoFactor;
                SetDecimalCell(ws, _rowDocs, col++, doc.ImpuestoIeps, "#,##0.00");
                SetDecimalCell(ws, _rowDocs, col++, doc.RetencionIva, "#,##0.00");
                SetDecimalCell(ws, _rowDocs, col++, doc.RetencionIsr, "#,##0.00");
                ws.Cells[_rowDocs, col++].Value = doc.EmisorRegimenFiscal;
                ws.Cells[_rowDocs, col++].Value = doc.EmisorNombre;
                ws.Cells[_rowDocs, col++].Value = doc.EmisorRFC;
                ws.Cells[_rowDocs, col++].Value = doc.ReceptorRegimenFiscal;
                ws.Cells[_rowDocs, col++].Value = doc.ReceptorNombre;
                ws.Cells[_rowDocs, col++].Value = doc.ReceptorRFC;
                ws.Cells[_rowDocs, col++].Value = doc.ReceptorDomicilioFiscal;
                ws.Cells[_rowDocs, col++].Value = doc.R_UsoCfdi;
                ws.Cells[_rowDocs, col++].Value = doc.Archivo;
                // A document without SAT validation gets a fresh result object, so the SAT columns
                // take that object's default values instead of throwing on a null.
                var sat = doc.SatValidation ?? new SatCfdiValidationResult();
                ws.Cells[_rowDocs, col++].Value = sat.Estado;
                ws.Cells[_rowDocs, col++].Value = sat.CodigoEstatus;
                ws.Cells[_rowDocs, col++].Value = sat.EsCancelable;
                ws.Cells[_rowDocs, col++].Value = sat.EstatusCancelacion;
                ws.Cells[_rowDocs, col++].Value = sat.ValidacionEFOSCodigo;
                ws.Cells[_rowDocs, col++].Value = sat.ValidacionEFOSDescripcion;
                // Consultation time is shown with seconds, unlike the minute-level dates of the
                // document.
                SetDateCell(ws, _rowDocs, col++, sat.FechaConsulta, "dd/MM/yyyy HH:mm:ss");
                ws.Cells[_rowDocs, col++].Value = sat.Mensaje;
                _rowDocs++;
            }
            // With an empty list the cursor stays at 2, so the last row is 1 and ApplySheetStyles
            // styles only the header.
            int lastDocRow = _rowDocs - 1;
            ApplySheetStyles(ws, headers, lastDocRow);
        }
        #endregion

        #region Conceptos

        /// <summary>
        /// Writes one row per concepto. Each row repeats the parent document's 27 shared columns,
        /// then adds the concepto fields, 12 aggregated tax columns and the file name, for 50
        /// columns in all.
        /// </summary>
        private void WriteConceptosSheet(ExcelWorksheet ws, List<CfdiDocument> documents)
        {
            string[] headers = new string[] {
                "Fecha","Folio","Serie","FechaTimbrado","Version","UUID","LugarExpedicion","MetodoPago","FormaPago",
                "TipoDeComprobante","Total","Moneda","TipoCambio","Descuento","SubTotal","IVA","IEPS","RetIVA","RetISR",
                "E_Regimen","E_Nombre","E_RFC","R_Regimen","R_Nombre","R_RFC","R_DomicilioFiscal","R_UsoCfdi",
                "Cantidad","NoIdentificacion","Descripcion","ClaveProdServ","ClaveUnidad","Unidad","ValorUnitario","ObjetoImpt",
                "Descuento","Importe",
                "IVA_TipoFactor","IVA_Base","IVA_TasaOCuota","IVA_Importe",
                "IEPS_TipoFactor","IEPS_Base","IEPS_TasaOCuota","IEPS_Importe",
                "IVA_Retencion_Base","IVA_Retencion_Importe",
                "ISR_Retencion_Base","ISR_Retencion_Importe",
                "Archivo"
            };
            WriteHeaders(ws, headers);
            _rowConc = 2;

            foreach (var doc in documents)
            {
                // doc.Conceptos must be a non-null list; a document with no conceptos adds no row
                // to this sheet.
                foreach (var concepto in doc.Conceptos)
                {
                    int col = 1;
                    // Fills columns 1 to 27 and leaves col at 28, where the concepto fields start.
                    WriteDocumentHeaderColumns(ws, _rowConc, ref col, doc);
                    ws.Cells[_rowConc, col++].Value = concepto.Cantidad;
                    ws.Cells[_rowConc, col++].Value = concepto.NoIdentificacion;
                    ws.Cells[_rowConc, col++].Value = concepto.Descripcion;
                    ws.Cells[_rowConc, col++].Value = concepto.ClaveProdServ;
                    ws.Cells[_rowConc, col++].Value = concepto.ClaveUnidad;
                    ws.Cells[_rowConc, col++].Value = concepto.Unidad;
                    SetDecimalCell(ws, _rowConc, col++, concepto.ValorUnitario, "#,##0.00");
                    ws.Cells[_rowConc, col++].Value = concepto.ObjetoImp;
                    SetDecimalCell(ws, _rowConc, col++, concepto.Descuento, "#,##0.00");
                    SetDecimalCell(ws, _rowConc, col++, concepto.Importe, "#,##0.00");

                    // Writes 12 tax columns: IVA and IEPS transfers with four columns each, then
                    // IVA and ISR withholdings with two columns each.
                    WriteConceptTaxColumns(ws, _rowConc, ref col, concepto);

                    ws.Cells[_rowConc, col++].Value = doc.Archivo;
                    _rowConc++;
                }
            }
            int lastConcRow = _rowConc - 1;
            ApplySheetStyles(ws, headers, lastConcRow);
        }
        #endregion

        #region Pagos

        /// <summary>
        /// Writes payment rows. Each related document of a payment gets its own row, and a payment
        /// with none still gets one row, so no payment is dropped from the sheet.
        /// </summary>
        private void WritePagosSheet(ExcelWorksheet ws, List<CfdiDocument> documents)
        {
            string[] headers = new string[] {
                "Fecha","Folio","Serie","FechaTimbrado","Version","UUID","LugarExpedicion","MetodoPago","FormaPago",
                "TipoDeComprobante","Total","Moneda","TipoCambio","Descuento","SubTotal","IVA","IEPS","RetIVA","RetISR",
                "E_Regimen","E_Nombre","E_RFC","R_Regimen","R_Nombre","R_RFC","R_DomicilioFiscal","R_UsoCfdi",
                "Cantidad","NoIdentificacion","Descripcion","ClaveProdServ","ClaveUnidad","Unidad","ValorUnitario","ObjetoImpt",
                "Descuento","Importe",
                "Complemento_Ver","MontoTotalPagos","TotalTrasladosBaseIVA16","TotalTrasladosImpuestoIVA16","TotalRetencionesIVA",
                "FechaPago","Monto","MonedaP","TipoCambioP","FormaDePagoP",
                "Folio","IdDocumento","MonedaDR","EquivalenciaDR","ObjetoImpDR","NumParcialidad","ImpSaldoAnt","ImpPagado","ImpSaldoInsoluto",
                "TotalRetencionesISR",
                "IVA_DR_Base","IVA_DR_TasaOCuota","IVA_DR_Importe","IVA_DR_TipoFactor",
                "RetIVA_DR_Base","RetIVA_DR_Importe",
                "RetISR_DR_Base","RetISR_DR_Importe",
                "IEPS_DR_Base","IEPS_DR_TasaOCuota","IEPS_DR_Importe","IEPS_DR_TipoFactor",
                "Archivo"
            };
            WriteHeaders(ws, headers);
            _rowPagos = 2;

            foreach (var doc in documents)
            {
                foreach (var pago in doc.Pagos)
                {
                    // Example: a payment with three related documents produces three rows; only
                    // the first carries the payment-level totals, so summing those columns counts
                    // each payment once.
                    if (pago.DoctosRelacionados.Count > 0)
                    {
                        for (int i = 0; i < pago.DoctosRelacionados.Count; i++)
                        {
                            WritePagoRow(ws, doc, pago, pago.DoctosRelacionados[i], i == 0);
                        }
                    }
                    else
                    {
                        // Without related documents, the single row carries the totals and leaves
                        // the related-document and tax columns blank.
                        WritePagoRow(ws, doc, pago, null, true);
                    }
                }
            }
            int lastPagosRow = _rowPagos - 1;
            ApplySheetStyles(ws, headers, lastPagosRow);
        }

        /// <summary>
        /// Writes one row and advances _rowPagos. Payment fields such as FechaPago and Monto repeat
        /// on every row; the complement totals appear only when writePaymentTotals is true.
        /// </summary>
        private void WritePagoRow(ExcelWorksheet ws, CfdiDocument doc, Pago pago, DoctoRelacionado dr, bool writePaymentTotals)
        {
            int col = 1;
            WriteDocumentHeaderColumns(ws, _rowPagos, ref col, doc);

            // These 10 blanks fill the concepto columns (Cantidad through Importe) that the Pagos
            // headers keep so its layout lines up with Conceptos.
            ws.Cells[_rowPagos, col++].Value = null;
            ws.Cells[_rowPagos, col++].Value = null;
            ws.Cells[_rowPagos, col++].Value = null;
            ws.Cells[_rowPagos, col++].Value = null;
            ws.Cells[_rowPagos, col++].Value = null;
            ws.Cells[_rowPagos, col++].Value = null;
            ws.Cells[_rowPagos, col++].Value = null;
            ws.Cells[_rowPagos, col++].Value = null;

            ws.Cells[_rowPagos, col++].Value = null;
            ws.Cells[_rowPagos, col++].Value = null;

            // With writePaymentTotals false the total is passed as null, so the cell stays empty
            // but still gets the number format.
            ws.Cells[_rowPagos, col++].Value = writePaymentTotals ? pago.ComplementoVer : null;
            SetDecimalCell(ws, _rowPagos, col++, writePaymentTotals ? pago.MontoTotalPagos : null, "#,##0.00");
            SetDecimalCell(ws, _rowPagos, col++, writePaymentTotals ? pago.TotalTrasladosBaseIVA16 : null, "#,##0.00");
            SetDecimalCell(ws, _rowPagos, col++, writePaymentTotals ? pago.TotalTrasladosImpuestoIVA16 : null, "#,##0.00");
            SetDecimalCell(ws, _rowPagos, col++, writePaymentTotals ? pago.TotalRetencionesIVA : null, "#,##0.00");
            // Payment date, amount, currency, exchange rate and payment form are written on every
            // row of the payment.
            SetDateCell(ws, _rowPagos, col++, pago.FechaPago, "dd/MM/yyyy HH:mm");
            SetDecimalCell(ws, _rowPagos, col++, pago.Monto, "#,##0.00");
            ws.Cells[_rowPagos, col++].Value = pago.Moneda;
            ws.Cells[_rowPagos, col++].Value = pago.TipoCambio;
            ws.Cells[_rowPagos, col++].Value = pago.FormaPago;

            // The nine related-document columns run from Folio through ImpSaldoInsoluto.
            if (dr != null)
            {
                ws.Cells[_rowPagos, col++].Value = dr.Folio;
                ws.Cells[_rowPagos, col++].Value = dr.IdDocumento;
                ws.Cells[_rowPagos, col++].Value = dr.Moneda;
                SetDecimalCell(ws, _rowPagos, col++, dr.EquivalenciaDR, "#,##0.00");
                ws.Cells[_rowPagos, col++].Value = dr.ObjetoImpDR;
                ws.Cells[_rowPagos, col++].Value = dr.NumParcialidad;
                SetDecimalCell(ws, _rowPagos, col++, dr.ImpSaldoAnterior, "#,##0.00");
                SetDecimalCell(ws, _rowPagos, col++, dr.ImpPagado, "#,##0.00");
                SetDecimalCell(ws, _rowPagos, col++, dr.ImpSaldoInsoluto, "#,##0.00");
            }
            else
            {
                // Nine blanks stand in for the related-document columns so that
                // TotalRetencionesISR and the tax columns stay under their headers.
                for (int i = 0; i < 9; i++) ws.Cells[_rowPagos, col++].Value = null;
            }

            // TotalRetencionesISR sits after the related-document block in the header order, so it
            // is written here rather than with the other totals.
            SetDecimalCell(ws, _rowPagos, col++, writePaymentTotals ? pago.TotalRetencionesISR : null, "#,##0.00");
            // With dr null every aggregate is null, and all 12 tax cells are written empty but
            // formatted.
            WritePagoTaxColumns(ws, _rowPagos, ref col, dr);

            ws.Cells[_rowPagos, col++].Value = doc.Archivo;
            _rowPagos++;
        }

        /// <summary>
        /// Helper para Excel Pagos: escribe columnas de impuestos de DR en caso de existir.
        /// </summary>
        private void WritePagoTaxColumns(ExcelWorksheet ws, int row, ref int col, DoctoRelacionado dr)
        {
            // Each tax is aggregated by code across the related document's list, so several
            // entries with the same code collapse into one set of columns.
            ConceptoImpuesto ivaTras = dr == null ? null : AggregateTax(dr.ImpuestosTrasladados, "002");
            ConceptoImpuesto ieps = dr == null ? null : AggregateTax(dr.ImpuestosTrasladados, "003");
            ConceptoImpuesto retIva = dr == null ? null : AggregateTax(dr.ImpuestosRetenidos, "002");
            ConceptoImpuesto retIsr = dr == null ? null : AggregateTax(dr.ImpuestosRetenidos, "001");

            // IVA DR (de ImpuestosTrasladados impuesto 002)
            SetDecimalCell(ws, row, col++, ivaTras?.Base, "#,##0.00");
            // A rate format of up to eight decimals shows, for example, 0.16 as 0.16 and 0.160000
            // also as 0.16, with no padding.
            SetDecimalCell(ws, row, col++, ivaTras?.TasaOCuota, "0.########");
            SetDecimalCell(ws, row, col++, ivaTras?.Importe, "#,##0.00");
            // Here TipoFactor comes after the amounts, unlike WriteTaxTransfer, which puts it
            // first; that is why this block does not reuse that helper.
            ws.Cells[row, col++].Value = ivaTras?.TipoFactor;

            // RetIVA DR (de ImpuestosRetenidos impuesto 002)
            SetDecimalCell(ws, row, col++, retIva?.Base, "#,##0.00");
            SetDecimalCell(ws, row, col++, retIva?.Importe, "#,##0.00");

            // RetISR DR (de ImpuestosRetenidos impuesto 001)
            SetDecimalCell(ws, row, col++, retIsr?.Base, "#,##0.00");
            SetDecimalCell(ws, row, col++, retIsr?.Importe, "#,##0.00");

            // IEPS DR (de ImpuestosTrasladados impuesto 003)
            SetDecimalCell(ws, row, col++, ieps?.Base, "#,##0.00");
            SetDecimalCell(ws, row, col++, ieps?.TasaOCuota, "0.########");
            SetDecimalCell(ws, row, col++, ieps?.Importe, "#,##0.00");
            ws.Cells[row, col++].Value = ieps?.TipoFactor;
        }

        #endregion

        #region Nómina

        /// <summary>
        /// Writes payroll rows. Each nómina spreads over as many rows as its longer list of
        /// percepciones or deducciones, and those two lists are paired by position on each row.
        /// </summary>
        private void WriteNominaSheet(ExcelWorksheet ws, List<CfdiDocument> documents)
        {
            string[] headers = new string[] {
                "Fecha","Folio","Serie","FechaTimbrado","Version","UUID","LugarExpedicion","MetodoPago","FormaPago",
                "TipoDeComprobante","Total","Moneda","TipoCambio","Descuento","SubTotal","IVA","IEPS","RetIVA","RetISR",
                "E_Regimen","E_Nombre","E_RFC","R_Regimen","R_Nombre","R_RFC","R_DomicilioFiscal","R_UsoCfdi",
                "Cantidad","NoIdentificacion","Descripcion","ClaveProdServ","ClaveUnidad","Unidad","ValorUnitario","ObjetoImpt",
                "Descuento","Importe",
                "Complemento_Ver","FechaPago","NumDiasPagados","FechaInicialPago","FechaFinalPago","TipoNomina",
                "TotalPercepciones","TotalDeducciones","RfcPatronOrigen","RegistroPatronal","OrigenRecurso",
                "NumEmpleado","Departamento","Puesto","TipoRegimen","TipoContrato","NumSeguridadSocial","Curp",
                "Sindicalizado","RiesgoPuesto","Antigüedad","FechaInicioRelLaboral","ClaveEntFed","TipoJornada","PeriodicidadPago",
                "SalarioDiarioIntegrado","SalarioBaseCotApor",
                "P_TotalExento","P_TotalGravado","P_TotalSueldos","P_ImporteExento","P_ImporteGravado","P_Clave","P_Concepto","P_TipoPercepcion",
                "TotalImpuestosRetenidos","TotalOtrasDeducciones",
                "D_Importe","D_Clave","D_Concepto","D_TipoDeduccion",
                "Nombre_Archivo","TotalOtrosPagos","OtroPago_Detalle"
            };
            WriteHeaders(ws, headers);
            _rowNomina = 2;

            foreach (var doc in documents)
            {
                foreach (var nom in doc.Nominas)
                {
                    int percCount = nom.Percepciones.Count;
                    int deducCount = nom.Deducciones.Count;
                    // Example: 3 percepciones and 1 deducción give 3 rows; the deducción is on row
                    // 1, and rows 2 and 3 have blank deducción columns.
                    int maxCount = Math.Max(percCount, deducCount);
                    // A nómina with neither percepciones nor deducciones still gets one row
                    // carrying its general fields.
                    if (maxCount == 0) maxCount = 1;

                    for (int i = 0; i < maxCount; i++)
                    {
                        int col = 1;
                        // The shared document columns, then 10 blank concepto columns, keep Nómina
                        // aligned with the first 37 columns of Conceptos and Pagos.
                        WriteDocumentHeaderColumns(ws, _rowNomina, ref col, doc);

                        // CFDI concepto fields (blank for nomina rows)
                        for (int c = 0; c < 10; c++) ws.Cells[_rowNomina, col++].Value = null;

                        // The 27 nómina-level fields from here to SalarioBaseCotApor repeat on
                        // every row of the nómina.
                        ws.Cells[_rowNomina, col++].Value = nom.ComplementoVer;
                        SetDateCell(ws, _rowNomina, col++, nom.FechaPago, "dd/MM/yyyy");
                        SetDecimalCell(ws, _rowNomina, col++, nom.NumDiasPagados, "#,##0.00");
                        SetDateCell(ws, _rowNomina, col++, nom.FechaInicialPago, "dd/MM/yyyy");
                        SetDateCell(ws, _rowNomina, col++, nom.FechaFinalPago, "dd/MM/yyyy");
                        ws.Cells[_rowNomina, col++].Value = nom.TipoNomina;
                        SetDecimalCell(ws, _rowNomina, col++, nom.TotalPercepciones, "#,##0.00");
                        SetDecimalCell(ws, _rowNomina, col++, nom.TotalDeducciones, "#,##0.00");
                        ws.Cells[_rowNomina, col++].Value = nom.EmisorRfcPatron;
                        ws.Cells[_rowNomina, col++].Value = nom.EmisorRegistroPatronal;
                        ws.Cells[_rowNomina, col++].Value = nom.OrigenRecurso;
                        ws.Cells[_rowNomina, col++].Value = nom.ReceptorNumEmpleado;
                        ws.Cells[_rowNomina, col++].Value = nom.ReceptorDepartamento;
                        ws.Cells[_rowNomina, col++].Value = nom.ReceptorPuesto;
                        ws.Cells[_rowNomina, col++].Value = nom.ReceptorRegimenTipo;
                        ws.Cells[_rowNomina, col++].Value = nom.ReceptorTipoContrato;
                        ws.Cells[_rowNomina, col++].Value = nom.ReceptorNumSeguridadSocial;
                        ws.Cells[_rowNomina, col++].Value = nom.ReceptorCurp;
                        ws.Cells[_rowNomina, col++].Value = nom.ReceptorSindicalizado;
                        ws.Cells[_rowNomina, col++].Value = nom.ReceptorRiesgoPuesto;
                        ws.Cells[_rowNomina, col++].Value = nom.ReceptorAntiguedad;
                        SetDateCell(ws, _rowNomina, col++, nom.ReceptorFechaInicioRelLaboral, "dd/MM/yyyy");
                        ws.Cells[_rowNomina, col++].Value = nom.ClaveEntFed;
                        ws.Cells[_rowNomina, col++].Value = nom.ReceptorTipoJornada;
                        ws.Cells[_rowNomina, col++].Value = nom.PeriodicidadPago;
                        SetDecimalCell(ws, _rowNomina, col++, nom.ReceptorSalarioDiarioIntegrado, "#,##0.00");
                        SetDecimalCell(ws, _rowNomina, col++, nom.ReceptorSalarioBaseCotApor, "#,##0.00");

                        // Percepción columns are filled only while i is in range; the eight
                        // columns run from P_TotalExento through P_TipoPercepcion.
                        if (i < percCount)
                        {
                            var p = nom.Percepciones[i];
                            // The three percepción totals belong to the whole nómina but appear on
                            // every row that has a percepción, so summing them over rows counts
                            // them more than once.
                            SetDecimalCell(ws, _rowNomina, col++, nom.P_TotalExento, "#,##0.00");
                            SetDecimalCell(ws, _rowNomina, col++, nom.P_TotalGravado, "#,##0.00");
                            SetDecimalCell(ws, _rowNomina, col++, nom.P_TotalSueldos, "#,##0.00");
                            SetDecimalCell(ws, _rowNomina, col++, p.ImporteExento, "#,##0.00");
                            SetDecimalCell(ws, _rowNomina, col++, p.ImporteGravado, "#,##0.00");
                            ws.Cells[_rowNomina, col++].Value = p.Clave;
                            ws.Cells[_rowNomina, col++].Value = p.Concepto;
                            ws.Cells[_rowNomina, col++].Value = p.TipoPercepcion;
                        }
                        else
                        {
                            // Eight blanks match the eight percepción columns above, keeping the
                            // deducción block in place.
                            for (int v = 0; v < 8; v++) ws.Cells[_rowNomina, col++].Value = null;
                        }

                        // These two deducción totals are written on every row, whether or not the
                        // row has a deducción.
                        SetDecimalCell(ws, _rowNomina, col++, nom.TotalImpuestosRetenidos, "#,##0.00");
                        SetDecimalCell(ws, _rowNomina, col++, nom.TotalOtrasDeducciones, "#,##0.00");

                        if (i < deducCount)
                        {
                            var deduccion = nom.Deducciones[i];
                            SetDecimalCell(ws, _rowNomina, col++, deduccion.Importe, "#,##0.00");
                            ws.Cells[_rowNomina, col++].Value = deduccion.Clave;
                            ws.Cells[_rowNomina, col++].Value = deduccion.Concepto;
                            ws.Cells[_rowNomina, col++].Value = deduccion.TipoDeduccion;
                        }
                        else
                        {
                            // Four blanks match the Importe, Clave, Concepto and TipoDeduccion
                            // columns.
                            for (int v = 0; v < 4; v++) ws.Cells[_rowNomina, col++].Value = null;
                        }

                        // The file name sits before the other-payment columns here, unlike the
                        // other sheets, where Archivo is last.
                        ws.Cells[_rowNomina, col++].Value = doc.Archivo;
                        SetDecimalCell(ws, _rowNomina, col++, nom.TotalOtrosPagos, "#,##0.00");
                        // The same combined other-payment text is repeated on every row of the
                        // nómina.
                        ws.Cells[_rowNomina, col++].Value = BuildOtroPagoDetail(nom.OtrosPagos);

                        _rowNomina++;
                    }
                }
            }
            int lastNomRow = _rowNomina - 1;
            ApplySheetStyles(ws, headers, lastNomRow);
        }

        /// <summary>
        /// Flattens all other-payments into one cell; returns null for a null or empty list so the
        /// cell stays blank.
        /// </summary>
        private string BuildOtroPagoDetail(List<OtroPago> otrosPagos)
        {
            if (otrosPagos == null || otrosPagos.Count == 0) return null;
            var parts = new List<string>();
            // Each entry becomes one segment such as "Tipo=…; Clave=…; Concepto=…; Importe=12.50;
            // SubsidioCausado=0.00", with amounts formatted to two decimals in the current
            // culture.
            foreach (var op in otrosPagos)
                parts.Add($"Tipo={op.TipoOtroPago}; Clave={op.Clave}; Concepto={op.Concepto}; " +
                          $"Importe={op.Importe:0.00}; SubsidioCausado={op.SubsidioCausado:0.00}");
            // Two entries give "segment1 | segment2", so the separator must not appear inside a
            // field for the text to split back cleanly.
            return string.Join(" | ", parts);
        }

        #endregion

        #region Shared Helpers

        /// <summary>
        /// Writes the 27 columns from Fecha through R_UsoCfdi that begin the Conceptos, Pagos and
        /// Nómina rows, and leaves col pointing at the next free column.
        /// </summary>
        private void WriteDocumentHeaderColumns(ExcelWorksheet ws, int row, ref int col, CfdiDocument doc)
        {
            SetDateCell(ws, row, col++, doc.Fecha, "dd/MM/yyyy HH:mm");
            ws.Cells[row, col++].Value = doc.Folio;
            ws.Cells[row, col++].Value = doc.Serie;
            SetDateCell(ws, row, col++, doc.FechaEmision, "dd/MM/yyyy HH:mm");
            ws.Cells[row, col++].Value = doc.Version;
            ws.Cells[row, col++].Value = doc.UUID;
            ws.Cells[row, col++].Value = doc.LugarExpedicion;
            ws.Cells[row, col++].Value = doc.MetodoPago;
            ws.Cells[row, col++].Value = doc.FormaPago;
            ws.Cells[row, col++].Value = doc.TipoComprobante;
            SetDecimalCell(ws, row, col++, doc.Total, "#,##0.00");
            ws.Cells[row, col++].Value = doc.Moneda;
            ws.Cells[row, col++].Value = doc.TipoCambio;
            SetDecimalCell(ws, row, col++, doc.Descuento, "#,##0.00");
            SetDecimalCell(ws, row, col++, doc.Subtotal, "#,##0.00");
            SetDecimalCell(ws, row, col++, doc.ImpuestoIva, "#,##0.00");
            SetDecimalCell(ws, row, col++, doc.ImpuestoIeps, "#,##0.00");
            SetDecimalCell(ws, row, col++, doc.RetencionIva, "#,##0.00");
            SetDecimalCell(ws, row, col++, doc.RetencionIsr, "#,##0.00");
            ws.Cells[row, col++].Value = doc.EmisorRegimenFiscal;
            ws.Cells[row, col++].Value = doc.EmisorNombre;
            ws.Cells[row, col++].Value = doc.EmisorRFC;
            ws.Cells[row, col++].Value = doc.ReceptorRegimenFiscal;
            ws.Cells[row, col++].Value = doc.ReceptorNombre;
            ws.Cells[row, col++].Value = doc.ReceptorRFC;
            ws.Cells[row, col++].Value = doc.ReceptorDomicilioFiscal;
            ws.Cells[row, col++].Value = doc.R_UsoCfdi;
        }

        /// <summary>
        /// Header cells are 1-based, so headers[0] lands in column 1 of row 1.
        /// </summary>
        private void WriteHeaders(ExcelWorksheet ws, string[] headers)
        {
            for (int j = 0; j < headers.Length; j++)
                ws.Cells[1, j + 1].Value = headers[j];
        }

        /// <summary>
        /// Stores the decimal itself, or null, then applies the format in both cases, so a cell
        /// filled later or by hand keeps the number format.
        /// </summary>
        private void SetDecimalCell(ExcelWorksheet ws, int row, int col, decimal? value, string format)
        {
            // The object cast lets both branches of the conditional share a type; without it, null
            // and decimal would not combine.
            ws.Cells[row, col].Value = value.HasValue ? (object)value.Value : null;
            ws.Cells[row, col].Style.Numberformat.Format = format;
        }

        /// <summary>
        /// Same pattern as SetDecimalCell for dates: the value is stored as a DateTime so Excel can
        /// sort and filter it, and the format controls only how it is shown.
        /// </summary>
        private void SetDateCell(ExcelWorksheet ws, int row, int col, DateTime? value, string format)
        {
            ws.Cells[row, col].Value = value.HasValue ? (object)value.Value : null;
            ws.Cells[row, col].Style.Numberformat.Format = format;
        }

        /// <summary>
        /// Escribe columnas de impuestos Traslado/Retención para un concepto.
        /// Orden: IVA_TipoFactor, IVA_Base, IVA_TasaOCuota, IVA_Importe,
        ///         IEPS_TipoFactor, IEPS_Base, IEPS_TasaOCuota, IEPS_Importe,
        ///         IVA_Retencion_Base, IVA_Retencion_Importe,
        ///         ISR_Retencion_Base, ISR_Retencion_Importe
        /// Cuando hay múltiples impuestos del mismo código, un TipoFactor distinto se marca "Mixto" y una tasa distinta queda vacía.
        /// </summary>
        private void WriteConceptTaxColumns(ExcelWorksheet ws, int row, ref int col, Concepto concepto)
        {
            // IVA is code 002 in both lists, IEPS is 003 and ISR is 001; the code is matched
            // against Impuesto as an exact string.
            ConceptoImpuesto ivaTras = AggregateTax(concepto.ImpuestosTrasladados, "002");
            ConceptoImpuesto iepsTras = AggregateTax(concepto.ImpuestosTrasladados, "003");
            ConceptoImpuesto ivaRet = AggregateTax(concepto.ImpuestosRetenidos, "002");
            ConceptoImpuesto isrRet = AggregateTax(concepto.ImpuestosRetenidos, "001");

            // Each call advances col by four, so the IVA transfer block fills four columns and the
            // IEPS block starts right after it.
            WriteTaxTransfer(ws, row, ref col, ivaTras);
            WriteTaxTransfer(ws, row, ref col, iepsTras);

            SetDecimalCell(ws, row, col++, ivaRet?.Base, "#,##0.00");
            SetDecimalCell(ws, row, col++, ivaRet?.Importe, "#,##0.00");

            SetDecimalCell(ws, row, col++, isrRet?.Base, "#,##0.00");
            SetDecimalCell(ws, row, col++, isrRet?.Importe, "#,##0.00");
        }

        private void WriteTaxTransfer(ExcelWorksheet ws, int row, ref int col, ConceptoImpuesto tax)
        {
            ws.Cells[row, col++].Value = tax?.TipoFactor;
            SetDecimalCell(ws, row, col++, tax?.Base, "#,##0.00");
            SetDecimalCell(ws, row, col++, tax?.TasaOCuota, "0.########");
            SetDecimalCell(ws, row, col++, tax?.Importe, "#,##0.00");
        }

        /// <summary>
        /// Agrega impuestos de un mismo código sumando Base e Importe.
        /// Si los factores son distintos usa "Mixto"; si las tasas son distintas la tasa queda vacía.
        /// </summary>
        private ConceptoImpuesto AggregateTax(List<ConceptoImpuesto> taxes, string code)
        {
            // A null list gives null, and so does a list with no entry for the code; callers turn
            // both into blank cells.
            if (taxes == null) return null;
            // Example: traslados with bases 100 and 50, both at rate 0.16 with factor Tasa, give
            // Base 150, TasaOCuota 0.16, TipoFactor Tasa and the summed Importe.
            var filtered = taxes.Where(t => t.Impuesto == code).ToList();
            if (filtered.Count == 0) return null;

            // Direccion is taken from the first match only; Base and Importe are summed, while
            // TipoFactor and the rate are kept only if every entry agrees.
            return new ConceptoImpuesto
            {
                Impuesto = code,
                Direccion = filtered[0].Direccion,
                TipoFactor = UniformString(filtered, true),
                Base = SumOptional(filtered, t => t.Base),
                TasaOCuota = UniformDecimal(filtered, t => t.TasaOCuota),
                Importe = SumOptional(filtered, t => t.Importe)
            };
        }

        /// <summary>
        /// Compares each entry's TipoFactor with the first, using case-sensitive string equality,
        /// and returns "Mixto" at the first difference; a single entry returns its own factor.
        /// </summary>
        private string UniformString(List<ConceptoImpuesto> taxes, bool factor)
        {
            // With factor false, every value is null, so the method returns null.
            string first = factor ? taxes[0].TipoFactor : null;
            for (int i = 1; i < taxes.Count; i++)
            {
                string val = factor ? taxes[i].TipoFactor : null;
                if (val != first) return "Mixto";
            }
            return first;
        }

        /// <summary>
        /// Returns the common value if every entry agrees; one difference, including a null against
        /// a value, returns null, which leaves the rate cell blank.
        /// </summary>
        private decimal? UniformDecimal(List<ConceptoImpuesto> taxes, Func<ConceptoImpuesto, decimal?> selector)
        {
            decimal? first = selector(taxes[0]);
            for (int i = 1; i < taxes.Count; i++)
            {
                decimal? val = selector(taxes[i]);
                // Nullable comparison treats null and 0.16 as different, so a Tasa entry mixed
                // with an Exento entry that has no rate yields null.
                if (val != first) return null;
            }
            return first;
        }

        /// <summary>
        /// Adds the values that are present and skips nulls; for example, 16, null and 8 sum to 24.
        /// </summary>
        private decimal? SumOptional(List<ConceptoImpuesto> taxes, Func<ConceptoImpuesto, decimal?> selector)
        {
            decimal sum = 0m;
            bool hasAny = false;
            foreach (var t in taxes)
            {
                var val = selector(t);
                if (val.HasValue) { sum += val.Value; hasAny = true; }
            }
            // If no entry has a value the result is null rather than zero, so a tax with no
            // amounts shows a blank cell instead of 0.00.
            return hasAny ? sum : (decimal?)null;
        }

        /// <summary>
        /// Styles row 1 from column 1 through totalCols with a solid fill, white bold 10-point font
        /// and thin grey borders.
        /// </summary>
        private void ApplyHeaderStyle(ExcelWorksheet ws, int totalCols)
        {
            var headerRange = ws.Cells[1, 1, 1, totalCols];
            headerRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
            headerRange.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(113, 75, 103));
            headerRange.Style.Font.Color.SetColor(Color.White);
            headerRange.Style.Font.Bold = true;
            headerRange.Style.Font.Size = 10;
            // The outline goes around the whole header range, and the loop then draws one around
            // each header cell to separate the columns.
            headerRange.Style.Border.BorderAround(ExcelBorderStyle.Thin, Color.FromArgb(200, 200, 200));
            for (int c = 1; c <= totalCols; c++)
                ws.Cells[1, c].Style.Border.BorderAround(ExcelBorderStyle.Thin, Color.FromArgb(200, 200, 200));
        }

        /// <summary>
        /// Sizes every header column to its content, then limits the width to between 8 and 40 so
        /// that short codes stay readable and long descriptions do not stretch the sheet.
        /// </summary>
        private void AutoFitColumns(ExcelWorksheet ws, int totalCols)
        {
            for (int c = 1; c <= totalCols; c++)
            {
                ws.Column(c).AutoFit();
                if (ws.Column(c).Width < 8) ws.Column(c).Width = 8;
                if (ws.Column(c).Width > 40) ws.Column(c).Width = 40;
            }
        }

        /// <summary>
        /// Shades every second row, counting from startRow; with startRow 2, rows 3, 5, 7 and so on
        /// get the light fill.
        /// </summary>
        private void ApplyAlternatingRows(ExcelWorksheet ws, int startRow, int endRow, int totalCols)
        {
            for (int r = startRow; r <= endRow; r++)
            {
                if ((r - startRow) % 2 == 1)
                {
                    var rowRange = ws.Cells[r, 1, r, totalCols];
                    rowRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    rowRange.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(245, 245, 250));
                }
            }
        }

        /// <summary>
        /// Finishes a sheet once its rows are written; lastDataRow is the row after the data minus
        /// one, so it is 1 when the sheet has no data.
        /// </summary>
        private void ApplySheetStyles(ExcelWorksheet ws, string[] headers, int lastDataRow)
        {
            int colCount = headers.Length;
            ApplyHeaderStyle(ws, colCount);
            // Shading and the filter need at least one data row; an empty sheet keeps only the
            // styled header.
            if (lastDataRow >= 2)
            {
                ApplyAlternatingRows(ws, 2, lastDataRow, colCount);
                // The filter spans the header and every data row, so filtering covers all written
                // rows.
                ws.Cells[1, 1, lastDataRow, colCount].AutoFilter = true;
            }
            // Freezing at row 2, column 1 keeps the header row visible while scrolling and freezes
            // no columns.
            ws.View.FreezePanes(2, 1);
            // AutoFit runs last so that it measures the final content of every column.
            AutoFitColumns(ws, colCount);
        }
        #endregion
    }
}

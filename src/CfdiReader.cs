/*
 * Turns a CFDI XML file of version 3.3 or 4.0 into a CfdiDocument. Read checks the path, loads the
 * XML and picks a namespace set from the root's Version attribute. It then fills the document in a
 * fixed order: header, emitter, receiver and tax totals, then line items, then the payment or
 * payroll complement chosen by TipoDeComprobante. The section readers share the
 * XmlNamespaceManager built in Read, except the tax breakdown, which builds its own bound to the
 * root's namespace. Numbers are parsed with the invariant culture; missing amounts read with
 * ParseDecimal become 0, malformed ones throw and are wrapped by Read, and unreadable dates become
 * null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Xml_report;

/// <summary>
/// The only instance state is the culture field, so one instance can read many files in turn; each
/// Read call builds its own XmlDocument and namespace manager.
/// </summary>
public class CfdiReader
{
    /// <summary>
    /// Every number and date in this class is parsed with the invariant culture, so "." is the
    /// decimal separator whatever the machine's regional settings; "1234.56" becomes 1234.56 even
    /// where the local culture writes decimals with a comma.
    /// </summary>
    private readonly CultureInfo _culture = CultureInfo.InvariantCulture;

    /// <summary>
    /// Returns a filled CfdiDocument, or null when the XML loads but is not a supported CFDI: no
    /// root, a lowercase "version" attribute, no "Version", or a Version other than "3.3" or "4.0".
    /// A bad path, unloadable XML or a failure while reading sections throws ReaderException
    /// instead, so callers must handle both a null result and exceptions.
    /// </summary>
    public CfdiDocument Read(string filePath)
    {
        // Null and "" are rejected here; a whitespace-only path passes this check and is reported
        // as not found by the File.Exists test below.
        if (string.IsNullOrEmpty(filePath))
        {
            throw new ReaderException("File path cannot be null or empty.");
        }

        if (!File.Exists(filePath))
        {
            throw new ReaderException($"File not found: {filePath}");
        }

        var xmlDocument = new XmlDocument();
        // The path checks above sit outside this try, so their ReaderExceptions reach the caller
        // unwrapped.
        try
        {
            // Malformed XML, IO and access errors are all wrapped with only the file name in the
            // message; the inner exception keeps the original cause.
            xmlDocument.Load(filePath);
        }
        catch (Exception ex)
        {
            throw new ReaderException(
                $"Failed to load XML file: {Path.GetFileName(filePath)}",
                ex);
        }

        // A null DocumentElement returns null rather than throwing, like the other unsupported
        // cases below.
        var root = xmlDocument.DocumentElement;
        if (root == null)
        {
            return null;
        }

        // A root carrying a lowercase "version" attribute is rejected even if it also has
        // "Version"; only the capitalised attribute is accepted as the format version.
        if (root.Attributes["version"] != null)
        {
            return null;
        }

        if (root.Attributes["Version"] == null)
        {
            return null;
        }

        // string.Equals is ordinal and case-sensitive, so "4.0" matches but "4.00" or " 4.0" fall
        // through to the null return.
        var version = root.Attributes["Version"].Value;
        // The manager shares the document's NameTable; later XPath prefixes resolve through this
        // manager, not through whatever prefixes the file itself declares, so only the namespace
        // URIs in the file matter.
        var nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);
        // Both branches bind the same prefixes and differ only in the cfdi URI, cfd/3 for 3.3 and
        // cfd/4 for 4.0, so every later "cfdi:" path matches elements of the root's own version.
        if (version.Equals("3.3"))
        {
            nsmgr.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
            nsmgr.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
            nsmgr.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            nsmgr.AddNamespace("pago20", "http://www.sat.gob.mx/Pagos20");
            nsmgr.AddNamespace("pago10", "http://www.sat.gob.mx/Pagos");
            nsmgr.AddNamespace("nomina12", "http://www.sat.gob.mx/nomina12");
        }
        else if (version.Equals("4.0"))
        {
            nsmgr.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");
            nsmgr.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
            nsmgr.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            nsmgr.AddNamespace("pago20", "http://www.sat.gob.mx/Pagos20");
            nsmgr.AddNamespace("pago10", "http://www.sat.gob.mx/Pagos");
            nsmgr.AddNamespace("nomina12", "http://www.sat.gob.mx/nomina12");
        }
        else
        {
            return null;
        }

        // Archivo stores only the file name, without the directory part.
        var doc = new CfdiDocument
        {
            Archivo = Path.GetFileName(filePath)
        };

        // Any exception from the section readers, including a FormatException from ParseDecimal on
        // one malformed amount, discards the whole document; no partially filled CfdiDocument is
        // ever returned.
        try
        {
            // The header must be read first because it sets TipoComprobante, which the two checks
            // below use to pick the complement to read.
            ReadComprobanteData(doc, xmlDocument, nsmgr, root);
            ReadConceptos(doc, xmlDocument, nsmgr);
            // Ordinal, case-sensitive comparison: only exactly "P" reads payments and only exactly
            // "N" reads payroll; any other type gets just the header, the emitter, the receiver,
            // the taxes and the concepts.
            if (doc.TipoComprobante != null && doc.TipoComprobante.Equals("P"))
            {
                ReadComplementoPagos(doc, xmlDocument, nsmgr);
            }
            if (doc.TipoComprobante != null && doc.TipoComprobante.Equals("N"))
            {
                ReadComplementoNomina(doc, xmlDocument, nsmgr);
            }
        }
        catch (Exception ex)
        {
            // The outer message repeats the inner message, so a caller logging only Message still
            // sees which attribute failed to parse.
            throw new ReaderException($"Failed to read CFDI data: {ex.Message}", ex);
        }

        return doc;
    }

    /// <summary>
    /// Fills header fields from root attributes, then the stamp UUID and date, then the first
    /// Emisor and Receptor, then the root-level tax totals and breakdown. Optional text attributes
    /// are assigned only when present, so absent ones leave the CfdiDocument property at its
    /// initial value.
    /// </summary>
    private void ReadComprobanteData(
        CfdiDocument doc,
        XmlDocument xmlDocument,
        XmlNamespaceManager nsmgr,
        XmlElement root)
    {
        // Read has already returned null when Version is missing, so this attribute is present
        // whenever this method runs.
        doc.Version = root.Attributes["Version"].Value;
        if (root.Attributes["Fecha"] != null)
        {
            // An unparseable Fecha becomes null instead of raising an error, so a bad date never
            // aborts the read.
            doc.Fecha = ParseDate(root.Attributes["Fecha"]);
        }

        if (root.Attributes["Folio"] != null)
        {
            doc.Folio = root.Attributes["Folio"].Value;
        }

        if (root.Attributes["Serie"] != null)
        {
            doc.Serie = root.Attributes["Serie"].Value;
        }

        if (root.Attributes["LugarExpedicion"] != null)
        {
            doc.LugarExpedicion = root.Attributes["LugarExpedicion"].Value;
        }

        if (root.Attributes["MetodoPago"] != null)
        {
            doc.MetodoPago = root.Attributes["MetodoPago"].Value;
        }

        if (root.Attributes["FormaPago"] != null)
        {
            doc.FormaPago = root.Attributes["FormaPago"].Value;
        }

        if (root.Attributes["TipoDeComprobante"] != null)
        {
            doc.TipoComprobante = root.Attributes["TipoDeComprobante"].Value;
        }

        if (root.Attributes["TipoCambio"] != null)
        {
            doc.TipoCambio = root.Attributes["TipoCambio"].Value;
        }

        if (root.Attributes["Moneda"] != null)
        {
            doc.Moneda = root.Attributes["Moneda"].Value;
        }

        // SubTotal and Total go through ParseDecimal: a missing attribute gives 0 rather than
        // null, while a non-numeric value throws FormatException and aborts Read.
        doc.Subtotal = ParseDecimal(root.Attributes["SubTotal"]);
        if (root.Attributes["Descuento"] != null)
        {
            // Descuento keeps its initial value when absent and gets a non-null value when
            // present, so an absent discount stays distinguishable from a zero one.
            doc.Descuento = ParseOptionalDecimal(root.Attributes["Descuento"]);
        }

        doc.Total = ParseDecimal(root.Attributes["Total"]);

        // UUID and FechaEmision are in cfdi:Complemento/tfd:TimbreFiscalDigital
        XmlNode uuidNode = root.SelectSingleNode(
            "/cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital/@UUID",
            nsmgr);
        // The absolute path requires the root element itself to be cfdi:Comprobante; the stamp is
        // looked for only under cfdi:Complemento, and a file without one leaves UUID unset.
        if (uuidNode != null)
        {
            doc.UUID = uuidNode.InnerText;
        }

        // FechaTimbrado is stored as FechaEmision, separate from the root's Fecha; it is read
        // through the string overload of ParseDate since InnerText is already a string.
        XmlNode emissionDateNode = root.SelectSingleNode(
            "/cfdi:Comprobante/cfdi:Complemento/tfd:TimbreFiscalDigital/@FechaTimbrado",
            nsmgr);
        if (emissionDateNode != null)
        {
            doc.FechaEmision = ParseDate(emissionDateNode.InnerText);
        }

        // Emisor
        XmlNodeList emisorNodes = root.SelectNodes("cfdi:Emisor", nsmgr);
        // Only the first cfdi:Emisor child of the root is read and any others are ignored; the
        // Count test keeps emisorNodes[0] from being reached on an empty list.
        if (emisorNodes != null && emisorNodes.Count > 0)
        {
            XmlNode emisor = emisorNodes[0];
            if (emisor.Attributes["Rfc"] != null)
            {
                doc.EmisorRFC = emisor.Attributes["Rfc"].Value;
            }

            if (emisor.Attributes["Nombre"] != null)
            {
                doc.EmisorNombre = emisor.Attributes["Nombre"].Value;
            }

            if (emisor.Attributes["RegimenFiscal"] != null)
            {
                doc.EmisorRegimenFiscal = emisor.Attributes["RegimenFiscal"].Value;
            }
        }

        // Receptor
        XmlNodeList receptorNodes = root.SelectNodes("cfdi:Receptor", nsmgr);
        // As with Emisor, only the first cfdi:Receptor child is read, and each receiver attribute
        // is copied as raw text only when present.
        if (receptorNodes != null && receptorNodes.Count > 0)
        {
            XmlNode receptor = receptorNodes[0];
            if (receptor.Attributes["Rfc"] != null)
            {
                doc.ReceptorRFC = receptor.Attributes["Rfc"].Value;
            }

            if (receptor.Attributes["Nombre"] != null)
            {
                doc.ReceptorNombre = receptor.Attributes["Nombre"].Value;
            }

            if (receptor.Attributes["RegimenFiscalReceptor"] != null)
            {
                doc.ReceptorRegimenFiscal = receptor.Attributes["RegimenFiscalReceptor"].Value;
            }

            if (receptor.Attributes["DomicilioFiscalReceptor"] != null)
            {
                doc.ReceptorDomicilioFiscal = receptor.Attributes["DomicilioFiscalReceptor"].Value;
            }

            if (receptor.Attributes["UsoCFDI"] != null)
            {
                doc.R_UsoCfdi = receptor.Attributes["UsoCFDI"].Value;
            }
        }

        // Impuestos header (root level)
        XmlNode impuestosNode = root.SelectSingleNode("cfdi:Impuestos", nsmgr);
        // Only the root-level cfdi:Impuestos is handled here; concept-level taxes are collected
        // separately by ReadConceptos.
        if (impuestosNode != null)
        {
            // These totals are assigned only when their attributes exist, which is what lets
            // ReadTaxBreakdown's fallback test TotalImpuestosTrasladados.HasValue.
            if (impuestosNode.Attributes["TotalImpuestosTrasladados"] != null)
            {
                doc.TotalImpuestosTrasladados = ParseDecimal(
                    impuestosNode.Attributes["TotalImpuestosTrasladados"]);
            }

            if (impuestosNode.Attributes["TotalImpuestosRetenidos"] != null)
            {
                doc.TotalImpuestosRetenidos = ParseDecimal(
                    impuestosNode.Attributes["TotalImpuestosRetenidos"]);
            }

            // Read individual tax breakdowns from Traslados / Retenciones
            ReadTaxBreakdown(doc, impuestosNode);
        }
    }

    /// <summary>
    /// Builds one Concepto per cfdi:Concepto under every cfdi:Conceptos child of the root, in
    /// document order, each with its own transferred and withheld tax lists. Several Conceptos
    /// groups are flattened into the single doc.Conceptos list.
    /// </summary>
    private void ReadConceptos(
        CfdiDocument doc,
        XmlDocument xmlDocument,
        XmlNamespaceManager nsmgr)
    {
        XmlNodeList conceptosNodes = xmlDocument.DocumentElement
            .SelectNodes("cfdi:Conceptos", nsmgr);
        // A document without Conceptos returns early and leaves doc.Conceptos as it was.
        if (conceptosNodes == null || conceptosNodes.Count == 0)
        {
            return;
        }

        foreach (XmlNode conceptosNode in conceptosNodes)
        {
            XmlNodeList conceptoNodes = conceptosNode.SelectNodes("cfdi:Concepto", nsmgr);
            // A Conceptos group with no Concepto children adds nothing.
            foreach (XmlNode conceptoNode in conceptoNodes)
            {
                var concepto = new Concepto();

                // Cantidad, ValorUnitario and Importe use ParseDecimal: missing means 0, malformed
                // throws and aborts the whole Read.
                concepto.Cantidad = ParseDecimal(conceptoNode.Attributes["Cantidad"]);

                if (conceptoNode.Attributes["NoIdentificacion"] != null)
                {
                    concepto.NoIdentificacion =
                        conceptoNode.Attributes["NoIdentificacion"].Value;
                }

                if (conceptoNode.Attributes["Descripcion"] != null)
                {
                    concepto.Descripcion =
                        conceptoNode.Attributes["Descripcion"].Value;
                }


                if (conceptoNode.Attributes["ClaveProdServ"] != null)
                {
                    concepto.ClaveProdServ =
                        conceptoNode.Attributes["ClaveProdServ"].Value;
                }

                if (conceptoNode.Attributes["ClaveUnidad"] != null)
                {
                    concepto.ClaveUnidad =
                        conceptoNode.Attributes["ClaveUnidad"].Value;
                }

                if (conceptoNode.Attributes["Unidad"] != null)
                {
                    concepto.Unidad =
                        conceptoNode.Attributes["Unidad"].Value;
                }

                // ValorUnitario is taken as written; nothing here checks it against Cantidad or
                // Importe.
                concepto.ValorUnitario = ParseDecimal(conceptoNode.Attributes["ValorUnitario"]);

                if (conceptoNode.Attributes["ObjetoImp"] != null)
                {
                    concepto.ObjetoImp = conceptoNode.Attributes["ObjetoImp"].Value;
                }

                if (conceptoNode.Attributes["Descuento"] != null)
                {
                    concepto.Descuento = ParseOptionalDecimal(
                        conceptoNode.Attributes["Descuento"]);
                }

                concepto.Importe = ParseDecimal(conceptoNode.Attributes["Importe"]);

                // Concepto Traslados
                XmlNodeList trasladosNodes = conceptoNode.SelectNodes(
                    "cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado",
                    nsmgr);
                // The tax paths are relative to the concept node, so taxes of one concept never
                // land in another concept's lists.
                if (trasladosNodes != null)
                {
                    foreach (XmlNode trasladoNode in trasladosNodes)
                    {
                        var impuestoTrasladado = new ConceptoImpuesto();
                        // Direccion records which list the entry came from, so an entry taken out
                        // of its list still says whether it was transferred or withheld.
                        impuestoTrasladado.Direccion = "Traslado";
                        if (trasladoNode.Attributes["Impuesto"] != null)
                        {
                            impuestoTrasladado.Impuesto =
                                trasladoNode.Attributes["Impuesto"].Value;
                        }

                        if (trasladoNode.Attributes["TipoFactor"] != null)
                        {
                            impuestoTrasladado.TipoFactor =
                                trasladoNode.Attributes["TipoFactor"].Value;
                        }

                        // Base, rate and amount stay null when absent; a TasaOCuota of "0.160000"
                        // is stored as 0.160000m, since decimal keeps the six written decimal
                        // places.
                        impuestoTrasladado.Base =
                            ParseOptionalDecimal(trasladoNode.Attributes["Base"]);
                        impuestoTrasladado.TasaOCuota =
                            ParseOptionalDecimal(trasladoNode.Attributes["TasaOCuota"]);
                        impuestoTrasladado.Importe =
                            ParseOptionalDecimal(trasladoNode.Attributes["Importe"]);

                        concepto.ImpuestosTrasladados.Add(impuestoTrasladado);
                    }
                }

                // Concepto Retenciones
                XmlNodeList retencionesNodes = conceptoNode.SelectNodes(
                    "cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion",
                    nsmgr);
                if (retencionesNodes != null)
                {
                    foreach (XmlNode retencionNode in retencionesNodes)
                    {
                        var impuestoRetenido = new ConceptoImpuesto();
                        // Withheld entries are labelled "Retencion" the same way transferred ones
                        // are labelled "Traslado".
                        impuestoRetenido.Direccion = "Retencion";
                        if (retencionNode.Attributes["Impuesto"] != null)
                        {
                            impuestoRetenido.Impuesto =
                                retencionNode.Attributes["Impuesto"].Value;
                        }

                        if (retencionNode.Attributes["TipoFactor"] != null)
                        {
                            impuestoRetenido.TipoFactor =
                                retencionNode.Attributes["TipoFactor"].Value;
                        }

                        impuestoRetenido.Base =
                            ParseOptionalDecimal(retencionNode.Attributes["Base"]);
                        impuestoRetenido.TasaOCuota =
                            ParseOptionalDecimal(retencionNode.Attributes["TasaOCuota"]);
                        impuestoRetenido.Importe =
                            ParseOptionalDecimal(retencionNode.Attributes["Importe"]);

                        concepto.ImpuestosRetenidos.Add(impuestoRetenido);
                    }
                }

                // The concept is appended only after both of its tax lists are filled.
                doc.Conceptos.Add(concepto);
            }
        }
    }

    /// <summary>
    /// Reads payment complements of both namespaces from every cfdi:Complemento under the root,
    /// first pago20 then pago10, turning each Pago element into a Pago in doc.Pagos with its
    /// related documents. ComplementoVer is set from which namespace matched, not from any
    /// attribute in the file.
    /// </summary>
    private void ReadComplementoPagos(
        CfdiDocument doc,
        XmlDocument xmlDocument,
        XmlNamespaceManager nsmgr)
    {
        XmlNodeList complementoNodes = xmlDocument.DocumentElement
            .SelectNodes("cfdi:Complemento", nsmgr);
        if (complementoNodes == null || complementoNodes.Count == 0)
        {
            return;
        }

        foreach (XmlNode complemento in complementoNodes)
        {
            foreach (XmlNode pagos in complemento.SelectNodes("pago20:Pagos", nsmgr))
            {
                // Totales is read once per Pagos element and attached only to its first Pago; with
                // three Pago children, the first carries MontoTotalPagos and the IVA and ISR
                // totals while the other two leave them unset, so summing these fields over
                // doc.Pagos counts each Pagos element once.
                XmlNodeList totalesNodes = pagos.SelectNodes("pago20:Totales", nsmgr);
                XmlNode pagosTotales = totalesNodes.Count > 0 ? totalesNodes[0] : null;
                // The flag is reset for each Pagos element, so a second Pagos element's totals
                // land on that element's own first Pago.
                bool totalesAssigned = false;

                foreach (XmlNode pagoNode in pagos.SelectNodes("pago20:Pago", nsmgr))
                {
                    var pago = new Pago();
                    pago.ComplementoVer = "2.0";
                    if (pagosTotales != null && !totalesAssigned)
                    {
                        pago.MontoTotalPagos =
                            ParseOptionalDecimal(pagosTotales.Attributes["MontoTotalPagos"]);
                        pago.TotalTrasladosBaseIVA16 =
                            ParseOptionalDecimal(
                                pagosTotales.Attributes["TotalTrasladosBaseIVA16"]);
                        pago.TotalTrasladosImpuestoIVA16 =
                            ParseOptionalDecimal(
                                pagosTotales.Attributes["TotalTrasladosImpuestoIVA16"]);
                        pago.TotalRetencionesIVA =
                            ParseOptionalDecimal(pagosTotales.Attributes["TotalRetencionesIVA"]);
                        pago.TotalRetencionesISR =
                            ParseOptionalDecimal(pagosTotales.Attributes["TotalRetencionesISR"]);
                        totalesAssigned = true;
                    }

                    if (pagoNode.Attributes["FechaPago"] != null)
                    {
                        pago.FechaPago = ParseDate(pagoNode.Attributes["FechaPago"]);
                    }

                    // Monto is read unconditionally, so a payment without it records 0.
                    pago.Monto = ParseDecimal(pagoNode.Attributes["Monto"]);

                    if (pagoNode.Attributes["MonedaP"] != null)
                    {
                        pago.Moneda = pagoNode.Attributes["MonedaP"].Value;
                    }

                    if (pagoNode.Attributes["TipoCambioP"] != null)
                    {
                        pago.TipoCambio = pagoNode.Attributes["TipoCambioP"].Value;
                    }

                    if (pagoNode.Attributes["FormaDePagoP"] != null)
                    {
                        pago.FormaPago = pagoNode.Attributes["FormaDePagoP"].Value;
                    }

                    foreach (XmlNode doctoNode in pagoNode.SelectNodes(
                                 "pago20:DoctoRelacionado", nsmgr))
                    {
                        var docto = new DoctoRelacionado();

                        if (doctoNode.Attributes["Folio"] != null)
                        {
                            docto.Folio = doctoNode.Attributes["Folio"].Value;
                        }

                        if (doctoNode.Attributes["IdDocumento"] != null)
                        {
                            docto.IdDocumento = doctoNode.Attributes["IdDocumento"].Value;
                        }

                        if (doctoNode.Attributes["MonedaDR"] != null)
                        {
                            docto.Moneda = doctoNode.Attributes["MonedaDR"].Value;
                        }

                        int parcialidad;
                        // NumParcialidad is set only when the attribute exists and parses as an
                        // int; otherwise it keeps its initial value. NumberStyles.Any lets the
                        // text carry surrounding whitespace or a sign.
                        if (doctoNode.Attributes["NumParcialidad"] != null
                            && int.TryParse(
                                doctoNode.Attributes["NumParcialidad"].Value,
                                NumberStyles.Any,
                                _culture,
                                out parcialidad))
                        {
                            docto.NumParcialidad = parcialidad;
                        }

                        // In the 2.0 branch these four amounts are read unconditionally, so a
                        // missing ImpSaldoAnt or EquivalenciaDR is recorded as 0; the 1.0 branch
                        // below assigns them only when present.
                        docto.ImpSaldoAnterior = ParseDecimal(doctoNode.Attributes["ImpSaldoAnt"]);
                        docto.ImpPagado = ParseDecimal(doctoNode.Attributes["ImpPagado"]);
                        docto.ImpSaldoInsoluto =
                            ParseDecimal(doctoNode.Attributes["ImpSaldoInsoluto"]);
                        docto.EquivalenciaDR =
                            ParseDecimal(doctoNode.Attributes["EquivalenciaDR"]);

                        if (doctoNode.Attributes["ObjetoImpDR"] != null)
                        {
                            docto.ObjetoImpDR = doctoNode.Attributes["ObjetoImpDR"].Value;
                        }

                        // Only pago20 related documents get a tax breakdown; the pago10 branch
                        // reads none.
                        ReadPago20DrTaxes(doctoNode, nsmgr, docto);

                        pago.DoctosRelacionados.Add(docto);
                    }

                    doc.Pagos.Add(pago);
                }
            }

            // This loop runs for every Complemento as well, so a file holding both payment
            // namespaces contributes both sets, the 2.0 payments of each Complemento ahead of its
            // 1.0 ones.
            foreach (XmlNode pagos in complemento.SelectNodes("pago10:Pagos", nsmgr))
            {
                foreach (XmlNode pagoNode in pagos.SelectNodes("pago10:Pago", nsmgr))
                {
                    var pago = new Pago();
                    // pago10 payments never receive the Totales fields, which exist only in the
                    // 2.0 branch above.
                    pago.ComplementoVer = "1.0";
                    if (pagoNode.Attributes["FechaPago"] != null)
                    {
                        pago.FechaPago = ParseDate(pagoNode.Attributes["FechaPago"]);
                    }

                    pago.Monto = ParseDecimal(pagoNode.Attributes["Monto"]);

                    if (pagoNode.Attributes["MonedaP"] != null)
                    {
                        pago.Moneda = pagoNode.Attributes["MonedaP"].Value;
                    }

                    if (pagoNode.Attributes["TipoCambioP"] != null)
                    {
                        pago.TipoCambio = pagoNode.Attributes["TipoCambioP"].Value;
                    }

                    if (pagoNode.Attributes["FormaDePagoP"] != null)
                    {
                        pago.FormaPago = pagoNode.Attributes["FormaDePagoP"].Value;
                    }

                    foreach (XmlNode doctoNode in pagoNode.SelectNodes(
                                 "pago10:DoctoRelacionado", nsmgr))
                    {
                        var docto = new DoctoRelacionado();

                        if (doctoNode.Attributes["Folio"] != null)
                        {
                            docto.Folio = doctoNode.Attributes["Folio"].Value;
                        }

                        if (doctoNode.Attributes["IdDocumento"] != null)
                        {
                            docto.IdDocumento = doctoNode.Attributes["IdDocumento"].Value;
                        }

                        if (doctoNode.Attributes["MonedaDR"] != null)
                        {
                            docto.Moneda = doctoNode.Attributes["MonedaDR"].Value;
                        }

                        int parcialidad;
                        if (doctoNode.Attributes["NumParcialidad"] != null
                            && int.TryParse(
                                doctoNode.Attributes["NumParcialidad"].Value,
                                NumberStyles.Any,
                                _culture,
                                out parcialidad))
                        {
                            docto.NumParcialidad = parcialidad;
                        }

                        // Unlike the 2.0 branch, these presence checks leave absent amounts at
                        // DoctoRelacionado's initial values instead of forcing 0.
                        if (doctoNode.Attributes["ImpSaldoAnt"] != null)
                        {
                            docto.ImpSaldoAnterior = ParseDecimal(
                                doctoNode.Attributes["ImpSaldoAnt"]);
                        }

                        if (doctoNode.Attributes["ImpPagado"] != null)
                        {
                            docto.ImpPagado = ParseDecimal(doctoNode.Attributes["ImpPagado"]);
                        }

                        if (doctoNode.Attributes["ImpSaldoInsoluto"] != null)
                        {
                            docto.ImpSaldoInsoluto = ParseDecimal(
                                doctoNode.Attributes["ImpSaldoInsoluto"]);
                        }

                        if (doctoNode.Attributes["EquivalenciaDR"] != null)
                        {
                            docto.EquivalenciaDR =
                                ParseDecimal(doctoNode.Attributes["EquivalenciaDR"]);
                        }

                        if (doctoNode.Attributes["ObjetoImpDR"] != null)
                        {
                            docto.ObjetoImpDR = doctoNode.Attributes["ObjetoImpDR"].Value;
                        }

                        pago.DoctosRelacionados.Add(docto);
                    }

                    doc.Pagos.Add(pago);
                }
            }
        }
    }

    /// <summary>
    /// Adds the DR-level transferred taxes to the related document's ImpuestosTrasladados and the
    /// withheld ones to ImpuestosRetenidos; both kinds use the same attribute names, passed through
    /// to ReadPago20DrTax.
    /// </summary>
    private void ReadPago20DrTaxes(XmlNode docto, XmlNamespaceManager nsmgr, DoctoRelacionado dr)
    {
        foreach (XmlNode taxNode in docto.SelectNodes(
                     "pago20:ImpuestosDR/pago20:TrasladosDR/pago20:TrasladoDR", nsmgr))
        {
            dr.ImpuestosTrasladados.Add(ReadPago20DrTax(
                taxNode, "ImpuestoDR", "TipoFactorDR", "TasaOCuotaDR", "BaseDR", "ImporteDR"));
        }

        foreach (XmlNode taxNode in docto.SelectNodes(
                     "pago20:ImpuestosDR/pago20:RetencionesDR/pago20:RetencionDR", nsmgr))
        {
            dr.ImpuestosRetenidos.Add(ReadPago20DrTax(
                taxNode, "ImpuestoDR", "TipoFactorDR", "TasaOCuotaDR", "BaseDR", "ImporteDR"));
        }
    }

    /// <summary>
    /// Maps one tax node to a ConceptoImpuesto using attribute names given by the caller; text
    /// fields are null when absent, numeric fields null through ParseOptionalDecimal, and a
    /// malformed number throws. The arguments come in code, factor, rate, base, amount order, which
    /// differs from the order of the assignments below.
    /// </summary>
    private ConceptoImpuesto ReadPago20DrTax(
        XmlNode taxNode,
        string codeAttribute,
        string factorAttribute,
        string rateAttribute,
        string baseAttribute,
        string amountAttribute)
    {
        return new ConceptoImpuesto
        {
            Impuesto = taxNode.Attributes[codeAttribute] == null
                ? null
                : taxNode.Attributes[codeAttribute].Value,
            TipoFactor = taxNode.Attributes[factorAttribute] == null
                ? null
                : taxNode.Attributes[factorAttribute].Value,
            Base = ParseOptionalDecimal(taxNode.Attributes[baseAttribute]),
            TasaOCuota = ParseOptionalDecimal(taxNode.Attributes[rateAttribute]),
            Importe = ParseOptionalDecimal(taxNode.Attributes[amountAttribute])
        };
    }

    /// <summary>
    /// Builds one Nomina per nomina12:Nomina in each Complemento, reading its header attributes and
    /// then the employer, employee, perceptions, other payments and deductions found under that
    /// same element.
    /// </summary>
    private void ReadComplementoNomina(
        CfdiDocument doc,
        XmlDocument xmlDocument,
        XmlNamespaceManager nsmgr)
    {
        XmlNodeList complementoNodes = xmlDocument.DocumentElement
            .SelectNodes("cfdi:Complemento", nsmgr);
        if (complementoNodes == null || complementoNodes.Count == 0)
        {
            return;
        }

        foreach (XmlNode complemento in complementoNodes)
        {
            foreach (XmlNode nominaNode in complemento.SelectNodes("nomina12:Nomina", nsmgr))
            {
                var nomina = new Nomina();

                // ComplementoVer here comes from the payroll element's own Version attribute,
                // unlike the payment readers, which set it from the matched namespace.
                if (nominaNode.Attributes["Version"] != null)
                {
                    nomina.ComplementoVer = nominaNode.Attributes["Version"].Value;
                }

                if (nominaNode.Attributes["FechaPago"] != null)
                {
                    nomina.FechaPago = ParseDate(nominaNode.Attributes["FechaPago"]);
                }

                if (nominaNode.Attributes["NumDiasPagados"] != null)
                {
                    // NumDiasPagados is read as a decimal and keeps its written scale: "15.500" is
                    // stored as 15.500m.
                    nomina.NumDiasPagados = ParseDecimal(nominaNode.Attributes["NumDiasPagados"]);
                }

                if (nominaNode.Attributes["FechaInicialPago"] != null)
                {
                    nomina.FechaInicialPago = ParseDate(nominaNode.Attributes["FechaInicialPago"]);
                }

                if (nominaNode.Attributes["FechaFinalPago"] != null)
                {
                    nomina.FechaFinalPago = ParseDate(nominaNode.Attributes["FechaFinalPago"]);
                }

                if (nominaNode.Attributes["TipoNomina"] != null)
                {
                    nomina.TipoNomina = nominaNode.Attributes["TipoNomina"].Value;
                }

                // TotalPercepciones is read unconditionally and becomes 0 when missing, while
                // TotalDeducciones and TotalOtrosPagos are set only when present.
                nomina.TotalPercepciones = ParseDecimal(nominaNode.Attributes["TotalPercepciones"]);

                if (nominaNode.Attributes["TotalDeducciones"] != null)
                {
                    nomina.TotalDeducciones = ParseDecimal(nominaNode.Attributes["TotalDeducciones"]);
                }

                if (nominaNode.Attributes["TotalOtrosPagos"] != null)
                {
                    nomina.TotalOtrosPagos = ParseDecimal(nominaNode.Attributes["TotalOtrosPagos"]);
                }

                // nominaNode was selected from complemento's own children, so exactly one child
                // passes the check below and every selection inside runs on nominaNode itself;
                // with two Nomina elements, each record reads only from its own element.
                foreach (XmlNode nominaChild in complemento.ChildNodes)
                {
                    // Only this Nomina element's own children belong to its record.
                    if (nominaChild != nominaNode)
                        continue;

                    // If several Emisor elements exist, later ones overwrite the earlier values;
                    // without one, the employer fields stay unset.
                    foreach (XmlNode emisorNode in nominaChild.SelectNodes("nomina12:Emisor", nsmgr))
                    {
                        if (emisorNode.Attributes["RfcPatronOrigen"] != null)
                            nomina.EmisorRfcPatron = emisorNode.Attributes["RfcPatronOrigen"].Value;
                        if (emisorNode.Attributes["RegistroPatronal"] != null)
                            nomina.EmisorRegistroPatronal = emisorNode.Attributes["RegistroPatronal"].Value;

                        // Any child of Emisor that has an OrigenRecurso attribute sets the value,
                        // the last one winning; the Attributes null test skips text and comment
                        // nodes, whose Attributes is null.
                        foreach (XmlNode emisorChild in emisorNode.ChildNodes)
                        {
                            if (emisorChild.Attributes != null && emisorChild.Attributes["OrigenRecurso"] != null)
                                nomina.OrigenRecurso = emisorChild.Attributes["OrigenRecurso"].Value;
                        }
                    }

                    foreach (XmlNode receptorNode in nominaChild.SelectNodes("nomina12:Receptor", nsmgr))
                    {
                        if (receptorNode.Attributes["NumEmpleado"] != null)
                            nomina.ReceptorNumEmpleado = receptorNode.Attributes["NumEmpleado"].Value;
                        if (receptorNode.Attributes["Departamento"] != null)
                            nomina.ReceptorDepartamento = receptorNode.Attributes["Departamento"].Value;
                        if (receptorNode.Attributes["Puesto"] != null)
                            nomina.ReceptorPuesto = receptorNode.Attributes["Puesto"].Value;
                        if (receptorNode.Attributes["TipoRegimen"] != null)
                            nomina.ReceptorRegimenTipo = receptorNode.Attributes["TipoRegimen"].Value;
                        if (receptorNode.Attributes["TipoContrato"] != null)
                            nomina.ReceptorTipoContrato = receptorNode.Attributes["TipoContrato"].Value;
                        if (receptorNode.Attributes["NumSeguridadSocial"] != null)
                            nomina.ReceptorNumSeguridadSocial = receptorNode.Attributes["NumSeguridadSocial"].Value;
                        if (receptorNode.Attributes["Curp"] != null)
                            nomina.ReceptorCurp = receptorNode.Attributes["Curp"].Value;
                        if (receptorNode.Attributes["Sindicalizado"] != null)
                            nomina.ReceptorSindicalizado = receptorNode.Attributes["Sindicalizado"].Value;
                        if (receptorNode.Attributes["RiesgoPuesto"] != null)
                            nomina.ReceptorRiesgoPuesto = receptorNode.Attributes["RiesgoPuesto"].Value;
                        // The attribute name contains "ü" and must match exactly; the value is
                        // stored as raw text, not parsed.
                        if (receptorNode.Attributes["Antigüedad"] != null)
                            nomina.ReceptorAntiguedad = receptorNode.Attributes["Antigüedad"].Value;
                        // An unparseable start date becomes null rather than aborting the read.
                        if (receptorNode.Attributes["FechaInicioRelLaboral"] != null)
                            nomina.ReceptorFechaInicioRelLaboral = ParseDate(receptorNode.Attributes["FechaInicioRelLaboral"]);
                        if (receptorNode.Attributes["ClaveEntFed"] != null)
                            nomina.ClaveEntFed = receptorNode.Attributes["ClaveEntFed"].Value;
                        if (receptorNode.Attributes["TipoJornada"] != null)
                            nomina.ReceptorTipoJornada = receptorNode.Attributes["TipoJornada"].Value;
                        if (receptorNode.Attributes["PeriodicidadPago"] != null)
                            nomina.PeriodicidadPago = receptorNode.Attributes["PeriodicidadPago"].Value;
                        // Both salary attributes go through ParseDecimal only when present; a
                        // malformed value throws and discards the whole document.
                        if (receptorNode.Attributes["SalarioDiarioIntegrado"] != null)
                            nomina.ReceptorSalarioDiarioIntegrado = ParseDecimal(receptorNode.Attributes["SalarioDiarioIntegrado"]);
                        if (receptorNode.Attributes["SalarioBaseCotApor"] != null)
                            nomina.ReceptorSalarioBaseCotApor = ParseDecimal(receptorNode.Attributes["SalarioBaseCotApor"]);
                    }

                    // Totals from a later Percepciones element overwrite earlier ones, but
                    // Percepcion items from every Percepciones element are appended to the same
                    // list.
                    foreach (XmlNode percepcionesNode in nominaChild.SelectNodes("nomina12:Percepciones", nsmgr))
                    {
                        if (percepcionesNode.Attributes["TotalExento"] != null)
                            nomina.P_TotalExento = ParseDecimal(percepcionesNode.Attributes["TotalExento"]);
                        if (percepcionesNode.Attributes["TotalGravado"] != null)
                            nomina.P_TotalGravado = ParseDecimal(percepcionesNode.Attributes["TotalGravado"]);
                        if (percepcionesNode.Attributes["TotalSueldos"] != null)
                            nomina.P_TotalSueldos = ParseDecimal(percepcionesNode.Attributes["TotalSueldos"]);

                        foreach (XmlNode percepcionNode in percepcionesNode.SelectNodes("nomina12:Percepcion", nsmgr))
                        {
                            var percepcion = new Percepcion();
                            // Both amounts are read unconditionally: a perception with only
                            // ImporteGravado="500.00" gets ImporteExento 0 and ImporteGravado
                            // 500.00.
                            percepcion.ImporteExento = ParseDecimal(percepcionNode.Attributes["ImporteExento"]);
                            percepcion.ImporteGravado = ParseDecimal(percepcionNode.Attributes["ImporteGravado"]);

                            if (percepcionNode.Attributes["Clave"] != null)
                                percepcion.Clave = percepcionNode.Attributes["Clave"].Value;
                            if (percepcionNode.Attributes["Concepto"] != null)
                                percepcion.Concepto = percepcionNode.Attributes["Concepto"].Value;
                            if (percepcionNode.Attributes["TipoPercepcion"] != null)
                                percepcion.TipoPercepcion = percepcionNode.Attributes["TipoPercepcion"].Value;

                            nomina.Percepciones.Add(percepcion);
                        }
                    }

                    // One path reaches through every OtrosPagos group, so their items are
                    // collected together; no group-level totals are read.
                    foreach (XmlNode otroPagoNode in nominaChild.SelectNodes("nomina12:OtrosPagos/nomina12:OtroPago", nsmgr))
                    {
                        var otroPago = new OtroPago();

                        if (otroPagoNode.Attributes["TipoOtroPago"] != null)
                            otroPago.TipoOtroPago = otroPagoNode.Attributes["TipoOtroPago"].Value;
                        if (otroPagoNode.Attributes["Clave"] != null)
                            otroPago.Clave = otroPagoNode.Attributes["Clave"].Value;
                        if (otroPagoNode.Attributes["Concepto"] != null)
                            otroPago.Concepto = otroPagoNode.Attributes["Concepto"].Value;
                        otroPago.Importe = ParseDecimal(otroPagoNode.Attributes["Importe"]);

                        // Only the first SubsidioAlEmpleo child is read; without one
                        // SubsidioCausado stays unset, and with one that lacks the attribute it
                        // becomes 0.
                        XmlNode subsidioNode = otroPagoNode.SelectSingleNode("nomina12:SubsidioAlEmpleo", nsmgr);
                        if (subsidioNode != null)
                            otroPago.SubsidioCausado = ParseDecimal(subsidioNode.Attributes["SubsidioCausado"]);

                        nomina.OtrosPagos.Add(otroPago);
                    }

                    foreach (XmlNode deduccionesNode in nominaChild.SelectNodes("nomina12:Deducciones", nsmgr))
                    {
                        if (deduccionesNode.Attributes["TotalImpuestosRetenidos"] != null)
                            nomina.TotalImpuestosRetenidos = ParseDecimal(deduccionesNode.Attributes["TotalImpuestosRetenidos"]);
                        if (deduccionesNode.Attributes["TotalOtrasDeducciones"] != null)
                            nomina.TotalOtrasDeducciones = ParseDecimal(deduccionesNode.Attributes["TotalOtrasDeducciones"]);

                        // Every child node of Deducciones becomes a Deduccion, whatever its
                        // element name, since this iterates ChildNodes rather than a named
                        // selection.
                        foreach (XmlNode deduccionNode in deduccionesNode.ChildNodes)
                        {
                            var deduccion = new Deduccion();
                            deduccion.Importe = ParseDecimal(deduccionNode.Attributes["Importe"]);

                            if (deduccionNode.Attributes["Clave"] != null)
                                deduccion.Clave = deduccionNode.Attributes["Clave"].Value;
                            if (deduccionNode.Attributes["Concepto"] != null)
                                deduccion.Concepto = deduccionNode.Attributes["Concepto"].Value;
                            if (deduccionNode.Attributes["TipoDeduccion"] != null)
                                deduccion.TipoDeduccion = deduccionNode.Attributes["TipoDeduccion"].Value;

                            nomina.Deducciones.Add(deduccion);
                        }
                    }
                }

                // The record is added once per Nomina element, after all of its children have been
                // read.
                doc.Nominas.Add(nomina);
            }
        }
    }

    /// <summary>
    /// Sums the root-level transferred taxes into ImpuestoIva or ImpuestoIeps and the withheld ones
    /// into RetencionIva or RetencionIsr by Impuesto code; other codes are skipped. Two IVA
    /// Traslados with Importe 16.00 and 1.60 give ImpuestoIva 17.60.
    /// </summary>
    private void ReadTaxBreakdown(CfdiDocument doc, XmlNode impuestosNode)
    {
        // Traslados (transferred taxes)
        bool hasTraslados = false;
        // Uses a manager built from the root's own namespace instead of Read's; it binds only
        // cfdi, which is all these paths need.
        foreach (XmlNode trasladoNode in impuestosNode.SelectNodes(
                     "cfdi:Traslados/cfdi:Traslado", CreateNamespaceManager(impuestosNode.OwnerDocument)))
        {
            string impuesto = trasladoNode.Attributes["Impuesto"] == null
                ? null
                : trasladoNode.Attributes["Impuesto"].Value;
            // A missing Importe parses to 0, so such an entry still counts as a Traslado but adds
            // nothing.
            decimal importe = ParseDecimal(trasladoNode.Attributes["Importe"]);
            // Set for any Traslado, including IEPS, unknown codes or entries with no Importe, so
            // the fallback below applies only when there are no Traslado elements at all.
            hasTraslados = true;

            // == on strings is ordinal, so codes must match exactly; "2" does not match "002".
            if (impuesto == "002") // IVA
            {
                doc.ImpuestoIva = AddTax(doc.ImpuestoIva, importe);
            }
            else if (impuesto == "003") // IEPS
            {
                doc.ImpuestoIeps = AddTax(doc.ImpuestoIeps, importe);
            }
        }

        // Retenciones (withheld taxes)
        foreach (XmlNode retencionNode in impuestosNode.SelectNodes(
                     "cfdi:Retenciones/cfdi:Retencion", CreateNamespaceManager(impuestosNode.OwnerDocument)))
        {
            string impuesto = retencionNode.Attributes["Impuesto"] == null
                ? null
                : retencionNode.Attributes["Impuesto"].Value;
            // Retentions never set hasTraslados, so a document with only withheld taxes still
            // takes the fallback below.
            decimal importe = ParseDecimal(retencionNode.Attributes["Importe"]);

            if (impuesto == "002") // IVA retention
            {
                doc.RetencionIva = AddTax(doc.RetencionIva, importe);
            }
            else if (impuesto == "001") // ISR retention
            {
                doc.RetencionIsr = AddTax(doc.RetencionIsr, importe);
            }
        }

        // If no Traslados found, use header TotalImpuestosTrasladados as IVA
        if (!hasTraslados)
        {
            // With no Traslado elements and a header TotalImpuestosTrasladados of 160.00,
            // ImpuestoIva becomes 160.00; without the header attribute, ImpuestoIva is left as it
            // was.
            if (doc.TotalImpuestosTrasladados.HasValue)
            {
                doc.ImpuestoIva = doc.TotalImpuestosTrasladados;
            }
        }
    }

    /// <summary>
    /// Binds only "cfdi", to whatever namespace URI the root element uses, so the same code serves
    /// cfd/3 and cfd/4; each call builds a new manager.
    /// </summary>
    private XmlNamespaceManager CreateNamespaceManager(XmlDocument document)
    {
        var nsmgr = new XmlNamespaceManager(document.NameTable);
        nsmgr.AddNamespace("cfdi", document.DocumentElement.NamespaceURI);
        return nsmgr;
    }

    /// <summary>
    /// A null total counts as zero: AddTax(null, 5.5m) is 5.5m and AddTax(2m, 5.5m) is 7.5m; the
    /// result is never null, so a tax turns non-null as soon as one matching entry appears.
    /// </summary>
    private decimal AddTax(decimal? current, decimal amount)
    {
        return (current ?? 0m) + amount;
    }

    /// <summary>
    /// Used for amounts treated as required: missing gives 0m and malformed throws a
    /// FormatException naming the attribute and its value, which Read wraps in ReaderException.
    /// NumberStyles.Any also accepts "1,234.50" as 1234.50, "(5)" as -5 and "1E3" as 1000.
    /// </summary>
    private decimal ParseDecimal(XmlAttribute attr)
    {
        if (attr == null)
        {
            return 0m;
        }

        decimal parsedValue;
        if (decimal.TryParse(attr.Value, NumberStyles.Any, _culture, out parsedValue))
        {
            return parsedValue;
        }

        throw new FormatException($"Invalid decimal attribute '{attr.Name}': {attr.Value}");
    }

    /// <summary>
    /// Same parsing rules as ParseDecimal, but a missing attribute gives null so callers can tell
    /// absent from zero; an empty value still throws, because "" is not a number.
    /// </summary>
    private decimal? ParseOptionalDecimal(XmlAttribute attr)
    {
        if (attr == null)
        {
            return null;
        }

        decimal parsedValue;
        if (decimal.TryParse(attr.Value, NumberStyles.Any, _culture, out parsedValue))
        {
            return parsedValue;
        }

        throw new FormatException($"Invalid decimal attribute '{attr.Name}': {attr.Value}");
    }

    /// <summary>
    /// A missing attribute gives null; otherwise the text goes to the string overload.
    /// </summary>
    private DateTime? ParseDate(XmlAttribute attr)
    {
        if (attr == null)
        {
            return null;
        }

        return ParseDate(attr.Value);
    }

    /// <summary>
    /// Blank text and unparseable text both give null instead of throwing, so a bad date never
    /// aborts Read. RoundtripKind keeps the zone: no zone gives Kind Unspecified, a trailing "Z"
    /// gives Utc, and an explicit offset is converted to local time with Kind Local.
    /// </summary>
    private DateTime? ParseDate(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        DateTime parsed;
        if (DateTime.TryParse(
            value,
            _culture,
            DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.RoundtripKind,
            out parsed))
        {
            return parsed;
        }

        return null;
    }
}

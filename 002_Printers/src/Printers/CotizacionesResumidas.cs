/*
 * Prints a summarized quotation from a JSON order, repeating the full ticket once per configured
 * copy, each with its own Utils writer. When enabled, a logo is printed first through
 * System.Drawing.Printing. The business block is printed only when imprimirDatosNegocio is set,
 * followed by the document number, date and client data. Item rows are laid out by
 * lineaVentaDobleResumida, and the header shows only the quantity and description headings.
 * imprimirImpuetos controls which item prices are passed on and whether subtotals and tax lines
 * follow the table.
 */
using Configuracion;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing.Printing;
using Utils;

namespace Printers
{
    class CotizacionesResumidas
    {
        /// <summary>
        /// Holds the quotation data, set once in the constructor and read by txt and the loops.
        /// </summary>
        JObject ord { get; set; }
        public CotizacionesResumidas(JObject _ord)
        {
            ord = _ord;
        }

        /// <summary>
        /// A missing key yields an empty string. The blank checks below treat that as absent, but
        /// Decimal.Parse throws FormatException on it.
        /// </summary>
        public String txt(String dato)
        {
            return Convert.ToString(ord[dato]);
        }

        public void imprimir(string programa,ImpresoraTicket imp)
        {

            for (int i = 0; i < imp.copiasTicket; i++)
            {
                Utils.Utils u = new Utils.Utils();
                if (imp.imprimirLogo)
                {
                    PrintDocument pd = new PrintDocument();
                    PrinterSettings ps = new PrinterSettings();
                    ps.PrinterName = imp.nombreImpresora;
                    pd.PrinterSettings = ps;
                    pd.PrintPage += new PrintPageEventHandler(u.imprimirLogoNegocio);
                    pd.Print();
                }
                u.abrirImpresora(imp.nombreImpresora, imp.caracteresTicket,imp.copiasTicket, imp.alturaTicket, imp.fuenteTicket,imp.interlineado, imp.numeroLineasTicket);
                // Adds blank lines after the logo only when one was printed.
                if (imp.imprimirLogo)
                {
                    u.agregarSalto();
                    u.agregarSalto();
                }
                u.alineadoCentro();
                u.setFontA();
                u.setFontA();
                u.agregarTexto("Cotización");
                u.agregarSalto();
                u.agregarSalto();
                u.configuracionIncial(imp.fuenteTicket, imp.interlineado);
                if (imp.imprimirDatosNegocio)
                {
                    u.escribirTextoSinSalto(txt("razonSociallEm"));
                    u.agregarSalto();
                    if (!txt("nombreComercialEm").Equals(""))
                    {
                        u.escribirTextoSinSalto(txt("nombreComercialEm"));
                        u.agregarSalto();
                    }
                    u.escribirTextoSinSalto("RUC: " + txt("rucEm"));
                    u.agregarSalto();
                    bool obligadoLlevarContabilidadEm;
                    // TryParse leaves the flag false for a missing value or anything other than
                    // "true" or "false" in any letter case, so no line is printed for it.
                    Boolean.TryParse(txt("obligadoLlevarContabilidadEm"), out obligadoLlevarContabilidadEm);
                    if (obligadoLlevarContabilidadEm)
                    {
                        u.agregarTexto("Obligado a llevar Contabilidad");
                    }
                    bool regimenMicroEmpresa0v;
                    Boolean.TryParse(txt("regimenMicroEmpresa0v"), out regimenMicroEmpresa0v);
                    if (regimenMicroEmpresa0v)
                    {
                        u.agregarTexto("Contribuyente Régimen Microempresas");
                    }
                    bool agenteRetencionOv;
                    Boolean.TryParse(txt("agenteRetencionOv"), out agenteRetencionOv);
                    if (agenteRetencionOv)
                    {
                        u.agregarTexto("Agente de Retención");
                    }
                    // Prints the resolution number only under the withholding-agent flag.
                    if (agenteRetencionOv)
                    {
                        u.agregarTexto("Nº de Resolución: " + txt("numeroResolucionOv"));
                    }
                    u.agregarTexto("Dirección: " + txt("direccionEm"));
                    // Skips the branch line only for the exact value "S/N". An empty or missing
                    // value still prints the label.
                    if (!txt("direccionSucursalEm").Equals("S/N"))
                    {
                        u.agregarTexto("Sucursal: " + txt("direccionSucursalEm"));
                    }
                    if (!txt("telefonoEm").Equals(""))
                    {
                        u.agregarTexto("Teléfono: " + txt("telefonoEm"));
                    }
                    if (!txt("correoEm").Equals(""))
                    {
                        u.agregarTexto("Correo: " + txt("correoEm"));
                    }
                    u.agregarSalto();
                }
                u.alineadoIzquierda();
                u.escribirTextoSinSalto("Trans Nº: ");
                u.escribirTextoSinSalto(txt("numeroDocumentoOv"));
                u.agregarSalto();
                u.escribirTextoSinSalto("Fecha: ");
                u.escribirTextoSinSalto(txt("fechaEmisionOv"));
                u.agregarSalto();
                u.escribirTextoSinSalto("Cliente: ");
                // RUC clients show nombresCl with apellidosCl in parentheses when present, while
                // others show apellidosCl then nombresCl. The width is the ticket width minus the
                // 9 characters of "Cliente: ", which is 31 on a 40-character ticket.
                if (Convert.ToString(ord["tipoIdentificacionCl"]).Equals("RUC"))
                {

                    string apellidos = "";
                    if (!Convert.ToString(ord["apellidosCl"]).Equals(""))
                    {
                        apellidos = "(" + txt("apellidosCl") + ")";
                    }
                    u.agregarCaracteres(imp.caracteresTicket - 9,txt("nombresCl") + apellidos);
                }
                else
                {
                    u.agregarCaracteres(imp.caracteresTicket - 9,txt("apellidosCl") + " " + txt("nombresCl"));
                }
                u.agregarSalto();
                u.escribirTextoSinSalto(txt("tipoIdentificacionCl")+": ");
                u.escribirTextoSinSalto(txt("identificacionCl"));
                u.agregarSalto();
                u.escribirTextoSinSalto("Teléfono: ");
                u.escribirTextoSinSalto(txt("telefonoCl"));
                u.agregarSalto();
                u.escribirTextoSinSalto("Dirección: ");
                // After the 11-character "Dirección: ", the address may fill the rest of two
                // lines, which is 69 on a 40-character ticket.
                u.agregarCaracteres(imp.caracteresTicket * 2 - 11,txt("direccionFacturacionCl"));
                u.agregarSalto();
                u.agregarLineaManualmente();
                u.escribirTextoSinSalto("Cant Descripción");
                // The padding width is the ticket width minus 26, which is 14 on a 40-character
                // ticket, after the 16-character "Cant Descripción" heading. Any exception from
                // the call is swallowed, so the header still ends with its line break.
                try
                {
                    u.agregarCaracteres(imp.caracteresTicket - 26, "");
                }
                catch
                {

                }
                u.agregarSalto();
                u.LineasIgual();
                // With tax detail enabled, precioUnitarioDet and precioTotalDet go to
                // lineaVentaDobleResumida. Both branches also pass the raw detalleImpuesto token.
                if (imp.imprimirImpuetos)
                {
                    foreach (JObject item in ord["listaDetalleOrdenVenta"])
                    {
                        u.agregarTexto(u.lineaVentaDobleResumida(Convert.ToString(item["cantidadDet"]), Convert.ToString(item["descripcionDet"]), Convert.ToString(item["precioUnitarioDet"]), Convert.ToString(item["precioTotalDet"]), item["detalleImpuesto"],imp.caracteresTicket));
                    }
                }
                else
                {
                    foreach (JObject item in ord["listaDetalleOrdenVenta"])
                    {
                        // Without tax detail, the unit price is precioTotalImpuestoDet divided by
                        // the quantity, rounded to two places with the default to-even rule. For
                        // example, 10.00 over 3 shows 3.33 while the total stays 10.00. A quantity
                        // of zero throws DivideByZeroException.
                        decimal precioUnitario = Decimal.Divide(Decimal.Parse(Convert.ToString(item["precioTotalImpuestoDet"])), Decimal.Parse(Convert.ToString(item["cantidadDet"])));
                        precioUnitario = Decimal.Round(precioUnitario, 2);
                        u.agregarTexto(u.lineaVentaDobleResumida(Convert.ToString(item["cantidadDet"]), Convert.ToString(item["descripcionDet"]), Convert.ToString(precioUnitario), Convert.ToString(item["precioTotalImpuestoDet"]), item["detalleImpuesto"],imp.caracteresTicket));
                    }
                }

                u.LineasIgual();
                // Prints the discount line only for a positive descuentoOv, which must parse as a
                // decimal.
                if (Decimal.Parse(txt("descuentoOv")) > Decimal.Zero)
                {
                    u.alineadoDerechaForce("Descuentos:" + u.retornarCaracteresDerecha(10, Decimal.Parse(txt("descuentoOv")).ToString("0.00")));
                }
                if (imp.imprimirImpuetos)
                {
                    u.alineadoDerechaForce("Subtotal:" + u.retornarCaracteresDerecha(10, Decimal.Parse(txt("subTotalOv")).ToString("0.00")));
                    // The first pass prints a subtotal for every rate, and the second prints tax
                    // only for rates above zero. Rates 0 and 12 therefore give two subtotal lines
                    // and one tax line.
                    foreach (JObject item in ord["listaImpuesto"])
                    {
                        u.alineadoDerechaForce("Subtotal " + Convert.ToString(item["porcentajeIm"]) + "%:" + u.retornarCaracteresDerecha(10, Decimal.Parse(Convert.ToString(item["subTotalIm"])).ToString("0.00")));
                    }
                    foreach (JObject item in ord["listaImpuesto"])
                    {
                        if (Decimal.Parse(Convert.ToString(item["porcentajeIm"])) > Decimal.Zero)
                        {
                            u.alineadoDerechaForce(Convert.ToString(item["nombreIm"]) + " " + Convert.ToString(item["porcentajeIm"]) + "%:" + u.retornarCaracteresDerecha(10, Decimal.Parse(Convert.ToString(item["valorIm"])).ToString("0.00")));
                        }
                    }
                }

                // The total appears whether or not tax detail is enabled.
                u.alineadoDerechaForce("Total:" + u.retornarCaracteresDerecha(10, Decimal.Parse(txt("totalPagarOv")).ToString("0.00")));
                u.agregarSalto();
                // Prints the observations block only when observacionOv is non-empty.
                if(!txt("observacionOv").Equals(""))
                {
                    u.agregarTexto("Observaciones:");
                    u.agregarTexto(txt("observacionOv"));
                    u.agregarSalto();
                }
                
                u.escribirTexto(imp.observacion);
                u.agregarSalto();
                u.feedFinal();
                u.cortar();
                u.ClosePrint();
            }
        }
    }
}

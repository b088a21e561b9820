/*
 * Prints a sales receipt from a JSON order object to a ticket printer, once for each configured
 * copy. Each copy uses its own Utils instance. It can first send the business logo as a separate
 * PrintDocument job. It then opens the printer through Utils and writes, in order, the header,
 * client data, item lines, totals, payments and notes. It ends with feed, cut and close. Every
 * top-level value is read from ord through txt, and restaurant-only lines depend on programa being
 * exactly "RESTAURANTES".
 */
using Configuracion;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Drawing.Printing;
using Utils;

namespace Printers
{
    class Recibos
    {
        /// <summary>
        /// Set once by the constructor; every txt lookup and every list loop below reads from this
        /// same order.
        /// </summary>
        private JObject ord { get; set; }

        public Recibos(JObject _ord)
        {
            ord = _ord;
        }

        /// <summary>
        /// Converts the top-level order value named by dato to a string; the empty-string and "S/N"
        /// checks below compare against this result.
        /// </summary>
        public string txt(string dato)
        {
            return Convert.ToString(ord[dato]);
        }

        /// <summary>
        /// Each pass of the outer loop prints one complete receipt, so a copiasTicket of zero or
        /// less prints nothing.
        /// </summary>
        public void imprimir(string programa, ImpresoraTicket imp)
        {
            for (int i = 0; i < imp.copiasTicket; i++)
            {
                // A fresh helper per copy pairs each abrirImpresora call with its own ClosePrint
                // at the end of the same pass.
                Utils.Utils utl = new Utils.Utils();
                if (imp.imprimirLogo)
                {
                    // The logo goes to the same printer name as its own print job and is submitted
                    // before the text job opened just below.
                    PrintDocument pd = new PrintDocument();
                    PrinterSettings ps = new PrinterSettings();
                    ps.PrinterName = imp.nombreImpresora;
                    pd.PrinterSettings = ps;
                    pd.PrintPage += new PrintPageEventHandler(utl.imprimirLogoNegocio);
                    pd.Print();
                }
                utl.abrirImpresora(imp.nombreImpresora, imp.caracteresTicket, imp.copiasTicket, imp.alturaTicket, imp.fuenteTicket, imp.interlineado, imp.numeroLineasTicket);
                utl.alineadoCentro();
                utl.agregarSalto();
                // Adds lineasEnBlancoTicket lines holding a single space; zero adds none.
                for (int s = 0; s < imp.lineasEnBlancoTicket; s++)
                {
                    utl.agregarTexto(" ");
                }
                if (imp.imprimirDatosNegocio)
                {
                    utl.alineadoCentroForce(txt("razonSociallEm"));

                    if (!txt("nombreComercialEm").Equals(""))
                    {
                        utl.alineadoCentroForce(txt("nombreComercialEm"));
                    }
                    utl.alineadoCentroForce("RUC: " + txt("rucEm"));
                    bool obligadoContabilidad = false;
                    // TryParse leaves the flag false when the value is not a boolean string, so a
                    // missing or malformed value hides the accounting line.
                    bool.TryParse(txt("obligadoLlevarContabilidadEm"), out obligadoContabilidad);
                    if (obligadoContabilidad)
                    {
                        utl.alineadoCentroForce("Obligado a llevar Contabilidad");
                    }
                    utl.alineadoCentroForce("Dirección: " + txt("direccionEm"));
                    // The branch address is printed unless it is exactly "S/N".
                    if (!txt("direccionSucursalEm").Equals("S/N"))
                    {
                        utl.alineadoCentroForce("Sucursal: " + txt("direccionSucursalEm"));
                    }
                    if (!txt("telefonoEm").Equals(""))
                    {
                        utl.alineadoCentroForce("Teléfono: " + txt("telefonoEm"));
                    }
                    if (!txt("correoEm").Equals(""))
                    {
                        utl.alineadoCentroForce("Correo: " + txt("correoEm"));
                    }
                    utl.agregarSalto();
                }

                utl.alineadoIzquierda();

                if (programa.Equals("RESTAURANTES"))
                {
                    utl.LineasIgualTexto(" PEDIDO " + txt("numPedidoRest") + " ");
                }
                utl.escribirTextoSinSalto("Trans Nº: ");
                utl.escribirTextoSinSalto(txt("numeroDocumentoOv"));
                utl.agregarSalto();

                utl.escribirTextoSinSalto("Fecha: ");
                utl.escribirTextoSinSalto(txt("fechaEmisionOv"));
                utl.agregarSalto();
                if (!txt("salonRest").Equals(""))
                {
                    utl.agregarTexto("Zona: " + txt("salonRest"));

                }
                if (!txt("numMesaRest").Equals(""))
                {
                    utl.agregarTexto("Mesa: " + txt("numMesaRest"));
                }
                utl.escribirTextoSinSalto("Cliente: ");
                // RUC clients print the name followed by the surname in parentheses, if one is
                // present. Other ID types print the surname, then the name. The width is
                // caracteresTicket - 9, the length of the "Cliente: " label; for example, 40
                // leaves 31 characters.
                if (Convert.ToString(ord["tipoIdentificacionCl"]).Equals("RUC"))
                {
                    string apellidos = "";
                    if (!Convert.ToString(ord["apellidosCl"]).Equals(""))
                    {
                        apellidos = "(" + txt("apellidosCl") + ")";
                    }

                    utl.agregarCaracteres(imp.caracteresTicket - 9, txt("nombresCl") + apellidos);
                }
                else
                {
                    utl.agregarCaracteres(imp.caracteresTicket - 9, txt("apellidosCl") + " " + txt("nombresCl"));
                }

                utl.agregarSalto();

                utl.escribirTextoSinSalto(txt("tipoIdentificacionCl") + ": ");
                utl.escribirTextoSinSalto(txt("identificacionCl"));
                utl.agregarSalto();
                utl.escribirTextoSinSalto("Teléfono: ");
                utl.escribirTextoSinSalto(txt("telefonoCl"));
                utl.agregarSalto();
                utl.escribirTextoSinSalto("Dirección: ");
                // "Dirección: " is 11 characters, so the address gets two lines' width minus the
                // label; with 40 characters that is 69.
                utl.agregarCaracteres(imp.caracteresTicket * 2 - 11, txt("direccionFacturacionCl"));
                utl.agregarSalto();
                utl.agregarLineaManualmente();
                utl.escribirTextoSinSalto("Cant Descripción");
                try
                {
                    // "Cant Descripción" (16) plus "P.U. Total" (10) take 26 characters, so this
                    // pads the gap between the headers. Any exception from the padding is
                    // swallowed so the header still prints.
                    utl.agregarCaracteres(imp.caracteresTicket - 26, "");
                }
                catch
                { }

                utl.escribirTextoSinSalto("P.U. Total");
                utl.agregarSalto();
                utl.LineasIgual();
                // When taxes are itemized, each line uses the pre-tax unit and total prices on one
                // line; otherwise the prices shown include tax.
                if (imp.imprimirImpuetos)
                {
                    foreach (JObject det in ord["listaDetalleOrdenVenta"])
                    {
                        utl.agregarTextoUnaLinea(utl.lineaVenta(
                             Convert.ToString(det["cantidadDet"]),
                             Convert.ToString(det["descripcionDet"]),
                             Convert.ToString(det["precioUnitarioDet"]),
                             Convert.ToString(det["precioTotalDet"]), det["detalleImpuesto"],
                             imp.caracteresTicket));
                    }
                }
                else
                {
                    foreach (JObject det in ord["listaDetalleOrdenVenta"])
                    {
                        // Tax-inclusive unit price is the tax-inclusive total divided by quantity,
                        // e.g. 11.50 / 2 = 5.75. A zero quantity or an unparsable number throws
                        // here and is not caught.
                        decimal pvp = decimal.Divide(decimal.Parse(Convert.ToString(det["precioTotalImpuestoDet"])), decimal.Parse(Convert.ToString(det["cantidadDet"])));
                        // decimal.Round defaults to banker's rounding, so 5.125 becomes 5.12.
                        pvp = decimal.Round(pvp, 2);
                        utl.agregarTexto(utl.lineaVentaDoble(
                             Convert.ToString(det["cantidadDet"]),
                                     Convert.ToString(det["descripcionDet"]),
                                     Convert.ToString(pvp),
                                     Convert.ToString(det["precioTotalImpuestoDet"]), det["detalleImpuesto"],
                                     imp.caracteresTicket));
                    }

                }
                utl.LineasIgual();

                // A discount line appears only for a positive discount.
                if (decimal.Parse(txt("descuentoOv")) > 0)
                {
                    // Every amount in this block is formatted with two decimals and passed to
                    // retornarCaracteresDerecha with width 10 before right alignment.
                    utl.alineadoDerechaForce("Descuentos:" + utl.retornarCaracteresDerecha(10, decimal.Parse(txt("descuentoOv")).ToString("0.00")));
                }
                if (imp.imprimirImpuetos)
                {
                    utl.alineadoDerechaForce("Subtotal:" + utl.retornarCaracteresDerecha(10, decimal.Parse(txt("subTotalOv")).ToString("0.00")));

                    // The first loop prints the taxable subtotal of every tax bracket, including
                    // 0%. The second loop prints tax amounts only for brackets whose percentage is
                    // above zero.
                    foreach (JObject imps in ord["listaImpuesto"])
                    {
                        utl.alineadoDerechaForce("Subtotal " + imps["porcentajeIm"] + "%:" + utl.retornarCaracteresDerecha(10, decimal.Parse(imps["subTotalIm"].ToString()).ToString("0.00")));
                    }

                    foreach (JObject imps in ord["listaImpuesto"])
                    {
                        if (decimal.Parse(imps["porcentajeIm"].ToString()) > 0)
                        {
                            utl.alineadoDerechaForce(imps["nombreIm"] + " " + imps["porcentajeIm"] + "%:" + utl.retornarCaracteresDerecha(10, decimal.Parse(imps["valorIm"].ToString()).ToString("0.00")));

                        }
                    }
                }

                bool aplicaPropinaRest = false;
                // As with the accounting flag, a missing or non-boolean value leaves the tip line
                // out.
                bool.TryParse(txt("aplicaPropinaRest"), out aplicaPropinaRest);
                if (aplicaPropinaRest)
                {
                    utl.alineadoDerechaForce("10% Propina - TIP:" + utl.retornarCaracteresDerecha(10, decimal.Parse(txt("propinaRest")).ToString("0.00")));
                }

                utl.alineadoDerechaForce("Total:" + utl.retornarCaracteresDerecha(10, decimal.Parse(txt("totalPagarOv")).ToString("0.00")));
                utl.alineadoDerechaForce("Entrega:" + utl.retornarCaracteresDerecha(10, decimal.Parse(txt("totalEntregaOv")).ToString("0.00")));
                string textCambio = "";
                // A negative difference is labelled "Deuda:" and zero or more is labelled
                // "Cambio:". The value keeps its sign, so -3.50 prints as "Deuda:" followed by
                // -3.50.
                if (decimal.Parse(txt("totalDiferenciaOv")) < 0)
                {
                    textCambio = "Deuda:";
                }
                else
                {
                    textCambio = "Cambio:";
                }
                utl.alineadoDerechaForce(textCambio + utl.retornarCaracteresDerecha(10, decimal.Parse(txt("totalDiferenciaOv")).ToString("0.00")));

                utl.agregarSalto();
                utl.alineadoIzquierda();


                // One line per payment method, with its amount formatted to two decimals.
                foreach (JObject fp in ord["listaFormaPago"])
                {
                    utl.escribirTextoSinSalto("Pago en " + fp["nombreFp"] + "= " + decimal.Parse(fp["valorFp"].ToString()).ToString("0.00"));
                    utl.agregarSalto();
                }

                utl.agregarSalto();

                if (!txt("observacionOv").Equals(""))
                {
                    utl.agregarTexto("Observaciones:");
                    utl.agregarTexto(txt("observacionOv"));
                    utl.agregarSalto();
                }

                // The seller line appears only when non-empty. For restaurants, an extra "Atendido
                // por" line from atendidoPorRest is always added, even when that value is empty.
                if (!txt("vendedor").Equals(""))
                {
                    utl.escribirTextoSinSalto("Atendido Por: ");
                    utl.escribirTextoSinSalto(txt("vendedor"));
                    utl.agregarSalto();
                }


                if (programa.Equals("RESTAURANTES"))
                {
                    utl.agregarTexto("Atendido por: " + txt("atendidoPorRest"));
                }

                utl.agregarSalto();

                // Footer text comes from the printer configuration, not from the order.
                utl.escribirTexto(imp.observacion);

                utl.agregarSalto();
                // Feed, cut and close run in this order so that the paper is advanced and cut
                // before the printer is closed for this copy.
                utl.feedFinal();
                utl.cortar();
                utl.ClosePrint();
            }
        }
    }
}

/*
 * Prints a restaurant pre-bill from one order JObject, once for each configured copy. Each copy
 * builds a fresh Utils, optionally sends the business logo as a separate PrintDocument job, then
 * opens the raw ticket with abrirImpresora. It writes the header, business data, order and table
 * data, blank customer fields, item lines, totals and notes, and ends with feedFinal, cortar and
 * ClosePrint. Fields are read from the order by name through txt. The ImpresoraTicket settings
 * decide copies, width and font, and whether the logo, business data and tax breakdown appear.
 */
using Configuracion;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing.Printing;
using Utils;

namespace Printers
{
    /// <summary>
    /// Wraps one order; nothing is checked at construction, so missing fields show up only when
    /// they are read during imprimir.
    /// </summary>
    class Pretickets
    {

        private JObject ord { get; set; }

        public Pretickets(JObject _ord)
        {
           ord = _ord;
        }

        /// <summary>
        /// A missing key yields a null token, which Convert.ToString turns into an empty string, so
        /// the Equals("") checks below treat absent and empty fields the same way.
        /// </summary>
        public string txt(string dato)
        {
            return Convert.ToString(ord[dato]);
        }

        public void imprimir(ImpresoraTicket imp)
        {
            // Everything below repeats for each copy, including the logo job, so copiasTicket 2
            // sends two logo jobs and two raw tickets.
            for (int i = 0; i < imp.copiasTicket; i++)
            {
                Utils.Utils utils = new Utils.Utils();
                if (imp.imprimirLogo == true)
                {
                    // The logo goes through GDI printing, with utils.imprimirLogoNegocio as the
                    // page handler, as its own job before the raw ticket is opened.
                    PrintDocument pd = new PrintDocument();
                    PrinterSettings ps = new PrinterSettings();
                    ps.PrinterName = imp.nombreImpresora;
                    pd.PrinterSettings = ps;
                    pd.PrintPage += new PrintPageEventHandler(utils.imprimirLogoNegocio);
                    pd.Print();
                }

                utils.abrirImpresora(imp.nombreImpresora, imp.caracteresTicket, imp.copiasTicket, imp.alturaTicket, imp.fuenteTicket, imp.interlineado, imp.numeroLineasTicket);
                utils.alineadoCentro();
                utils.setFontA();
                //Imprimir el TIPO
                utils.dobleAltoOnn();
                utils.setFontA();
                utils.agregarTexto("Preticket");
                utils.dobleAltoOf();
                utils.agregarSalto();

                utils.agregarSalto();
                //aqui agregar la fuente
                utils.configuracionIncial(imp.fuenteTicket, imp.interlineado);
                utils.agregarSalto();

                if (imp.imprimirDatosNegocio == true)
                {
                    //Siempre Razon Social
                    utils.escribirTextoSinSalto(txt("razonSociallEm"));
                    utils.agregarSalto();

                    // Optional lines are skipped when the field is empty or missing; the branch
                    // address below uses S/N as its empty marker instead.
                    if (txt("nombreComercialEm").Equals("") == false)
                    {
                        //Nombre Comercial
                        utils.escribirTextoSinSalto(txt("nombreComercialEm"));
                        utils.agregarSalto();
                    }

                    //Siempre RUC
                    utils.escribirTextoSinSalto("RUC: " + txt("rucEm"));
                    utils.agregarSalto();
                    bool obligadoContabilidad = false;
                    // TryParse accepts True or true in any case; anything else, including an empty
                    // field, leaves the flag false.
                    bool.TryParse(txt("obligadoLlevarContabilidadEm"), out obligadoContabilidad);
                    if (obligadoContabilidad == true)
                    {
                        utils.agregarTexto("Obligado a llevar Contabilidad");
                    }

                    utils.agregarTexto("Dirección: " + txt("direccionEm"));

                    if (txt("direccionSucursalEm").Equals("S/N") == false)
                    {
                        utils.agregarTexto("Sucursal: " + txt("direccionSucursalEm"));
                    }

                    if (txt("telefonoEm").Equals("") == false)
                    {
                        utils.agregarTexto("Teléfono: " + txt("telefonoEm"));
                    }
                    if (txt("correoEm").Equals("") == false)
                    {
                        utils.agregarTexto("Correo: " + txt("correoEm"));
                    }

                    utils.agregarSalto();
                }

                utils.alineadoIzquierda();
                utils.LineasIgualTexto(txt("tipoVentaRest")); //TIPO VENTA
                utils.agregarSalto();

                if (txt("salonRest").Equals("") == false)
                {
                    utils.agregarTexto("Zona: " + txt("salonRest"));
                }

                if(txt("numMesaRest").Equals("") == false)
                {
                    utils.agregarTexto("Mesa: " + txt("numMesaRest"));
                }
                utils.agregarTexto("Pedido Nº: " + txt("numPedidoRest"));
                utils.agregarTexto("Fecha: " + txt("fechaEmisionOv"));

                utils.agregarTexto("Atendido por: " + txt("atendidoPorRest"));
                utils.agregarSalto();

                utils.LineasIgualTexto("Datos del Cliente");
                utils.agregarSalto();

                // Customer fields are printed as labels only; no order data fills them.
                utils.LineaGuionTexto("Nombre: ");
                utils.agregarSalto();
                utils.LineaGuionTexto("Identificación: ");
                utils.agregarSalto();
                utils.LineaGuionTexto("Correo: ");
                utils.agregarSalto();
                utils.LineaGuionTexto("Teléfono: ");
                utils.agregarSalto();
                utils.LineaGuionTexto("Dirección: ");
                utils.agregarSalto();

                //Imprimir Productos
                utils.escribirTextoSinSalto("Cant Descripción");
                try
                {
                    // Cant Descripción is 16 characters and P.U. Total is 10, so padding by
                    // caracteresTicket - 26 stretches the header to the ticket width; a
                    // 40-character ticket gets 14. Any exception from the padding is ignored and
                    // the header continues.
                    utils.agregarCaracteres(imp.caracteresTicket - 26, "");
                }
                catch
                {

                }

                utils.escribirTextoSinSalto("P.U. Total");
                utils.agregarSalto();
                utils.LineasIgual();
                // When taxes are shown, each line uses the pre-tax unit and line totals and goes
                // through agregarTextoDosLineas; otherwise the tax-inclusive total is used.
                if (imp.imprimirImpuetos == true)
                {
                    foreach (JObject item in ord["listaDetalleOrdenVenta"])
                    {
                        utils.agregarTextoDosLineas(utils.lineaVentaDoble(Convert.ToString(item["cantidadDet"]), Convert.ToString(item["descripcionDet"]), Convert.ToString(item["precioUnitarioDet"]), Convert.ToString(item["precioTotalDet"]), item["detalleImpuesto"], imp.caracteresTicket));
                    }
                }
                else
                {
                    foreach (JObject item in ord["listaDetalleOrdenVenta"])
                    {
                        // The unit price is the tax-inclusive line total divided by the quantity,
                        // e.g. 11.50 / 3 = 3.8333, rounded to 3.83. Decimal.Round uses banker's
                        // rounding, so 2.345 gives 2.34. A quantity of 0 throws
                        // DivideByZeroException, which nothing in this method catches.
                        decimal precio = Decimal.Divide(decimal.Parse(Convert.ToString(item["precioTotalImpuestoDet"])), decimal.Parse(Convert.ToString(item["cantidadDet"])));
                        precio = Decimal.Round(precio, 2);
                        utils.agregarTexto(utils.lineaVentaDoble(Convert.ToString(item["cantidadDet"]), Convert.ToString(item["descripcionDet"]), Convert.ToString(precio), Convert.ToString(item["precioTotalImpuestoDet"]), item["detalleImpuesto"], imp.caracteresTicket));
                    }
                }
                utils.LineasIgual();

                // decimal.Parse uses the current culture and throws on an empty or missing field.
                // So descuentoOv, subTotalOv, totalPagarOv, and propinaRest when a tip applies,
                // must be present as numbers.
                if (decimal.Parse(txt("descuentoOv")) > 0)
                {
                    utils.alineadoDerechaForce("Descuentos:" + utils.retornarCaracteresDerecha(10, decimal.Parse(txt("descuentoOv")).ToString("0.00")));
                }

                if (imp.imprimirImpuetos == true)
                {
                    //Impresion con impuestos
                    utils.alineadoDerechaForce("Subtotal:" + utils.retornarCaracteresDerecha(10, decimal.Parse(txt("subTotalOv")).ToString("0.00")));

                    // There are two passes over listaImpuesto: the first prints the base for every
                    // rate, including 0%, and the second prints tax amounts only for rates above
                    // 0.
                    foreach (JObject item in ord["listaImpuesto"])
                    {
                        utils.alineadoDerechaForce("Subtotal " + item["porcentajeIm"] + "%:" + utils.retornarCaracteresDerecha(10, decimal.Parse(item["subTotalIm"].ToString()).ToString("0.00")));
                    }

                    foreach (JObject item in ord["listaImpuesto"])
                    {
                        if (decimal.Parse(item["porcentajeIm"].ToString()) > 0)
                        {
                            utils.alineadoDerechaForce(item["nombreIm"] + " " + item["porcentajeIm"] + "%:" + utils.retornarCaracteresDerecha(10, decimal.Parse(item["valorIm"].ToString()).ToString("0.00")));
                        }
                    }
                }

                bool aplicaPropina = false;
                bool.TryParse(txt("aplicaPropinaRest"), out aplicaPropina);
                if (aplicaPropina == true)
                {
                    // The label is fixed text; the amount comes from propinaRest as sent and is
                    // not computed here.
                    utils.alineadoDerechaForce("10% Propina - TIP:" + utils.retornarCaracteresDerecha(10, decimal.Parse(txt("propinaRest")).ToString("0.00")));
                }

                utils.alineadoDerechaForce("Total:" + utils.retornarCaracteresDerecha(10, decimal.Parse(txt("totalPagarOv")).ToString("0.00")));

                utils.agregarSalto();
                utils.agregarSalto();

                if (txt("observacionOv").Equals("") == false)
                {
                    utils.agregarTexto("Observaciones:");
                    utils.agregarTexto(txt("observacionOv"));
                    utils.agregarSalto();
                }

                // The printer's own observacion is added after the order's notes on every copy.
                utils.agregarObservacion(imp.observacion);

                utils.agregarSalto();
                // Each copy is fed, cut and closed before the next iteration opens the printer
                // again.
                utils.feedFinal();
                utils.alineadoIzquierda();
                utils.cortar();
                utils.ClosePrint();
            }
        }
    }
}

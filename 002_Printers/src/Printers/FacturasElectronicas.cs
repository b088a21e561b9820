/*
 * Prints an electronic invoice receipt from an order JObject passed to the constructor, once for
 * each configured copy. Each copy gets its own Utils writer. An optional logo is sent first as a
 * separate PrintDocument job. Then the ticket printer is opened and the heading, business block,
 * customer block, item lines, totals, payments and access-key notice are written in that order,
 * after which the paper is fed, cut and the job closed. The printer name, width in characters,
 * font, spacing and the logo and business-data flags come from the ImpresoraTicket argument, and
 * every printed value is read from the order by key.
 */
using System;
using System.Drawing.Printing;
using System.Windows.Forms;
using RestSharp;
using Utils;
using Newtonsoft.Json.Linq;
using WW;
using Configuracion;

namespace Printers
{
    class FacturasElectronicas
    {
        /// <summary>
        /// Set once by the constructor and only read after that.
        /// </summary>
        private JObject ord { get; set; }

        public FacturasElectronicas(JObject _ord)
        {
            ord = _ord;
        }

        /// <summary>
        /// Missing keys come back as empty strings, which the Equals("") checks below rely on to
        /// skip optional lines.
        /// </summary>
        public string txt(string dato)
        {
            return Convert.ToString(ord[dato]);
        }
        public void imprimir(String programa, ImpresoraTicket imp)
        {

            // The whole receipt, logo included, is rebuilt for each copy, and a fresh Utils is
            // created each time so no writer state carries over between copies.
            for (int i = 0; i < imp.copiasTicket; i++)
            {
                Utils.Utils u = new Utils.Utils();

                if (imp.imprimirLogo)
                {
                    //IMPRIME LOGO
                    PrintDocument pdLogoNegocio = new PrintDocument();
                    PrinterSettings settingsLogoNegocio = new PrinterSettings();
                    settingsLogoNegocio.PrinterName = imp.nombreImpresora;
                    // The logo job is limited to one copy because the outer loop already repeats
                    // it.
                    settingsLogoNegocio.Copies = 1;
                    pdLogoNegocio.PrinterSettings = settingsLogoNegocio;
                    pdLogoNegocio.PrintPage += new PrintPageEventHandler(u.imprimirLogoNegocio);
                    pdLogoNegocio.Print();
                    //FIN IMPRIME LOGO
                }

                //IMPRIME TICKET
                u.abrirImpresora(imp.nombreImpresora, imp.caracteresTicket, imp.copiasTicket, imp.alturaTicket, imp.fuenteTicket, imp.interlineado, imp.numeroLineasTicket);
                // When a logo was printed, two blank lines are written before the heading.
                if (imp.imprimirLogo)
                {
                    u.agregarSalto();
                    u.agregarSalto();
                }
                u.alineadoCentro();
                u.negritaOn();
                u.setFontA();
                u.dobleAltoOnn();
                u.setFontA();
                u.agregarTexto("Factura Electrónica Nº:");
                u.escribirTextoSinSalto(txt("numeroDocumentoOv"));
                u.dobleAltoOf();
                u.agregarSalto();
                u.agregarSalto();
                // Called with the configured font and line spacing once the double-height heading
                // is done.
                u.configuracionIncial(imp.fuenteTicket, imp.interlineado);
                u.agregarSalto();
                u.negritaOff();
                u.agregarTexto("Ambiente: " + txt("tipoAmbienteOv"));
                u.agregarSalto();
                u.negritaOff();
                if (imp.imprimirDatosNegocio)
                {
                    // The business block prints only when the printer configuration asks for it.
                    // Each optional line is skipped when its field is empty, and the branch
                    // address is skipped when it reads S/N.
                    u.escribirTextoSinSalto(txt("razonSociallEm"));
                    u.agregarSalto();
                    if (!txt("nombreComercialEm").Equals(""))
                    {
                        u.escribirTextoSinSalto(txt("nombreComercialEm"));
                        u.agregarSalto();
                    }
                    u.escribirTextoSinSalto("RUC: " + txt("rucEm"));
                    u.agregarSalto();
                    bool obligadoContabilidad = false;
                    // TryParse accepts only true/false text, in any letter case. A missing or
                    // other value leaves the flag false, so the line is left out.
                    Boolean.TryParse(txt("obligadoLlevarContabilidadEm"), out obligadoContabilidad);
                    if (obligadoContabilidad)
                    {
                        u.agregarTexto("Obligado a llevar Contabilidad");
                    }
                    bool regimenMicroEmpresa = false;
                    Boolean.TryParse(txt("regimenMicroEmpresa0v"), out regimenMicroEmpresa);
                    if (regimenMicroEmpresa)
                    {
                        u.agregarTexto("Contribuyente Régimen RIMPE");
                    }
                    bool agenteRetencion = false;
                    Boolean.TryParse(txt("agenteRetencionOv"), out agenteRetencion);
                    if (agenteRetencion)
                    {
                        u.agregarTexto("Agente de Retención");
                    }
                    if (agenteRetencion)
                    {
                        u.agregarTexto("Nº de Resolución: " + txt("numeroResolucionOv"));
                    }
                    u.agregarTexto("Dirección: " + txt("direccionEm"));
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
                u.agregarSalto();

                u.alineadoIzquierda();
                // programa is compared exactly and with case. Only RESTAURANTES adds the
                // order-number banner here and the extra attended-by line near the end.
                if (programa.Equals("RESTAURANTES"))
                {
                    u.LineasIgualTexto(" PEDIDO " + txt("numPedidoRest") + " ");
                }
                u.escribirTextoSinSalto("Fecha: ");
                u.escribirTextoSinSalto(txt("fechaEmisionOv"));
                u.agregarSalto();

                if (!txt("salonRest").Equals(""))
                {
                    u.agregarTexto("Zona: " + txt("salonRest"));
                }

                if (!txt("numMesaRest").Equals(""))
                {
                    u.agregarTexto("Mesa: " + txt("numMesaRest"));
                }

                u.escribirTextoSinSalto("Cliente: ");
                // For a RUC customer the surname, if any, follows the name in parentheses; for
                // other types the surname comes first. The width caracteresTicket - 9 leaves room
                // for the nine characters of "Cliente: ", so a 42-column ticket gives 33 columns
                // to the name.
                if (Convert.ToString(ord["tipoIdentificacionCl"]).Equals("RUC"))
                {
                    string apellidos = "";
                    if (!Convert.ToString(ord["apellidosCl"]).Equals(""))
                    {
                        apellidos = "(" + txt("apellidosCl") + ")";
                    }
                    u.agregarCaracteres(imp.caracteresTicket - 9, txt("nombresCl") + apellidos);
                }
                else
                {
                    u.agregarCaracteres(imp.caracteresTicket - 9, txt("apellidosCl") + " " + txt("nombresCl"));
                }
                u.agregarSalto();
                u.escribirTextoSinSalto(txt("tipoIdentificacionCl") + ": ");
                u.escribirTextoSinSalto(txt("identificacionCl"));
                u.agregarSalto();

                u.escribirTextoSinSalto("Teléfono: ");
                u.escribirTextoSinSalto(txt("telefonoCl"));
                u.agregarSalto();

                u.escribirTextoSinSalto("Dirección: ");
                u.escribirTextoSinSalto(txt("direccionFacturacionCl"));
                u.agregarSalto();
                u.agregarLineaManualmente();
                u.escribirTextoSinSalto("Cant Descripción");
                // The two header labels take 26 columns (16 plus 10), so caracteresTicket - 26
                // pads the gap between them. Any exception from that padding is caught so the
                // labels still print.
                try
                {
                    u.agregarCaracteres(imp.caracteresTicket - 26, "");
                }
                catch
                {
                }
                u.escribirTextoSinSalto("P.U. Total");
                u.agregarSalto();
                u.LineasIgual();
                foreach (JObject item in ord["listaDetalleOrdenVenta"])
                {
                    // Each detail line is built from the item's fields, its tax detail token and
                    // the ticket width, then written through agregarTextoDosLineas.
                    u.agregarTextoDosLineas(u.lineaVentaDoble(
                        Convert.ToString(item["cantidadDet"]),
                        Convert.ToString(item["descripcionDet"]),
                        Convert.ToString(item["precioUnitarioDet"]),
                        Convert.ToString(item["precioTotalDet"]),
                        item["detalleImpuesto"],
                        imp.caracteresTicket
                        ));

                }
                u.LineasIgual();
                u.negritaOn();
                // decimal.Parse has no fallback, so every totals field must be present and
                // numeric. Discounts appear only when above zero. Each amount is right-aligned in
                // 10 characters with two decimals, so 7.5 prints as 7.50.
                if (decimal.Parse(txt("descuentoOv")) > 0)
                {
                    u.alineadoDerechaForce("Descuentos:" + u.retornarCaracteresDerecha(10, decimal.Parse(txt("descuentoOv")).ToString("0.00")));
                }
                u.alineadoDerechaForce("Subtotal:" + u.retornarCaracteresDerecha(10, decimal.Parse(txt("subTotalOv")).ToString("0.00")));
                // The first pass prints the base for every tax rate, zero included. The second
                // pass prints the tax amount only for rates above zero.
                foreach (JObject item in ord["listaImpuesto"])
                {
                    u.alineadoDerechaForce("Subtotal " + item["porcentajeIm"] + "%:" + u.retornarCaracteresDerecha(10, decimal.Parse(item["subTotalIm"].ToString()).ToString("0.00")));
                }
                foreach (JObject item in ord["listaImpuesto"])
                {
                    if (decimal.Parse(item["porcentajeIm"].ToString()) > 0)
                    {
                        u.alineadoDerechaForce(item["nombreIm"] + " " + item["porcentajeIm"] + "%:" + u.retornarCaracteresDerecha(10, decimal.Parse(item["valorIm"].ToString()).ToString("0.00")));
                    }

                }
                bool aplicaPropina = false;
                Boolean.TryParse(txt("aplicaPropinaRest"), out aplicaPropina);
                if (aplicaPropina)
                {
                    u.alineadoDerechaForce("10% Propina - TIP:" + u.retornarCaracteresDerecha(10, decimal.Parse(txt("propinaRest")).ToString("0.00")));
                }
                u.alineadoDerechaForce("Total:" + u.retornarCaracteresDerecha(10, decimal.Parse(txt("totalPagarOv")).ToString("0.00")));
                u.alineadoDerechaForce("Entrega:" + u.retornarCaracteresDerecha(10, decimal.Parse(txt("totalEntregaOv")).ToString("0.00")));
                string cadena = "";
                // A negative difference is printed as Deuda with the sign removed, so -3.2 prints
                // Deuda: 3.20. Zero or a positive difference prints as Cambio.
                decimal dato = decimal.Parse(txt("totalDiferenciaOv"));
                if (decimal.Parse(txt("totalDiferenciaOv")) < 0)
                {
                    cadena = "Deuda:";
                    dato = dato * -1;
                }
                else
                {
                    cadena = "Cambio:";
                }
                u.alineadoDerechaForce(cadena + u.retornarCaracteresDerecha(10, dato.ToString("0.00")));
                u.agregarSalto();
                u.negritaOff();
                u.alineadoIzquierda();
                foreach (JObject item in ord["listaFormaPago"])
                {
                    u.escribirTextoSinSalto("Pago en " + item["nombreFp"].ToString() + "= " + decimal.Parse(item["valorFp"].ToString()).ToString("0.00"));
                    u.agregarSalto();
                }

                u.agregarSalto();
                if (!txt("observacionOv").Equals(""))
                {
                    u.agregarTexto("Observaciones:");
                    u.agregarTexto(txt("observacionOv"));
                    u.agregarSalto();
                }
                if (!txt("vendedor").Equals(""))
                {
                    u.escribirTextoSinSalto("Atendido Por: ");
                    u.escribirTextoSinSalto(txt("vendedor"));
                    u.agregarSalto();
                }
                if (programa.Equals("RESTAURANTES"))
                {
                    u.agregarTexto("Atendido por: " + txt("atendidoPorRest"));
                }

                u.agregarSalto();
                // The customer's email is added to the message only when one exists. The message
                // is then word-wrapped at spaces to the ticket width and printed ahead of the
                // centred access key.
                string mensaje = "Su comprobante electrónico ha sido generado correctamente";
                if (!txt("correoCl").Equals(""))
                {
                    mensaje += " y ha sido enviado al correo: " + txt("correoCl");
                }
                mensaje += ". Recuerde que también puede consultar su comprobante en el portal del SRI https://srienlinea.sri.gob.ec/ dentro de las próximas 24 horas con la siguiente clave de acceso:";
                u.escribirTextoSinSalto(WW.StringUtility.WordWrap(mensaje, imp.caracteresTicket, new char[] { ' ' }));
                u.agregarSalto();
                u.agregarSalto();
                u.agregarSalto();
                u.alineadoCentro();
                u.escribirTextoSinSalto(txt("claveAccesoOv"));
                u.agregarSalto();
                u.agregarSalto();
                // The configured footer text is wrapped the same way. Then the paper is fed and
                // cut and the job is closed, which ends this copy.
                u.escribirTexto(WW.StringUtility.WordWrap(imp.observacion, imp.caracteresTicket, new char[] { ' ' }));
                u.agregarSalto();
                u.feedFinal();
                u.cortar();
                u.ClosePrint();
            }
        }
    }
}

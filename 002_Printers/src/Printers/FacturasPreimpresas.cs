/*
 * Prints a receipt onto a preprinted invoice form from an order JObject passed to the constructor.
 * A single Utils writer is used. The optional logo goes out as its own PrintDocument job; then the
 * ticket printer is opened and a configured number of blank lines is written at the top. Business
 * data, customer, items, totals, payments and footer follow. No loop repeats the receipt here: the
 * copy count is passed to abrirImpresora and to ClosePrint2 at the end.
 */
using System;
using System.Drawing.Printing;
using System.Windows.Forms;
using RestSharp;
using Utils;
using Newtonsoft.Json.Linq;
using Configuracion;
using WW;

namespace Printers
{
    class FacturasPreimpresas
    {
        /// <summary>
        /// Set once by the constructor; txt reads from it.
        /// </summary>
        private JObject ord { get; set; }

        public FacturasPreimpresas(JObject _ord)
        {
            ord = _ord;
        }

        /// <summary>
        /// Absent keys give empty strings, which the checks on optional fields compare against.
        /// </summary>
        public string txt(string dato)
        {
            return Convert.ToString(ord[dato]);
        }
        public void imprimir(String programa, ImpresoraTicket imp)
        {
            Utils.Utils u = new Utils.Utils();
            if (imp.imprimirLogo)
            {
                //IMPRIME LOGO
                PrintDocument pdLogoNegocio = new PrintDocument();
                PrinterSettings settingsLogoNegocio = new PrinterSettings();
                settingsLogoNegocio.PrinterName = imp.nombreImpresora;
                pdLogoNegocio.PrinterSettings = settingsLogoNegocio;
                pdLogoNegocio.PrintPage += new PrintPageEventHandler(u.imprimirLogoNegocio);
                pdLogoNegocio.Print();
                //FIN IMPRIME LOGO
            }
            //IMPRIME TICKET
            u.abrirImpresora(imp.nombreImpresora, imp.caracteresTicket, imp.copiasTicket, imp.alturaTicket, imp.fuenteTicket, imp.interlineado, imp.numeroLineasTicket);
            u.alineadoIzquierda();
            u.agregarSalto();
            // Writes lineasEnBlancoTicket single-space lines, so 5 gives five lines before any
            // data and zero or a negative value gives none.
            for (int i = 0; i < imp.lineasEnBlancoTicket; i++)
            {
                u.agregarTexto(" ");
            }
            // Business lines are centred one at a time. Unlike the electronic receipt, no regimen
            // or withholding lines are printed.
            if (imp.imprimirDatosNegocio)
            {
                u.alineadoCentroForce(txt("razonSociallEm"));
                u.agregarSalto();
                if (!txt("nombreComercialEm").Equals(""))
                {
                    u.alineadoCentroForce(txt("nombreComercialEm"));
                    u.agregarSalto();
                }
                u.alineadoCentroForce("RUC: " + txt("rucEm"));
                u.agregarSalto();
                bool obligadoContabilidad = false;
                Boolean.TryParse(txt("obligadoLlevarContabilidadEm"), out obligadoContabilidad);
                if (obligadoContabilidad)
                {
                    u.alineadoCentroForce("Obligado a llevar Contabilidad");
                }
                u.alineadoCentroForce("Dirección: " + txt("direccionEm"));
                if (!txt("direccionSucursalEm").Equals("S/N"))
                {
                    u.alineadoCentroForce("Sucursal: " + txt("direccionSucursalEm"));
                }
                if (!txt("telefonoEm").Equals(""))
                {
                    u.alineadoCentroForce("Teléfono: " + txt("telefonoEm"));
                }
                if (!txt("correoEm").Equals(""))
                {
                    u.alineadoCentroForce("Correo: " + txt("correoEm"));
                }
                u.agregarSalto();
            }

            if (programa.Equals("RESTAURANTES"))
            {
                u.LineasIgualTexto(" PEDIDO " + txt("numPedidoRest") + " ");
            }
            u.alineadoIzquierda();
            u.escribirTextoSinSalto("Transacción Nº: ");
            u.escribirTextoSinSalto(txt("numeroDocumentoOv"));
            u.agregarSalto();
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
            // The name width caracteresTicket - 9 leaves room for the nine characters of "Cliente:
            // " on the same line.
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

            u.alineadoIzquierdaForce("Dirección: " + txt("direccionFacturacionCl"));
            u.escribirTextoSinSalto("Cant Descripción");
            // "Cant Descripción" and "P.U. Total" take 16 and 10 columns, so caracteresTicket - 26
            // is the gap between them. An exception from that padding is swallowed so the header
            // still prints.
            try
            {
                u.agregarCaracteres(imp.caracteresTicket - 26, "");
            }
            catch
            {

            }
            u.escribirTextoSinSalto("P.U. Total");
            u.agregarSalto();

            u.LineasGuion();

            // Each item goes through lineaVenta and is written as a single line under the dashed
            // separator.
            foreach (JObject item in ord["listaDetalleOrdenVenta"])
            {
                u.agregarTextoUnaLinea(u.lineaVenta(
                    Convert.ToString(item["cantidadDet"]),
                    Convert.ToString(item["descripcionDet"]),
                    Convert.ToString(item["precioUnitarioDet"]),
                    Convert.ToString(item["precioTotalDet"]),
                    item["detalleImpuesto"],
                    imp.caracteresTicket
                    ));

            }
            u.LineasIgual();

            // Every totals field is parsed with decimal.Parse and no fallback, so it must be
            // present and numeric. Amounts are right-aligned in 10 characters with two decimals.
            if (decimal.Parse(txt("descuentoOv")) > 0)
            {
                u.alineadoDerechaForce("Descuentos:" + u.retornarCaracteresDerecha(10, decimal.Parse(txt("descuentoOv")).ToString("0.00")));
            }
            u.alineadoDerechaForce("Subtotal:" + u.retornarCaracteresDerecha(10, decimal.Parse(txt("subTotalOv")).ToString("0.00")));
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
                u.alineadoDerechaForce("Propina:" + u.retornarCaracteresDerecha(10, decimal.Parse(txt("propinaRest")).ToString("0.00")));
            }
            u.alineadoDerechaForce("Total:" + u.retornarCaracteresDerecha(10, decimal.Parse(txt("totalPagarOv")).ToString("0.00")));
            u.alineadoDerechaForce("Entrega:" + u.retornarCaracteresDerecha(10, decimal.Parse(txt("totalEntregaOv")).ToString("0.00")));
            string cadena = "";
            // The printed difference keeps its sign, so a debt of 3.2 shows as Deuda: -3.20 and
            // change shows as a positive amount.
            if (decimal.Parse(txt("totalDiferenciaOv")) < 0)
            {
                cadena = "Deuda:";
            }
            else
            {
                cadena = "Cambio:";
            }
            u.alineadoDerechaForce(cadena + u.retornarCaracteresDerecha(10, decimal.Parse(txt("totalDiferenciaOv")).ToString("0.00")));
            u.agregarSalto();
            // Alignment is set to centre for each payment line and back to left after it, so the
            // text after the loop stays left-aligned.
            foreach (JObject item in ord["listaFormaPago"])
            {
                u.alineadoCentro();
                u.escribirTextoSinSalto("Pago en " + item["nombreFp"].ToString() + "= " + decimal.Parse(item["valorFp"].ToString()).ToString("0.00"));
                u.agregarSalto();
                u.alineadoIzquierda();
            }

            u.agregarSalto();
            if (!txt("observacionOv").Equals(""))
            {
                u.agregarTexto("Observaciones:");
                u.agregarTexto(txt("observacionOv"));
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
            // The configured footer is written without wrapping. Then the paper is fed and cut,
            // and the job is closed with the copy count.
            u.escribirTexto(imp.observacion);
            u.feedFinal();
            u.cortar();
            u.alineadoIzquierda();
            u.ClosePrint2(imp.copiasTicket);
            //FIN IMPRIME TICKET
        }
    }
}

/*
 * Prints an order ticket for a print area from a JSON order, repeating the full ticket once per
 * configured copy. Each copy gets a fresh Utils writer and, when enabled, a logo printed first
 * through System.Drawing.Printing. The ticket shows a bold header with the order number and area,
 * then the server, an optional zone and table, the date and one line per item with its note. It
 * closes with the order's notes and type, then the printer note, two beeps, a feed, a cut and
 * ClosePrint.
 */
using Configuracion;
using System;
using System.Drawing.Printing;
using Utils;
using Newtonsoft.Json.Linq;

namespace Printers
{
    class Comandas
    {
        /// <summary>
        /// Holds the order data, set once in the constructor and read by txt and the item loop.
        /// </summary>
        JObject ord { get; set; }
        public Comandas(JObject _ord)
        {
            ord = _ord;
        }

        /// <summary>
        /// A missing key comes back as an empty string. The zone, table and item-note checks below
        /// rely on this to skip those lines.
        /// </summary>
        public String txt(String dato)
        {
            return Convert.ToString(ord[dato]);
        }

        public void imprimir(ImpresoraTicket imp, String lugar)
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

                u.abrirImpresora(imp.nombreImpresora, imp.caracteresTicket,imp.copiasTicket,imp.alturaTicket, imp.fuenteTicket, imp.interlineado, imp.numeroLineasTicket);
                u.agregarSalto();
                u.alineadoCentro();
                u.negritaOn();
                u.setFontA();
                u.agregarSalto();
                u.agregarSalto();
                u.agregarTexto(".");

                u.agregarTexto("PEDIDO " + txt("numeroPed"));
                // Prints the area name with numeroCom in parentheses. An area of BAR and numeroCom
                // 3 gives "BAR (3)".
                u.agregarTexto(txt("areaImpresionPed") + " (" + txt("numeroCom") + ")");
                u.agregarSalto();
                u.agregarSalto();
                u.configuracionIncial(imp.fuenteTicket, imp.interlineado);
                u.agregarSalto();
                u.alineadoIzquierda();
                u.negritaOff();
                u.negritaOn();
                u.escribirTextoSinSalto("Atendido por: ");
                u.negritaOff();
                u.escribirTextoSinSalto(txt("usuarioAtencionPed"));
                u.agregarSalto();
                // Prints the zone and table lines only when their fields are non-empty.
                if (!txt("zonaPed").Equals(""))
                {
                    u.agregarTexto("Zona: " + txt("zonaPed"));
                }
                if (!txt("numeroMesaPed").Equals(""))
                {
                    u.agregarTexto("Mesa: " + txt("numeroMesaPed"));
                }
                u.negritaOn();
                u.escribirTextoSinSalto("Fecha y hora: ");
                u.negritaOff();
                u.escribirTextoSinSalto(txt("fechaPed"));
                u.agregarSalto();
                u.agregarSalto();
                u.escribirTextoSinSalto("Cant   Descripción");
                u.agregarSalto();
                u.LineasIgual();
                u.agregarSalto();
                // detallePed must be present and contain only objects. Each row puts signoPro
                // directly before the quantity, then the description, then the note in parentheses
                // when it is non-empty, as in "+2 Pizza ( sin cebolla )". Two line breaks follow
                // every item.
                foreach (JObject item in ord["detallePed"])
                {
                    u.escribirTextoSinSalto(Convert.ToString(item["signoPro"])+Convert.ToString(item["cantidadPro"]) + " " + Convert.ToString(item["descripcionPro"]));
                    if (!Convert.ToString(item["observacionPro"]).Equals(""))
                    {
                        u.escribirTextoSinSalto(" ( " + Convert.ToString(item["observacionPro"]) + " )");
                    }
                    u.agregarSalto();
                    u.agregarSalto();
                }
                u.LineasIgual();
                u.alineadoIzquierda();
                u.agregarTexto("OBSERVACIONES:");
                u.agregarTexto(txt("observacionPed"));
                u.agregarSalto();
                u.negritaOn();
                u.agregarTexto(txt("tipoPed"));
                u.negritaOff();
                u.agregarSalto();
                // Prints the printer-level note from imp after the order data on every copy.
                u.escribirTexto(imp.observacion);
                u.beep1();
                u.beep2();
                u.feedFinal();
                u.cortar();
                u.ClosePrint();
            }
        }
    }
}

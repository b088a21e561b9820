/*
 * Prints a cash-register closing ticket from a JSON object. The constructor stores the object, txt
 * reads single fields as text, and imprimir writes the ticket once per configured copy. Each copy
 * creates its own Utils writer and, when enabled, prints the business logo first as a separate
 * PrintDocument. It then calls abrirImpresora and writes the header, the cashier and date data,
 * the income and expense tables and the reconciliation block. Every copy ends with feedFinal,
 * cortar and ClosePrint, so that copy's writer is closed before the next copy begins.
 */
using Configuracion;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing.Printing;
using Utils;

namespace Printers
{
    class CierresCajas
    {
        /// <summary>
        /// Holds the closing data, set once in the constructor. Every field and both lists are read
        /// from here.
        /// </summary>
        JObject ord { get; set; }
        public CierresCajas(JObject _ord) {
            ord = _ord;
        }

        /// <summary>
        /// Returns the field as text. An absent key gives a null token, which Convert.ToString
        /// turns into an empty string. The blank checks below therefore treat missing and empty
        /// fields alike, but Decimal.Parse throws FormatException on such a value.
        /// </summary>
        public String txt(String dato) {
            return Convert.ToString(ord[dato]);
        }

        public void imprimir(String programa,ImpresoraTicket imp)
        {

            // Rebuilds the whole ticket for each copy, so a copiasTicket of zero or less prints
            // nothing.
            for (int i = 0; i < imp.copiasTicket; i++)
            {
                Utils.Utils u = new Utils.Utils();
                if (imp.imprimirLogo)
                {
                    // Prints the logo through System.Drawing.Printing as its own document, using
                    // the handler of this copy's Utils instance, before abrirImpresora is called
                    // for the text.
                    PrintDocument pd = new PrintDocument();
                    PrinterSettings ps = new PrinterSettings();
                    ps.PrinterName = imp.nombreImpresora;
                    pd.PrinterSettings = ps;
                    pd.PrintPage += new PrintPageEventHandler(u.imprimirLogoNegocio);
                    pd.Print();
                }
                u.abrirImpresora(imp.nombreImpresora, imp.caracteresTicket,imp.copiasTicket, imp.alturaTicket,imp.fuenteTicket,imp.interlineado,imp.numeroLineasTicket);
                // Adds two blank lines to separate the logo from the text, but only when a logo
                // was printed.
                if (imp.imprimirLogo)
                {
                    u.agregarSalto();
                    u.agregarSalto();
                }
                u.alineadoCentro();
                u.setFontA();
                u.agregarTexto("Cierre de Caja");
                u.escribirTextoSinSalto("Nº: " + txt("numeroSec"));
                u.configuracionIncial(imp.fuenteTicket, imp.interlineado);
                u.agregarSalto();
                u.agregarSalto();
                u.negritaOff();
                u.escribirTextoSinSalto(txt("razonSocialEmp"));
                u.agregarSalto();
                // Skips the trade-name line when that field is empty or missing.
                if (!txt("nombreComercialEmp").Equals(""))
                {
                    u.escribirTextoSinSalto(txt("nombreComercialEmp"));
                    u.agregarSalto();
                }
                u.escribirTextoSinSalto("RUC: " + txt("rucEmp"));
                u.agregarSalto();
                u.agregarTexto("Dirección: " + txt("direccionSuc"));
                u.agregarSalto();
                u.alineadoIzquierda();
                u.escribirTextoSinSalto("CAJA: " + txt("nombreCaj"));
                u.agregarSalto();
                u.escribirTextoSinSalto("Responsable: ");
                u.escribirTextoSinSalto(txt("responsableCaj"));
                u.agregarSalto();
                u.escribirTextoSinSalto("Fecha Apertura: ");
                u.escribirTextoSinSalto(txt("fechaApertura"));
                u.agregarSalto();
                u.escribirTextoSinSalto("Fecha Cierre: ");
                u.escribirTextoSinSalto(txt("fechaCierre"));
                u.agregarSalto();
                u.escribirTextoSinSalto("Nº Ventas Realizadas: ");
                u.escribirTextoSinSalto(txt("totalVentasRealizadas"));
                u.agregarSalto();
                u.escribirTextoSinSalto("Nº Ventas Anuladas: ");
                u.escribirTextoSinSalto(txt("totalVentasAnuladas"));
                u.agregarSalto();
                u.escribirTextoSinSalto("Valor de Apertura: ");
                u.escribirTextoSinSalto(txt("totalApertura"));
                u.agregarSalto();
                u.agregarSalto();
                u.escribirTextoSinSalto("Detalle de Ingresos:");
                u.agregarSalto();
                u.LineasIgual();
                u.escribirTextoSinSalto("Cant  F. Pago");
                // "Cant  F. Pago" is 13 characters and "Total" is 5, so the padding is the ticket
                // width minus 18. On a 40-character ticket that gives 22.
                u.agregarCaracteres(imp.caracteresTicket - 18,"");
                u.escribirTextoSinSalto("Total");
                u.agregarSalto();
                u.LineasIgual();
                // Both lists must exist and contain only objects. A missing key makes foreach fail
                // on a null token, and any non-object element fails the JObject cast. lineaCierre
                // lays out each row to the ticket width.
                foreach (JObject item in ord["listaIngresos"])
                {
                    u.agregarTexto(u.lineaCierre(Convert.ToString(item["cantidad"]), Convert.ToString(item["formaPago"]), Convert.ToString(item["total"]),imp.caracteresTicket));
                }
                u.LineasIgual();
                u.agregarSalto();
                u.escribirTextoSinSalto("Detalle de Egresos:");
                u.agregarSalto();
                u.LineasIgual();
                u.escribirTextoSinSalto("Cant  F. Pago");
                u.agregarCaracteres(imp.caracteresTicket - 18, "");
                u.escribirTextoSinSalto("Total");
                u.agregarSalto();
                u.LineasIgual();
                foreach (JObject item in ord["listaEgresos"])
                {
                    u.agregarTexto(u.lineaCierre(Convert.ToString(item["cantidad"]), Convert.ToString(item["formaPago"]), Convert.ToString(item["total"]), imp.caracteresTicket));
                }
                u.LineasIgual();

                u.alineadoDerecha();
                // totalSobranteFaltante is counted cash minus system cash, so the system figure is
                // rebuilt by subtracting it from totalContado. Counted 105.00 with 5.00 gives
                // 100.00, and counted 95.00 with -5.00 also gives 100.00.
                Decimal sobranteFaltante = Decimal.Parse(txt("totalSobranteFaltante"));
                Decimal sobranteFaltanteNegativo = sobranteFaltante * Decimal.MinusOne;
                Decimal totalEfectivoSistema = sobranteFaltanteNegativo + Decimal.Parse(txt("totalContado"));
                u.escribirTextoSinSalto("(+)Total Ingresos:");
                // Removes the opening amount from totalIgresos because the next line prints it on
                // its own. For example, 150.00 with an opening of 50.00 shows 100.00 and then
                // 50.00.
                Decimal totalIngresos = Decimal.Parse(txt("totalIgresos")) - Decimal.Parse(txt("totalApertura"));
                u.agregarCaracteresDerecha(10, totalIngresos.ToString("0.00"));
                u.agregarSalto();
                u.escribirTextoSinSalto("(+)Total Apertura:");
                u.agregarCaracteresDerecha(10, Decimal.Parse(txt("totalApertura")).ToString("0.00"));
                u.agregarSalto();
                u.escribirTextoSinSalto("(-)Total Egresos:");
                u.agregarCaracteresDerecha(10, Decimal.Parse(txt("totalEgresos")).ToString("0.00"));
                u.agregarSalto();
                u.escribirTextoSinSalto("(a)T. Efectivo Sistema:");
                u.agregarCaracteresDerecha(10, totalEfectivoSistema.ToString("0.00"));
                u.agregarSalto();
                u.escribirTextoSinSalto("(b)T. Efectivo Contado:");
                u.agregarCaracteresDerecha(10, Decimal.Parse(txt("totalContado")).ToString("0.00"));
                u.agregarSalto();
                u.agregarSalto();
                u.alineadoCentro();
                // This is an exact decimal comparison, so any nonzero difference, even 0.01, takes
                // the mismatch branch.
                if (sobranteFaltante == Decimal.Zero)
                {
                    u.escribirTextoSinSalto("El valor del Dinero en EFECTIVO DEL SISTEMA (a) es igual al valor del Dinero en EFECTIVO CONTADO (b)");
                    u.agregarSalto();
                }
                else {
                    u.escribirTextoSinSalto("El valor del Dinero en EFECTIVO DEL SISTEMA (a) NO es igual al valor del Dinero en EFECTIVO CONTADO (b)");
                    u.agregarSalto();
                    u.agregarSalto();
                    u.negritaOn();
                    // A positive value prints as SOBRANTE. A negative value prints as FALTANTE
                    // with its sign removed, so -3.50 prints as 3.50. This figure keeps the
                    // decimal's own scale rather than the "0.00" format used above.
                    if (sobranteFaltante > Decimal.Zero)
                    {
                        u.escribirTextoSinSalto("SOBRANTE: ");
                    }
                    else {
                        u.escribirTextoSinSalto("FALTANTE: ");
                        sobranteFaltante = sobranteFaltante * Decimal.MinusOne;
                    }
                    u.escribirTextoSinSalto(sobranteFaltante.ToString());
                    u.negritaOff();
                }


                u.agregarSalto();
                u.agregarSalto();
                u.agregarSalto();
                u.agregarSalto();
                u.escribirTextoSinSalto("_______________");
                u.agregarSalto();
                u.escribirTextoSinSalto(txt("responsableCaj"));
                // Feed, cut and close run once per copy, closing this copy's writer before the
                // loop creates the next one.
                u.feedFinal();
                u.cortar();
                u.ClosePrint();
            }
        }
    }
}

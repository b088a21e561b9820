/*
 * Runs each Printers document type against the stub web service and compares the text that reaches
 * the printer's .prn file, after Servicios.impreso strips the control codes. Most tests build one
 * printer with impresora, pass it both as the default and inside Dispositivos, and look for exact
 * 40-column lines in the output. The logo test also counts jobs in the CUPS queue through lpstat.
 * The comanda test checks that only the printer for the matching area gets any output.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Configuracion;
using Xunit;

namespace Printers.Tests
{
    //Cada trabajo de impresión, del web service de pruebas al archivo .prn de su impresora, con 40 columnas
    [Collection("Servicios")]
    public class TrabajosTests
    {
        private readonly Servicios s;

        public TrabajosTests(Servicios servicios)
        {
            s = servicios;
        }

        private Printers printers(ImpresoraTicket imp)
        {
            return new Printers(imp, s.ambiente, s.dispositivos(imp));
        }

        /// <summary>
        /// Right-aligns the text to the full 40 columns and adds its line breaks; "Total:
        /// 15.25" has 16 characters and gets 24 leading spaces.
        /// </summary>
        private static string derecha(string texto)
        {
            return "\n" + texto.PadLeft(40) + "\n";
        }

        [Fact]
        public void reciboImprimeDetalleTotalesYCambio()
        {
            printers(s.impresora("RECIBO", "RECIBO")).recibo("1", "RESTAURANTES", "/recibos/");

            string t = s.impreso("RECIBO");
            // The business header is centred: 24 characters with 8 spaces on each side make 40.
            Assert.Contains("\n        ALIMENTOS DEL VALLE S.A.        \n", t);
            Assert.Contains("\n============== PEDIDO 57 ===============\n", t);
            // The column header fills all 40 characters and is followed by a rule of 40 "=".
            Assert.Contains("\nCant Descripción              P.U. Total\n========================================\n", t);
            // With unit prices shown, the description is cut to fit on one line, as in
            // "Hamburguesa clásica", and the asterisk follows it.
            Assert.Contains("\n2    Hamburguesa clásica *    5.00 10.00\n1    Jugo de naranja          2.50  2.50\n", t);
            Assert.Contains(derecha("IVA 15%:      1.50"), t);
            Assert.Contains(derecha("10% Propina - TIP:      1.25"), t);
            Assert.Contains(derecha("Total:     15.25"), t);
            Assert.Contains(derecha("Cambio:      4.75"), t);
        }

        //El logo va por PrintDocument a la cola de CUPS que lleva el nombre de la impresora (stubs/cups)
        [Fact]
        public void reciboConLogoImprimeElLogoAntesDelTicket()
        {
            ImpresoraTicket imp = s.impresora("TICKET", "RECIBO");
            imp.imprimirLogo = true;
            // Counted before printing, so the check still holds if the queue already has jobs from
            // earlier runs.
            int antes = trabajosEnCups("TICKET");

            printers(imp).recibo("1", "RETAIL", "/recibos/");

            // Exactly one new job is expected for the logo, while the ticket text still goes to
            // the .prn file.
            Assert.Equal(antes + 1, trabajosEnCups("TICKET"));
            Assert.Contains(derecha("Total:     15.25"), s.impreso("TICKET"));
        }

        private static int trabajosEnCups(string cola)
        {
            // -W all lists jobs in every state, so finished jobs are counted too.
            Process lpstat = Process.Start(new ProcessStartInfo("lpstat", "-W all -o " + cola) { UseShellExecute = false, RedirectStandardOutput = true });
            string trabajos = lpstat.StandardOutput.ReadToEnd();
            lpstat.WaitForExit();
            // Each job line starts with the queue name and a dash, so ^ in Multiline mode counts
            // one match per job.
            return Regex.Matches(trabajos, "^" + cola + "-", RegexOptions.Multiline).Count;
        }

        [Fact]
        public void reciboSinImpuestosNiDatosDelNegocioMuestraPreciosConImpuesto()
        {
            ImpresoraTicket imp = s.impresora("RECIBO_SIN_IMPUESTOS", "RECIBO");
            imp.imprimirImpuetos = false;
            imp.imprimirDatosNegocio = false;
            printers(imp).recibo("1", "RETAIL", "/recibos/");

            string t = s.impreso("RECIBO_SIN_IMPUESTOS");
            // Without tax lines, prices include IVA: 5.00 × 1.15 = 5.75 and 2 × 5.75 = 11.50; the
            // full description takes one line and the prices move to the next.
            Assert.Contains("\n2    Hamburguesa clásica con papas     *\n                              5.75 11.50\n", t);
            Assert.DoesNotContain("ALIMENTOS DEL VALLE", t);
            Assert.DoesNotContain("IVA 15%", t);
            Assert.DoesNotContain("PEDIDO", t);
            Assert.Contains(derecha("Total:     15.25"), t);
        }

        [Fact]
        public void preticketImprimeDescuentoYTotalSinPago()
        {
            printers(s.impresora("PRETICKET", "PRETICKET")).preticket("1", "/pretickets/");

            string t = s.impreso("PRETICKET");
            Assert.Contains("\n=================SERVIR=================\n", t);
            Assert.Contains("\nNombre: --------------------------------\n", t);
            // The long description pushes the unit price and total onto their own line, with 3 ×
            // 1.50 = 4.50.
            Assert.Contains("\n3    Café americano                    *\n                              1.50  4.50\n", t);
            Assert.Contains(derecha("Descuentos:      0.50"), t);
            Assert.Contains(derecha("Total:      8.05"), t);
            Assert.DoesNotContain("Entrega", t);
        }

        [Fact]
        public void comandaVaALaImpresoraDeSuArea()
        {
            ImpresoraTicket cocina = s.impresora("COCINA", "COMANDA_COCINA");
            ImpresoraTicket barra = s.impresora("BARRA", "COMANDA_BARRA");
            // There is no default printer, so the comanda must pick from the list the printer
            // whose document matches its area.
            new Printers(null, s.ambiente, s.dispositivos(barra, cocina)).comanda("1", "/comandas/", "COMANDA");

            string t = s.impreso("COCINA");
            // The header shows the area and, in parentheses, its item count, which matches the two
            // items below.
            Assert.Contains("\nPEDIDO 58\nCOCINA (2)\n", t);
            Assert.Contains("\n+2 Locro de papa ( sin aguacate )\n\n+1 Seco de pollo\n", t);
            // The barra printer is expected to receive nothing.
            Assert.Equal("", s.impreso("BARRA"));
        }

        [Fact]
        public void facturaPreimpresaSaleEnCadaCopiaConSuDeuda()
        {
            ImpresoraTicket imp = s.impresora("PREIMPRESA", "FACTURA_PREIMPRESA");
            // Two copies, so the transaction number must appear exactly twice.
            imp.copiasTicket = 2;
            printers(imp).facturaPreimpresa("1", "RETAIL", "/facturasPreimpresas/");

            string t = s.impreso("PREIMPRESA");
            Assert.Equal(2, Regex.Matches(t, "Transacción Nº: 001-001-000004567").Count);
            Assert.Contains("\n10   Cemento 50 kg       *    8.20 82.00\n", t);
            Assert.Contains(derecha("Descuentos:      2.00"), t);
            Assert.Contains(derecha("Total:    121.90"), t);
            Assert.Contains(derecha("Deuda:    -21.90"), t);
        }

        [Fact]
        public void facturaElectronicaPartePalabrasDelMensajeDelSriAlAnchoDelTicket()
        {
            printers(s.impresora("ELECTRONICA", "FACTURA_ELECTRONICA")).facturaElectronica("1", "RESTAURANTES", "/facturasElectronicas/");

            string t = s.impreso("ELECTRONICA");
            Assert.Contains("\nContribuyente Régimen RIMPE\nAgente de Retención\nNº de Resolución: NAC-DNCRASC20-00000001\n", t);
            Assert.Contains(derecha("Deuda:      5.70"), t);
            // Lines break at word boundaries within 40 characters; "generado correctamente y ha
            // sido enviado" is exactly 40 characters long and stays whole.
            Assert.Contains("\nSu comprobante electrónico ha sido\ngenerado correctamente y ha sido enviado\nal correo: compras@andes.ec. Recuerde\n"
                + "que también puede consultar su\ncomprobante en el portal del SRI\nhttps://srienlinea.sri.gob.ec/ dentro de\n"
                + "las próximas 24 horas con la siguiente\nclave de acceso:\n", t);
            // The 49-digit access key stays on one line wider than 40, so it is not cut to the
            // ticket width.
            Assert.Contains("\n1012202601179001234500120010020000007891234567813\n", t);
        }

        [Fact]
        public void cotizacionDetalladaMuestraPreciosUnitarios()
        {
            printers(s.impresora("DETALLADA", "COTIZACION_DETALLADA")).cotizacionDetallada("1", "RETAIL", "/cotizaciones/");

            string t = s.impreso("DETALLADA");
            Assert.Contains("\nCant Descripción              P.U. Total\n", t);
            // 3 × 12.40 = 37.20; the detailed format shows the unit price, which the summary
            // format in the next test leaves out.
            Assert.Contains("\n3    Pintura látex blanca galón        *\n                             12.40 37.20\n", t);
            Assert.Contains(derecha("Total:     48.19"), t);
        }

        [Fact]
        public void cotizacionResumidaNoMuestraPreciosUnitarios()
        {
            printers(s.impresora("RESUMIDA", "COTIZACION_RESUMIDA")).cotizacionResumida("1", "RETAIL", "/cotizaciones/");

            string t = s.impreso("RESUMIDA");
            Assert.DoesNotContain("P.U.", t);
            Assert.DoesNotContain("12.40", t);
            // In the summary format, the line total goes on its own right-aligned line after the
            // description.
            Assert.Contains("\n3    Pintura látex blanca galón        *" + derecha("37.20"), t);
            Assert.Contains(derecha("Total:     48.19"), t);
        }

        [Fact]
        public void cierreCajaCalculaElEfectivoDelSistemaYElFaltante()
        {
            printers(s.impresora("CIERRE", "CIERRE_CAJA")).cierreCaja("1", "RETAIL", "/cierresCaja/");

            string t = s.impreso("CIERRE");
            Assert.Contains("\n20    EFECTIVO                     70.00\n3     TARJETA                      45.60\n", t);
            Assert.Contains("\n(+)Total Ingresos:     70.00\n", t);
            // The expected shortage below matches system cash minus counted cash, 100.00 − 97.50 =
            // 2.5, printed without a trailing zero.
            Assert.Contains("\n(a)T. Efectivo Sistema:    100.00\n(b)T. Efectivo Contado:     97.50\n", t);
            Assert.Contains("NO es igual", t);
            Assert.Contains("\nFALTANTE: 2.5", t);
        }

        [Fact]
        public void etiquetasSalenUnaPorItemConSuCantidad()
        {
            ImpresoraTicket imp = s.impresora("ZEBRA", "ETIQUETAS");
            printers(imp).imprimirEtiquetas("1", "/etiquetas/", "ZEBRA", s.ambiente, "RETAIL");

            string t = s.impreso("ZEBRA");
            // One ZPL ^XA…^XZ block per item, with ^PQ3 and ^PQ5 as the print quantities for each
            // item.
            Assert.Equal("^XA^FO20,20^A0N,25,25^FDCamiseta algodón^FS^FO20,50^BCN,50,Y,N,N^FD7861234500011^FS"
                + "^FO20,130^A0N,25,25^FD$10.00 (8.70 + IVA)^FS^FO20,160^A0N,20,20^FDROPA Andes T:M C:Azul 2026-12-10 11:20^FS^PQ3,0,1,Y^XZ"
                + "^XA^FO20,20^A0N,25,25^FDGorra bordada^FS^FO20,50^BCN,50,Y,N,N^FD7861234500028^FS"
                + "^FO20,130^A0N,25,25^FD$7.00 (6.09 + IVA)^FS^FO20,160^A0N,20,20^FDACCESORIOS Andes T:U C:Negro 2026-12-10 11:20^FS^PQ5,0,1,Y^XZ", t);
        }
    }
}

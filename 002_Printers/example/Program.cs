/*
 * Prints one document from the command line: args[0] names the document type and args[1] is passed
 * through as its data. Device settings are read from dispositivos.json beside the executable, and
 * a Printers.Printers object is built from them and their environment value. COMANDA is handled
 * first, without a printer lookup. Every other type needs buscarImpresora to return a
 * configuration. The type's Printers method is then called with a folder path, and labels also get
 * the printer name and environment.
 */
using System;
using System.IO;
using Configuracion;
using Newtonsoft.Json;

namespace Ejemplo
{
    //Imprime un documento del web service como lo pide el programa de escritorio:
    //mono EjemploImpresion.exe <documento> <dato>
    class Program
    {
        static void Main(string[] args)
        {
            string documento = args[0];
            string dato = args[1];
            // Program name passed to most document methods; the preticket and comanda calls do not
            // take it.
            string programa = "RESTAURANTES";
            Dispositivos dis = JsonConvert.DeserializeObject<Dispositivos>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dispositivos.json")));
            Printers.Printers printers = new Printers.Printers(null, dis.ambiente, dis);

            //La comanda busca la impresora del área que trae el pedido
            if (documento.Equals("COMANDA"))
            {
                printers.comanda(dato, "/comandas/", documento);
                return;
            }

            ImpresoraTicket imp = printers.buscarImpresora(documento);
            // An unconfigured document ends here with no output and no message.
            if (imp == null)
            {
                return;
            }
            // A type that buscarImpresora resolves but that has no case below prints nothing.
            switch (documento)
            {
                case "RECIBO":
                    printers.recibo(dato, programa, "/recibos/");
                    break;
                case "PRETICKET":
                    printers.preticket(dato, "/pretickets/");
                    break;
                case "FACTURA_PREIMPRESA":
                    printers.facturaPreimpresa(dato, programa, "/facturasPreimpresas/");
                    break;
                case "FACTURA_ELECTRONICA":
                    printers.facturaElectronica(dato, programa, "/facturasElectronicas/");
                    break;
                case "COTIZACION_DETALLADA":
                    printers.cotizacionDetallada(dato, programa, "/cotizaciones/");
                    break;
                case "COTIZACION_RESUMIDA":
                    printers.cotizacionResumida(dato, programa, "/cotizaciones/");
                    break;
                case "CIERRE_CAJA":
                    printers.cierreCaja(dato, programa, "/cierresCaja/");
                    break;
                case "ETIQUETAS":
                    printers.imprimirEtiquetas(dato, "/etiquetas/", imp.nombreImpresora, dis.ambiente, programa);
                    break;
            }
        }
    }
}

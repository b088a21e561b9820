/*
 * Prints each document type for a record id fetched from a web service. Every document method
 * follows the same path: consultarWebService builds the URL from the environment, the endpoint and
 * the id and returns the body, validarJson parses it, and a non-null result goes to the matching
 * document class together with impSeleccionada. comanda differs by choosing the printer from dis,
 * using the order's areaImpresionPed, before printing. Fetch and parse failures are reported on
 * the console and through AutoClosingMessageBox and end as null, so nothing is printed.
 */
using Configuracion;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Net;
using Utils;
using System.Windows.Forms;

namespace Printers
{
    public partial class Printers
    {
        /// <summary>
        /// These printer settings are passed to every document class. comanda and buscarImpresora
        /// replace them, and a failed lookup in comanda leaves this null for later calls on this
        /// instance.
        /// </summary>
        private ImpresoraTicket impSeleccionada { get; set; }
        /// <summary>
        /// Configured printers searched by buscarImpresora; it is null when the instance is built
        /// without it, which makes every lookup fail.
        /// </summary>
        private Dispositivos dis;
        /// <summary>
        /// The base of the service URL, or SHOWROOM to select the host built from programa.
        /// </summary>
        private string ambiente { get; set; }
        /// <summary>
        /// Set on a match and never cleared in this class, so once any lookup on this instance has
        /// matched, a later failed lookup shows no message.
        /// </summary>
        private bool impresoraEncontrada;

        /// <summary>
        /// Leaves every field at its default; imprimirEtiquetas reads none of these fields, since
        /// it takes the environment and printer name as arguments.
        /// </summary>
        public Printers()
        {

        }

        public Printers(ImpresoraTicket _impSeleccionada, string _ambiente)
        {
            impSeleccionada = _impSeleccionada;
            ambiente = _ambiente;
        }

        public Printers(ImpresoraTicket _impSeleccionada, string _ambiente, Dispositivos _dis)
        {
            this.impSeleccionada = _impSeleccionada;
            this.ambiente = _ambiente;
            this.dis = _dis;
        }



        public void recibo(string dato, string programa, string url)
        {
            // programa selects the SHOWROOM host and is also passed to Recibos. A null parse
            // result has already been reported by validarJson, so nothing more happens.
            string json = consultarWebService(dato, url, ambiente, programa);
            JObject o = validarJson(json);

            if (o != null)
            {
                Recibos recibos = new Recibos(o);
                recibos.imprimir(programa, impSeleccionada);
            }

        }

        public void preticket(string dato, string url)
        {
            // Pre-tickets always use RESTAURANTES as programa, which matters only for the SHOWROOM
            // host.
            string json = consultarWebService(dato, url, ambiente, "RESTAURANTES");
            JObject o = validarJson(json);

            if (o != null)
            {
                Pretickets preticket = new Pretickets(o);
                preticket.imprimir(impSeleccionada);
            }

        }


        public void comanda(string dato, string url, string comando)
        {
            string json = consultarWebService(dato, url, ambiente, "RESTAURANTES");
            JObject o = validarJson(json);

            if (o != null)
            {
                //Buscar el destino de la impresión

                string imprimirDestino = Convert.ToString(o["areaImpresionPed"]);
                // Only OTROS, BARRA and COCINA choose a printer; any other value keeps the current
                // impSeleccionada and printing continues. With comando IMPRESION_COMANDA and area
                // COCINA, the lookup name becomes COMANDA_COCINA after buscarImpresora strips the
                // prefix.
                switch (imprimirDestino)
                {
                    case "OTROS":
                        impSeleccionada = buscarImpresora(comando + "_OTROS");
                        break;

                    case "BARRA":
                        impSeleccionada = buscarImpresora(comando + "_BARRA");
                        break;

                    case "COCINA":
                        impSeleccionada = buscarImpresora(comando + "_COCINA");
                        break;
                }
                // Null means no configured printer matched, and the field itself is now null as
                // well.
                if(impSeleccionada == null)
                {
                    return;
                }

                Comandas comandas = new Comandas(o);
                comandas.imprimir(impSeleccionada, imprimirDestino);
            }

        }

        public void facturaPreimpresa(string dato, string programa, string url)
        {
            string json = consultarWebService(dato, url, ambiente, programa);
            JObject o = validarJson(json);

            if (o != null)
            {
                FacturasPreimpresas fac = new FacturasPreimpresas(o);
                fac.imprimir(programa, impSeleccionada);
            }

        }

        public void facturaElectronica(string dato, string programa, string url)
        {
            string json = consultarWebService(dato, url, ambiente, programa);
            JObject o = validarJson(json);

            if (o != null)
            {
                FacturasElectronicas fac = new FacturasElectronicas(o);
                fac.imprimir(programa, impSeleccionada);
            }
        }

        public void cotizacionDetallada(string dato, string programa, string url)
        {
            string json = consultarWebService(dato, url, ambiente, programa);
            JObject o = validarJson(json);

            if (o != null)
            {
                CotizacionesDetalladas cotizaciones = new CotizacionesDetalladas(o);
                cotizaciones.imprimir(programa, impSeleccionada);
            }

        }

        public void cotizacionResumida(string dato, string programa, string url)
        {
            string json = consultarWebService(dato, url, ambiente, programa);
            JObject o = validarJson(json);

            if (o != null)
            {
                CotizacionesResumidas cotizaciones = new CotizacionesResumidas(o);
                cotizaciones.imprimir(programa, impSeleccionada);
            }

        }

        public void cierreCaja(string dato, string programa, string url)
        {
            string json = consultarWebService(dato, url, ambiente, programa);
            JObject o = validarJson(json);

            if (o != null)
            {
                CierresCajas cierres = new CierresCajas(o);
                cierres.imprimir(programa, impSeleccionada);
            }

        }

        #region Utils

        /// <summary>
        /// Returns the parsed token as dynamic, so callers can assign it to JObject. Both a parse
        /// failure and a null body yield null after a message is shown.
        /// </summary>
        public dynamic validarJson(string json)
        {
            if (json != null)
            {
                try
                {
                    return JsonConvert.DeserializeObject(json);

                }
                catch(Exception ex)
                {
                    AutoClosingMessageBox.Show("Ha ocurrido un error al convertir la información recibida.", "", 2000, MessageBoxButtons.OK, DialogResult.None);
                    Console.WriteLine(ex.StackTrace);
                }
            }
            else
            {
                Console.WriteLine("Ha ocurrido un errror al Consultar Web Service en "+ambiente);
                AutoClosingMessageBox.Show("Ha ocurrido un errror al Consultar Web Service en " + ambiente + ".", "", 2000, MessageBoxButtons.OK, DialogResult.None);
            }
            return null;
        }

        public string consultarWebService(string dato, string url, string ambiente, string programa)
        {
            try
            {
                // dato must parse as a long and the id is appended after url, so ambiente A, url
                // /x/ and dato 0042 request A/x/42, with the leading zeros dropped.
                if (long.TryParse(dato, out long idlong))
                {
                    Console.WriteLine("CONSULTANDO WEB SERVICE");

                    string urlCompleta = ambiente + url + idlong.ToString();

                    string contenido = "";

                    if (ambiente == "SHOWROOM")
                    {
                        // SHOWROOM replaces ambiente entirely with a host built from programa and
                        // a fixed domain.
                        urlCompleta = "http://" + programa + ".vallario.com" + url + idlong.ToString();
                    }

                    // These are process-wide settings, applied before each request, that restrict
                    // outgoing connections to TLS 1.2.
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    Console.WriteLine(urlCompleta);

                    var client = new RestClient(urlCompleta);

                    var request = new RestRequest();
                    // The request is a plain GET. Only a transport error in ErrorException counts
                    // as failure; the HTTP status code is not checked, so an error page body is
                    // returned like data.
                    IRestResponse response = client.Execute(request);
                    contenido = response.Content;

                    Console.WriteLine("========== CONTENIDO ==========\n" + response.Content + "\n============================\n");
                    Console.WriteLine("========== ESTADO ==========\n" + response.ResponseStatus.ToString() + "\n============================\n");

                    

                    if (response.ErrorException != null)
                    {
                        Console.WriteLine("========== ERROR AL CONSULTAR ==========\n" + response.ErrorException.ToString() + "\n============================\n");
                        Console.WriteLine("========== MENSAJE DE ERROR ==========\n" + response.ErrorMessage + "\n============================\n");
                        return null;
                    }

                    // An empty body becomes null, so validarJson reports the failure instead of
                    // trying to parse it.
                    if (contenido.Equals(""))
                    {
                        return null;
                    }

                    Utils.Utils utils = new Utils.Utils();
                    // Non-empty content always passes through utils.formatoText before it is
                    // returned.
                    contenido = utils.formatoText(contenido);

                    return contenido;
                }
                else
                {
                    Console.WriteLine("Ha ocurrido un errror al Consultar Web Service en "+ambiente);
                    AutoClosingMessageBox.Show("Ha ocurrido un errror al Consultar Web Service en " + ambiente + ". " + url, "", 2000, MessageBoxButtons.OK, DialogResult.None);
                    return null;
                }

            }
            catch (Exception)
            {
                // Any exception inside the request path is reported the same way as a non-numeric
                // id and returns null.
                Console.WriteLine("Ha ocurrido un errror al Consultar Web Service en " + ambiente);
                AutoClosingMessageBox.Show("Ha ocurrido un errror al Consultar Web Service en " + ambiente + ". " + url, "", 2000, MessageBoxButtons.OK, DialogResult.None);
                return null;
            }

        }




        public ImpresoraTicket buscarImpresora(string documentoSolicitado)
        {
            // Removes IMPRESION_ wherever it occurs, then needs an exact, case-sensitive match on
            // nombreDocumento. The first match wins and also becomes impSeleccionada.
            documentoSolicitado = documentoSolicitado.Replace("IMPRESION_", "");
            // A null dis or a null printer list is treated as empty, so the lookup falls through
            // to the message and returns null.
            foreach (ImpresoraTicket imp in dis?.impresorasTicket ?? new List<ImpresoraTicket>())
            {
                if (imp.nombreDocumento.Equals(documentoSolicitado))
                {
                    impSeleccionada = imp;
                    impresoraEncontrada = true;
                    return imp;
                }
            }
            if (!impresoraEncontrada)
            {
                AutoClosingMessageBox.Show("No se ha configurado una impresora para imprimir "+documentoSolicitado+".", "", 2000, MessageBoxButtons.OK, DialogResult.None);
            }
            

            return null;
        }

        #endregion
    }
}

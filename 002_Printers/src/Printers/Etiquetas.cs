/*
 * Fills a label template carried in a JSON order with each detail item's values, and sends one
 * rendered template per item to a label printer opened by name. The parsed order is kept in ord so
 * that txt can read its top-level fields. The printer is opened before the loop writes to it and
 * closed after the last item.
 */
using System;
using System.Drawing.Printing;
using System.Windows.Forms;
using RestSharp;
using Newtonsoft.Json;
using Utils;
using WW;
using Newtonsoft.Json.Linq;

namespace Printers
{
    class Etiquetas
    {
        /// <summary>
        /// Holds the order parsed by the latest imprimirEtiquetas call, so txt only has data after
        /// parsing.
        /// </summary>
        private JObject ord { get; set; }

        /// <summary>
        /// A missing key gives a null token, and Convert.ToString turns that into an empty string.
        /// </summary>
        public string txt(string dato)
        {
            return Convert.ToString(ord[dato]);
        }
        public void imprimirEtiquetas(string json, string impNombre)
        {
            Utils.Utils u = new Utils.Utils();
            ord = JObject.Parse(json);
            Console.WriteLine(impNombre);
            u.abrirImpresoraEtiquetas(impNombre);
            string fecha = txt("fecha");
            string hora = txt("hora");
            string etiqueta = txt("etiqueta");
            string salida = "";
            foreach (JObject item in ord["listaDetalleEtiquetaWs"])
            {
                string descripcion = Convert.ToString(item["descripcion"]);
                string codigoBarra = Convert.ToString(item["codigoBarra"]);
                string precioSinImpuesto = "";
                // A missing or non-numeric price leaves its placeholder blank. A valid price is
                // fixed to two decimals, so 12.5 becomes 12.50.
                try
                {
                    precioSinImpuesto = decimal.Parse(Convert.ToString(item["precioSinImpuesto"])).ToString("0.00");
                }
                catch (Exception)
                {

                }
                string precioConImpuesto = "";
                try
                {
                    precioConImpuesto = decimal.Parse(Convert.ToString(item["precioConImpuesto"])).ToString("0.00");
                }
                catch (Exception)
                {

                }
                string nombreSeccion = Convert.ToString(item["nombreSeccion"]);
                string nombreMarca = Convert.ToString(item["nombreMarca"]);
                string talla = Convert.ToString(item["talla"]);
                string color = Convert.ToString(item["color"]);
                string cantidad = Convert.ToString(item["cantidad"]);
                // Each item starts again from the untouched template. Newlines are stripped after
                // the name and code go in, so breaks inside those two values are removed too,
                // while the later values keep theirs.
                salida = etiqueta.Replace("[[NOMBREDELPRODUCTO]]", descripcion);
                salida = salida.Replace("[[CODIGO]]", codigoBarra);
                salida = salida.Replace("\n", "");
                salida = salida.Replace("[[PT]]", precioConImpuesto);
                salida = salida.Replace("[[PS]]", precioSinImpuesto);
                salida = salida.Replace("[[SECCION]]", nombreSeccion);
                salida = salida.Replace("[[MARCA]]", nombreMarca);
                salida = salida.Replace("[[T]]", talla);
                salida = salida.Replace("[[C]]", color);
                salida = salida.Replace("[[FECHA]]", fecha);
                salida = salida.Replace("[[HORA]]", hora);
                // The template's ^PQ1,0, quantity field takes the item's cantidad, so a cantidad
                // of 3 gives ^PQ3,0,. A template without that exact text is sent unchanged.
                salida = salida.Replace("^PQ1,0,", "^PQ" + cantidad + ",0,");
                u.escribirTextoSinSalto(salida);
            }
            u.ClosePrint();
        }
    }
}

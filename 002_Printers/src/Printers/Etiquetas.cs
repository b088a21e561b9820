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
        private JObject ord { get; set; }

        public string txt(string dato)
        {
            string a = Convert.ToString(ord[dato]);
            return a;
        }
        public void imprimirEtiquetas(string json, string impNombre)
        {
            Utils.Utils u = new Utils.Utils();
            ord = JObject.Parse(json);
            Console.WriteLine(impNombre);
            u.abrirImpresoraEtiquetas(impNombre);
            string datos = txt("fecha");
            string hora = txt("hora");
            string etiqueta = txt("etiqueta");
            string salida = "";
            foreach (var item in ord["listaDetalleEtiquetaWs"])
            {
                JObject itemObject = (JObject)item;
                string descripcion = Convert.ToString(itemObject["descripcion"]);
                string codigoBarra = Convert.ToString(itemObject["codigoBarra"]);
                string precioSinImpuesto = "";
                try
                {
                    precioSinImpuesto = decimal.Parse(Convert.ToString(itemObject["precioSinImpuesto"])).ToString("0.00");
                }
                catch (Exception)
                {

                }
                string precioConImpuesto = "";
                try
                {
                    precioConImpuesto = decimal.Parse(Convert.ToString(itemObject["precioConImpuesto"])).ToString("0.00");
                }
                catch (Exception)
                {

                }
                string nombreSeccion = Convert.ToString(itemObject["nombreSeccion"]);
                string nombreMarca = Convert.ToString(itemObject["nombreMarca"]);
                string talla = Convert.ToString(itemObject["talla"]);
                string color = Convert.ToString(itemObject["color"]);
                string cantidad = Convert.ToString(itemObject["cantidad"]);
                salida = etiqueta.Replace("[[NOMBREDELPRODUCTO]]", descripcion);
                salida = salida.Replace("[[CODIGO]]", codigoBarra);
                salida = salida.Replace("\n", "");
                salida = salida.Replace("[[PT]]", precioConImpuesto);
                salida = salida.Replace("[[PS]]", precioSinImpuesto);
                salida = salida.Replace("[[SECCION]]", nombreSeccion);
                salida = salida.Replace("[[MARCA]]", nombreMarca);
                salida = salida.Replace("[[T]]", talla);
                salida = salida.Replace("[[C]]", color);
                salida = salida.Replace("[[FECHA]]", datos);
                salida = salida.Replace("[[HORA]]", hora);
                salida = salida.Replace("^PQ1,0,", "^PQ" + cantidad + ",0,");
                u.escribirTextoSinSalto(salida);
            }
            u.ClosePrint();
        }
    }
}

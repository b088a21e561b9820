/*
 * Fetches label data for the numeric id in dato through consultarWebService and passes the raw
 * JSON straight to Etiquetas for printer impNombre; any exception only writes a console message.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Printers
{
    public partial class Printers
    {
        public void imprimirEtiquetas(string dato, string url, string impNombre, string ambiente, string programa)
        {
            try
            {
                string json = consultarWebService(dato, url, ambiente, programa);
                Etiquetas eti = new Etiquetas();
                eti.imprimirEtiquetas(json, impNombre);
            }
            catch (Exception)
            {
                Console.WriteLine("Ha ocurrido un errror al imprimir las Etiquetas");
                return;
            }
        }
    }
}

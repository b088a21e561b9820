using System.Collections.Generic;

namespace WW
{
    public class StringUtility
    {
        //Parte el texto en líneas de hasta "width" caracteres, cortando en los caracteres de "splitOn"
        public static string WordWrap(string text, int width, char[] splitOn)
        {
            List<string> lineas = new List<string>();
            string linea = "";
            foreach (string palabra in text.Split(splitOn, System.StringSplitOptions.RemoveEmptyEntries))
            {
                string resto = linea.Length == 0 ? palabra : linea + " " + palabra;
                if (linea.Length > 0 && resto.Length > width)
                {
                    lineas.Add(linea);
                    resto = palabra;
                }
                //Una palabra más larga que la línea se corta
                while (resto.Length > width)
                {
                    lineas.Add(resto.Substring(0, width));
                    resto = resto.Substring(width);
                }
                linea = resto;
            }
            if (linea.Length > 0)
            {
                lineas.Add(linea);
            }
            return string.Join("\n", lineas);
        }
    }
}

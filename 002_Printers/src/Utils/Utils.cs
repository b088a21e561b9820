/*
 * Builds one raw print job in a memory buffer and sends it through the Windows spooler. Opening a
 * printer records its name and starts a fresh buffer. For tickets it also writes an ESC/POS reset,
 * code table 2, and the font and spacing settings. Command, text and detail-line methods only
 * append bytes, encoding text in code page 850 and padding or cutting it to the stored column
 * count. ClosePrint hands the whole buffer to winspool as one RAW document, and ClosePrint2
 * repeats that once per copy, so the buffer must be complete before either is called.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Utils
{
    //Arma un trabajo en bruto (ESC/POS para tickets, ZPL para etiquetas) y lo envía por el spooler de Windows
    public class Utils
    {
        /// <summary>
        /// Ansi entry points with ExactSpelling, so strings marshal as single-byte text, matching
        /// the LPStr fields of DOCINFOA.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool OpenPrinter(string nombre, out IntPtr impresora, IntPtr predeterminado);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool ClosePrinter(IntPtr impresora);

        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool StartDocPrinter(IntPtr impresora, int nivel, [In] DOCINFOA documento);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool EndDocPrinter(IntPtr impresora);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool StartPagePrinter(IntPtr impresora);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool EndPagePrinter(IntPtr impresora);

        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool WritePrinter(IntPtr impresora, byte[] datos, int cantidad, out int escritos);

        const byte ESC = 0x1B;
        const byte GS = 0x1D;
        const byte LF = 0x0A;

        //Página de códigos 850 (ESC t 2): tiene á é í ó ú ñ º
        static readonly Encoding codificacion = Encoding.GetEncoding(850);

        /// <summary>
        /// Holds the bytes of the current job. Each open replaces it, and ClosePrint sends it
        /// without clearing it, so every repeat sends the same bytes.
        /// </summary>
        private MemoryStream trabajo = new MemoryStream();
        private string nombreImpresora;
        /// <summary>
        /// Ticket width in columns, used by the padding, centring and full-width line methods.
        /// </summary>
        private int caracteres;
        /// <summary>
        /// Lines fed by feedFinal; it stays 0 until abrirImpresora sets it.
        /// </summary>
        private int numeroLineas;

        #region Trabajo

        /// <summary>
        /// abrirImpresoraEtiquetas runs first so the buffer is new before any byte is written. ESC
        /// @ clears earlier printer settings, so it must come before the font and spacing commands.
        /// </summary>
        public void abrirImpresora(string nombre, int caracteres, int copias, int altura, int fuente, int interlineado, int numeroLineas)
        {
            abrirImpresoraEtiquetas(nombre);
            this.caracteres = caracteres;
            this.numeroLineas = numeroLineas;
            comando(ESC, (byte)'@', ESC, (byte)'t', 2);
            configuracionIncial(fuente, interlineado);
        }

        /// <summary>
        /// Labels get only the name and an empty buffer with no ESC/POS prefix, so ZPL text written
        /// afterwards reaches the printer unchanged.
        /// </summary>
        public void abrirImpresoraEtiquetas(string nombre)
        {
            nombreImpresora = nombre;
            trabajo = new MemoryStream();
        }

        /// <summary>
        /// Sends the buffer as a document named "Ticket" with data type RAW, so the driver passes
        /// the bytes to the device without rendering them. Each step runs only when the one before
        /// succeeded, and what was started is ended in reverse order.
        /// </summary>
        public void ClosePrint()
        {
            DOCINFOA documento = new DOCINFOA();
            documento.pDocName = "Ticket";
            documento.pDataType = "RAW";
            // ToArray returns every byte written so far, whatever the stream position.
            byte[] datos = trabajo.ToArray();
            IntPtr impresora;
            if (OpenPrinter(nombreImpresora, out impresora, IntPtr.Zero))
            {
                if (StartDocPrinter(impresora, 1, documento))
                {
                    if (StartPagePrinter(impresora))
                    {
                        int escritos;
                        WritePrinter(impresora, datos, datos.Length, out escritos);
                        EndPagePrinter(impresora);
                    }
                    EndDocPrinter(impresora);
                }
                ClosePrinter(impresora);
            }
        }

        /// <summary>
        /// With copias 2 the same buffer goes out as two separate spool jobs; zero or a negative
        /// count sends nothing.
        /// </summary>
        public void ClosePrint2(int copias)
        {
            for (int i = 0; i < copias; i++)
            {
                ClosePrint();
            }
        }

        /// <summary>
        /// Lets callers list a command and its arguments inline: ESC, 'E', 1 appends the three
        /// bytes 1B 45 01.
        /// </summary>
        private void comando(params byte[] bytes)
        {
            trabajo.Write(bytes, 0, bytes.Length);
        }

        #endregion

        #region Comandos ESC/POS

        public void configuracionIncial(int fuente, int interlineado)
        {
            // ESC M n selects the font and ESC 3 n the line spacing. The casts keep only the low
            // byte, so values above 255 wrap.
            comando(ESC, (byte)'M', (byte)fuente, ESC, (byte)'3', (byte)interlineado);
        }

        public void setFontA()
        {
            comando(ESC, (byte)'M', 0);
        }

        public void negritaOn()
        {
            comando(ESC, (byte)'E', 1);
        }

        public void negritaOff()
        {
            comando(ESC, (byte)'E', 0);
        }

        /// <summary>
        /// GS ! 0x01 sets double height only; 0x00 returns to normal size, which also clears any
        /// double width.
        /// </summary>
        public void dobleAltoOnn()
        {
            comando(GS, (byte)'!', 0x01);
        }

        public void dobleAltoOf()
        {
            comando(GS, (byte)'!', 0x00);
        }

        public void alineadoIzquierda()
        {
            comando(ESC, (byte)'a', 0);
        }

        public void alineadoCentro()
        {
            comando(ESC, (byte)'a', 1);
        }

        public void alineadoDerecha()
        {
            comando(ESC, (byte)'a', 2);
        }

        public void feedFinal()
        {
            comando(ESC, (byte)'d', (byte)numeroLineas);
        }

        /// <summary>
        /// GS V 1 is a partial cut, so feedFinal should come first or the last lines stay inside
        /// the printer.
        /// </summary>
        public void cortar()
        {
            comando(GS, (byte)'V', 1);
        }

        //Un pitido y luego dos (ESC B n t)
        public void beep1()
        {
            comando(ESC, (byte)'B', 1, 3);
        }

        public void beep2()
        {
            comando(ESC, (byte)'B', 2, 3);
        }

        #endregion

        #region Texto

        public void agregarSalto()
        {
            comando(LF);
        }

        /// <summary>
        /// Characters missing from code page 850 are replaced by the encoder's fallback character
        /// rather than throwing.
        /// </summary>
        public void escribirTextoSinSalto(string texto)
        {
            byte[] bytes = codificacion.GetBytes(texto);
            trabajo.Write(bytes, 0, bytes.Length);
        }

        public void agregarTexto(string texto)
        {
            escribirTextoSinSalto(texto);
            agregarSalto();
        }

        public void escribirTexto(string texto)
        {
            agregarTexto(texto);
        }

        public void agregarObservacion(string texto)
        {
            agregarTexto(texto);
        }

        public void agregarTextoUnaLinea(string texto)
        {
            agregarTexto(texto);
        }

        public void agregarTextoDosLineas(string texto)
        {
            agregarTexto(texto);
        }

        public void agregarCaracteres(int numero, string texto)
        {
            escribirTextoSinSalto(retornarCaracteres(numero, texto));
        }

        public void agregarCaracteresDerecha(int numero, string texto)
        {
            escribirTextoSinSalto(retornarCaracteresDerecha(numero, texto));
        }

        //El texto cortado o completado con espacios hasta "numero" columnas
        private string retornarCaracteres(int numero, string texto)
        {
            // With numero 4, "Coca Cola" becomes "Coca" and "2" becomes "2" followed by three
            // spaces. A null texto throws.
            return texto.Length > numero ? texto.Substring(0, numero) : texto.PadRight(numero);
        }

        public string retornarCaracteresDerecha(int numero, string texto)
        {
            // Only pads: a text longer than numero is kept whole and pushes the following columns
            // to the right.
            return texto.PadLeft(numero);
        }

        public void alineadoIzquierdaForce(string texto)
        {
            agregarTexto(texto.PadRight(caracteres));
        }

        public void alineadoCentroForce(string texto)
        {
            // Left-padding to (caracteres + length) / 2 places the text in the middle. With 42
            // columns and "TOTAL" (5 characters), the left pad goes to 23, which is 18 spaces, and
            // the right pad then fills to 42.
            agregarTexto(texto.PadLeft((caracteres + texto.Length) / 2).PadRight(caracteres));
        }

        public void alineadoDerechaForce(string texto)
        {
            agregarTexto(texto.PadLeft(caracteres));
        }

        public void LineasIgual()
        {
            agregarTexto(new string('=', caracteres));
        }

        public void LineasGuion()
        {
            agregarTexto(new string('-', caracteres));
        }

        public void agregarLineaManualmente()
        {
            LineasGuion();
        }

        public void LineasIgualTexto(string texto)
        {
            // Same centring as alineadoCentroForce, filled with '=' on both sides instead of
            // spaces.
            agregarTexto(texto.PadLeft((caracteres + texto.Length) / 2, '=').PadRight(caracteres, '='));
        }

        public void LineaGuionTexto(string texto)
        {
            agregarTexto(texto.PadRight(caracteres, '-'));
        }

        #endregion

        #region Líneas de detalle

        //Bajo "Cant Descripción ... P.U. Total": el P.U. termina 6 columnas antes del final, el total al final
        public string lineaVenta(string cantidad, string descripcion, string precioUnitario, string total, JToken detalleImpuesto, int caracteres)
        {
            // With caracteres 42 the widths are 4 + 1 + 23 + 8 + 6 = 42, so the line fills the
            // ticket exactly unless a price is wider than its field.
            return retornarCaracteres(4, cantidad) + " " + retornarDescripcion(caracteres - 19, descripcion, detalleImpuesto)
                + retornarCaracteresDerecha(8, retornarValor(precioUnitario)) + retornarCaracteresDerecha(6, retornarValor(total));
        }

        public string lineaVentaDoble(string cantidad, string descripcion, string precioUnitario, string total, JToken detalleImpuesto, int caracteres)
        {
            // The first line is 4 + 1 + (caracteres - 5) wide, and the second puts the unit price
            // ending 6 columns from the edge, then the total in the last 6 columns.
            return retornarCaracteres(4, cantidad) + " " + retornarDescripcion(caracteres - 5, descripcion, detalleImpuesto) + "\n"
                + retornarCaracteresDerecha(caracteres - 6, retornarValor(precioUnitario)) + retornarCaracteresDerecha(6, retornarValor(total));
        }

        public string lineaVentaDobleResumida(string cantidad, string descripcion, string precioUnitario, string total, JToken detalleImpuesto, int caracteres)
        {
            // The second line carries only the total, right-aligned across the full width.
            return retornarCaracteres(4, cantidad) + " " + retornarDescripcion(caracteres - 5, descripcion, detalleImpuesto) + "\n"
                + retornarCaracteresDerecha(caracteres, retornarValor(total));
        }

        //Bajo "Cant  F. Pago ... Total"
        public string lineaCierre(string cantidad, string formaPago, string total, int caracteres)
        {
            // 4 + 2 + (caracteres - 16) + 10 equals caracteres; with 42 columns the payment form
            // gets 26 columns.
            return retornarCaracteres(4, cantidad) + "  " + retornarCaracteres(caracteres - 16, formaPago) + retornarCaracteresDerecha(10, retornarValor(total));
        }

        //La descripción en "numero" columnas, terminada con la marca del impuesto cuando el ítem la tiene
        private string retornarDescripcion(int numero, string descripcion, JToken detalleImpuesto)
        {
            // Convert.ToString turns a null token into an empty string, so items without tax keep
            // the full width. With a one-character mark and 23 columns, the description gets 22.
            string marca = Convert.ToString(detalleImpuesto);
            return retornarCaracteres(numero - marca.Length, descripcion) + marca;
        }

        private string retornarValor(string valor)
        {
            decimal numero;
            // Parses and formats with the current culture: "12.5" becomes "12.50" where the dot is
            // the decimal separator, and text that does not parse is returned unchanged.
            return decimal.TryParse(valor, out numero) ? numero.ToString("0.00") : valor;
        }

        #endregion

        /// <summary>
        /// Has the shape of a PrintPage handler and draws logo.png from the assembly's folder at
        /// the top-left of the page. Image.FromFile throws if the file is missing.
        /// </summary>
        public void imprimirLogoNegocio(object sender, PrintPageEventArgs e)
        {
            string ruta = Path.Combine(Path.GetDirectoryName(typeof(Utils).Assembly.Location), "logo.png");
            using (Image logo = Image.FromFile(ruta))
            {
                e.Graphics.DrawImage(logo, 0, 0);
            }
        }

        //La respuesta del web service sin espacios alrededor ni marca de orden de bytes
        public string formatoText(string texto)
        {
            // The BOM is removed only after the outer whitespace is trimmed, so any whitespace
            // that follows a BOM stays.
            return texto.Trim().TrimStart('\uFEFF');
        }
    }
}

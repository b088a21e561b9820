/*
 * Shared fixture for the Printers tests. It starts a loopback HTTP server that serves the stub web
 * service files and creates a temp folder, exposed through WINSPOOL_DIR, where printer output
 * lands. Tests use ambiente as the service base URL, build printers with impresora and
 * dispositivos, and read back each printer's output with impreso. Dispose stops the server and
 * deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Configuracion;

namespace Printers.Tests
{
    //Arranca el web service de pruebas (stubs/webservice) y lee lo que llega al spooler de pruebas (stubs/winspool)
    public class Servicios : IDisposable
    {
        public readonly string ambiente;
        private readonly string carpeta = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Process servidor;

        public Servicios()
        {
            string raiz = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test binaries' folder to the first ancestor that holds a stubs
            // folder, so the server finds its files wherever the build output sits.
            while (!Directory.Exists(Path.Combine(raiz, "stubs")))
            {
                raiz = Path.GetDirectoryName(raiz);
            }
            int puerto = puertoLibre();
            // python3's http.server serves the stubs/webservice files as static content, bound to
            // loopback only.
            servidor = Process.Start(new ProcessStartInfo("python3", "-m http.server " + puerto + " --bind 127.0.0.1 --directory " + Path.Combine(raiz, "stubs", "webservice")) { UseShellExecute = false });
            ambiente = "http://127.0.0.1:" + puerto;
            // Polls up to 100 × 100 ms = 10 s until a TCP connection succeeds, so no test calls
            // the service before it is listening.
            for (int i = 0; i < 100 && !escucha(puerto); i++)
            {
                Thread.Sleep(100);
            }
            Directory.CreateDirectory(carpeta);
            // Set for the whole process, so every printing call made by the tests sees the same
            // folder.
            Environment.SetEnvironmentVariable("WINSPOOL_DIR", carpeta);
        }

        public void Dispose()
        {
            servidor.Kill();
            Directory.Delete(carpeta, true);
        }

        public static int puertoLibre()
        {
            // Binding to port 0 lets the OS choose a free port, which is released before
            // returning, so the caller gets a number with nothing listening on it at that moment.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            return puerto;
        }

        private static bool escucha(int puerto)
        {
            try
            {
                // A successful connection means the server is listening; a refused one throws
                // SocketException and counts as not ready yet.
                new TcpClient("127.0.0.1", puerto).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        //Lo que recibió una impresora, sin los comandos ESC/POS
        public string impreso(string impresora)
        {
            // A printer that never received a job has no file and reads as "".
            string archivo = Path.Combine(carpeta, impresora + ".prn");
            if (!File.Exists(archivo))
            {
                return "";
            }
            string texto = Encoding.GetEncoding(850).GetString(File.ReadAllBytes(archivo));
            // Removes ESC @, ESC followed by one of t M 3 E a d and one byte, GS followed by ! or
            // V and one byte, and ESC B with two bytes; Singleline lets the dot match a newline
            // byte used as a parameter.
            return Regex.Replace(texto, "\u001B@|\u001B[tM3Ead].|\u001D[!V].|\u001BB..", "", RegexOptions.Singleline);
        }

        public ImpresoraTicket impresora(string nombre, string documento)
        {
            // Every printer is 40 characters wide and prints one copy, the width that
            // TrabajosTests builds its expected lines for.
            return new ImpresoraTicket
            {
                nombreImpresora = nombre,
                nombreDocumento = documento,
                observacion = "Gracias por su compra",
                caracteresTicket = 40,
                copiasTicket = 1,
                interlineado = 30,
                numeroLineasTicket = 4,
                imprimirDatosNegocio = true,
                imprimirImpuetos = true
            };
        }

        public Dispositivos dispositivos(params ImpresoraTicket[] impresoras)
        {
            return new Dispositivos { ambiente = ambiente, impresorasTicket = new List<ImpresoraTicket>(impresoras) };
        }
    }
}

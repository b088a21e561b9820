/*
 * Checks the failure paths of Printers: non-numeric data, a service that is down or answers with
 * something other than JSON, and a missing printer. Each test times the call and counts at least
 * 1900 ms, just under the box's 2 s, as proof that the message appeared. It then checks through
 * Servicios.impreso that nothing reached the printer.
 */
using System.Diagnostics;
using Configuracion;
using Xunit;

namespace Printers.Tests
{
    //Un error muestra un AutoClosingMessageBox, que se cierra solo a los 2 segundos, y no imprime nada
    [Collection("Servicios")]
    public class ErroresTests
    {
        private readonly Servicios s;

        public ErroresTests(Servicios servicios)
        {
            s = servicios;
        }

        //También con el constructor sin Dispositivos
        [Theory]
        [InlineData("uno", true, true)]
        [InlineData("1", false, true)]
        [InlineData("404", true, true)]
        [InlineData("uno", true, false)]
        [InlineData("1", false, false)]
        public void unDatoNoNumericoUnServicioCaidoOUnaRespuestaQueNoEsJsonMuestranElMensaje(string dato, bool servicioActivo, bool conDispositivos)
        {
            // When the service should be down, the test uses a port from puertoLibre, which has
            // nothing listening on it at that moment.
            string ambiente = servicioActivo ? s.ambiente : "http://127.0.0.1:" + Servicios.puertoLibre();
            // The ERROR_ prefix plus the data gives each row its own printer name and .prn file,
            // so one row cannot see another row's output.
            ImpresoraTicket imp = s.impresora("ERROR_" + dato, "RECIBO");
            Stopwatch reloj = Stopwatch.StartNew();

            Printers printers = conDispositivos ? new Printers(imp, ambiente, s.dispositivos(imp)) : new Printers(imp, ambiente);
            printers.recibo(dato, "RETAIL", "/recibos/");

            Assert.True(reloj.ElapsedMilliseconds >= 1900, "no se mostró el mensaje");
            Assert.Equal("", s.impreso("ERROR_" + dato));
        }

        [Fact]
        public void buscarImpresoraQuitaElPrefijoYSinImpresoraMuestraElMensaje()
        {
            ImpresoraTicket caja = s.impresora("CAJA", "RECIBO");
            // No default printer is given, so the match must come from the Dispositivos list:
            // "IMPRESION_RECIBO" is expected to find the printer whose document is RECIBO.
            Printers printers = new Printers(null, s.ambiente, s.dispositivos(caja));
            Assert.Same(caja, printers.buscarImpresora("IMPRESION_RECIBO"));

            // A new instance and a new Stopwatch, so only the failed lookup is timed.
            printers = new Printers(null, s.ambiente, s.dispositivos(caja));
            Stopwatch reloj = Stopwatch.StartNew();
            Assert.Null(printers.buscarImpresora("IMPRESION_FACTURA_ELECTRONICA"));
            Assert.True(reloj.ElapsedMilliseconds >= 1900, "no se mostró el mensaje");
        }

        //También con el constructor sin Dispositivos
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void comandaDeUnAreaSinImpresoraMuestraElMensajeYNoImprime(bool conDispositivos)
        {
            ImpresoraTicket barra = s.impresora("SOLO_BARRA", "COMANDA_BARRA");
            Stopwatch reloj = Stopwatch.StartNew();

            // In both setups the only printer serves COMANDA_BARRA, so the comanda's area has no
            // printer and SOLO_BARRA's output must stay empty.
            Printers printers = conDispositivos ? new Printers(null, s.ambiente, s.dispositivos(barra)) : new Printers(barra, s.ambiente);
            printers.comanda("1", "/comandas/", "COMANDA");

            Assert.True(reloj.ElapsedMilliseconds >= 1900, "no se mostró el mensaje");
            Assert.Equal("", s.impreso("SOLO_BARRA"));
        }
    }
}

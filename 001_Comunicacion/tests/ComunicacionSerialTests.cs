/*
 * Plays the scale on the far end of the socat pseudoterminal pair and checks how
 * ComunicacionSerial reads each scale type's frame. Each test gets its own temp folder, socat
 * process and open port from the constructor, and Dispose removes them, so tests share no serial
 * state. The helper leer runs one request: a background task waits for the program's command and
 * answers with a frame, then the test polls until the program publishes a result. The assertions
 * read resultadoActual, resultadoAnterior and tiempo, the count of equal readings in a row.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Utils;
using Xunit;

namespace Comunicacion.Tests
{
    //La prueba hace de balanza en el otro extremo de un par de pseudoterminales de socat
    public class ComunicacionSerialTests : IDisposable
    {
        private readonly string carpeta = Directory.CreateTempSubdirectory().FullName;
        private readonly Process socat;
        private readonly SerialPort balanza;

        public ComunicacionSerialTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test and undoes
            // the es-EC culture set further down; with it, the expected weights use a point, as in
            // "1.25".
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            // raw,echo=0 makes both ends pass bytes unchanged and never echo them back, so the
            // scale side reads only what the program writes.
            socat = Process.Start("socat", $"PTY,link={carpeta}/programa,raw,echo=0 PTY,link={carpeta}/balanza,raw,echo=0");
            // Waits at most 100 × 50 ms = 5 s for both links to appear; if they never do, the loop
            // just ends and the failure shows up when Open is called.
            for (int i = 0; i < 100 && !(File.Exists(carpeta + "/programa") && File.Exists(carpeta + "/balanza")); i++)
            {
                Thread.Sleep(50);
            }
            balanza = new SerialPort(carpeta + "/balanza", 9600);
            // A read that waits more than 3 s throws TimeoutException inside the scale task;
            // escala.Wait then throws instead of returning false, so the test fails either way.
            balanza.ReadTimeout = 3000;
            balanza.Open();
        }

        public void Dispose()
        {
            // The port is closed before socat is killed, and WaitForExit lets the process end
            // before the folder holding its links is deleted.
            balanza.Close();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(carpeta, true);
        }

        //Un pedido del programa: la balanza espera su comando y contesta con la trama
        private void leer(ComunicacionSerial programa, string pedido, string trama)
        {
            // The task starts before the program is asked to read, because the program writes its
            // command and then waits for the answer on the same line.
            Task escala = Task.Run(() =>
            {
                List<byte> recibido = new List<byte>();
                // Bytes pile up until their ASCII text ends with the command, so anything sent
                // earlier is skipped; for type 11 it stops only after the final "\n" of
                // "R45F04,00\n".
                while (!Encoding.ASCII.GetString(recibido.ToArray()).EndsWith(pedido))
                {
                    recibido.Add((byte)balanza.ReadByte());
                }
                balanza.Write(trama);
            });
            // Cleared so the polling loop below can tell when this request has produced a result.
            programa.resultadoActual = null;
            // Maps the type number to the program's reader method; a type with no case sends no
            // command, and the wait below then fails.
            switch (programa.tipoBalanza)
            {
                case 11:
                    programa.escucharPeso1();
                    break;
                case 2:
                    programa.escucharPeso2();
                    break;
                case 3:
                    programa.escucharPesoLetraP();
                    break;
                case 6:
                    programa.escucharPeso6();
                    break;
                case 4:
                    programa.escucharPeso0512();
                    break;
            }
            Assert.True(escala.Wait(5000), "la balanza no recibió el pedido");
            // Polls up to 100 × 50 ms = 5 s; if no result arrives, the loop just ends and the
            // caller's assertions report it.
            for (int i = 0; i < 100 && programa.resultadoActual == null; i++)
            {
                Thread.Sleep(50);
            }
            //resultadoActual llega antes que resultadoAnterior y tiempo
            Thread.Sleep(100);
        }

        private ComunicacionSerial abrir(int tipoBalanza)
        {
            ComunicacionSerial programa = new ComunicacionSerial(carpeta + "/programa", tipoBalanza);
            programa.configurarPuerto();
            return programa;
        }

        /// <summary>
        /// Each row gives a type, the command the scale waits for, the frame it answers with and
        /// the expected weight text; reading the same frame twice must move tiempo from 1 to 2.
        /// </summary>
        [Theory]
        [InlineData(2, "W", "\u000201.250\r", "1.25")]
        [InlineData(3, "P", "\u0002 12.40 lb\r", "12.40")]
        [InlineData(4, "\u0005\u0012", "\u0002S0512 ESTABLE003.500" + "                ", "3.50")]
        [InlineData(6, "\u0005\u0011", "\u0001\u0002S 07.250kg\u0003", "7.25")]
        [InlineData(11, "R45F04,00\n", "R45F04,00:W=2710.w=2.\r\n", "100.00")]
        public void cadaTipoLeeSuTramaYCuentaLasLecturasIguales(int tipoBalanza, string pedido, string trama, string peso)
        {
            ComunicacionSerial programa = abrir(tipoBalanza);

            leer(programa, pedido, trama);
            Assert.Equal(peso, programa.resultadoAnterior);
            Assert.Equal(1, programa.tiempo);

            leer(programa, pedido, trama);
            Assert.Equal(peso, programa.resultadoAnterior);
            Assert.Equal(2, programa.tiempo);
            programa.cerrarPuerto();
        }

        /// <summary>
        /// Each frame differs from the accepted one in the theory above: a comma instead of a
        /// point, kg instead of lb, no trailing spaces, the first two bytes swapped, or W=0.
        /// </summary>
        [Theory]
        [InlineData(2, "W", "\u000201,250\r")]
        [InlineData(3, "P", "\u0002 12.40 kg\r")]
        [InlineData(4, "\u0005\u0012", "\u0002S0512 ESTABLE003.500")]
        [InlineData(6, "\u0005\u0011", "\u0002\u0001S 07.250kg\u0003")]
        [InlineData(11, "R45F04,00\n", "R45F04,00:W=0.w=2.\r\n")]
        public void unaTramaQueElTipoNoLeeNoDaPeso(int tipoBalanza, string pedido, string trama)
        {
            ComunicacionSerial programa = abrir(tipoBalanza);

            leer(programa, pedido, trama);
            // A rejected frame is expected to set resultadoActual to "-1.00" and leave
            // resultadoAnterior empty, since no good weight came before it.
            Assert.Equal("-1.00", programa.resultadoActual);
            Assert.Equal("", programa.resultadoAnterior);
            programa.cerrarPuerto();
        }

        [Fact]
        public void lasTramasErroneasGuardanElUltimoPesoHastaLaOctava()
        {
            ComunicacionSerial programa = abrir(3);
            leer(programa, "P", "\u0002 12.40 lb\r");

            // Seven rejected frames in a row (i = 1 to 7) must each leave "12.40" in place.
            for (int i = 1; i < 8; i++)
            {
                leer(programa, "P", "\u0002 12.40 kg\r");
                Assert.Equal("12.40", programa.resultadoAnterior);
            }
            // The eighth rejected frame in a row is expected to replace the kept weight with "0".
            leer(programa, "P", "\u0002 12.40 kg\r");
            Assert.Equal("0", programa.resultadoAnterior);
            programa.cerrarPuerto();
        }

        [Fact]
        public void conComaDecimalElTipo11LeeLosDecimales()
        {
            // Set before the program is created, so it formats with a comma decimal separator; the
            // expected "1,25" depends on this.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("es-EC");
            ComunicacionSerial programa = abrir(11);

            leer(programa, "R45F04,00\n", "R45F04,00:W=4E2.w=3.\r\n");
            Assert.Equal("1,25", programa.resultadoAnterior);
            programa.cerrarPuerto();
        }

        /// <summary>
        /// A well-formed hex string gives back its text, while "5Z", which has a non-hex digit, is
        /// expected to give an empty string.
        /// </summary>
        [Theory]
        [InlineData("50657361646F", "Pesado")]
        [InlineData("5Z", "")]
        public void convertHexPasaDigitosHexadecimalesATexto(string hex, string texto)
        {
            Assert.Equal(texto, ComunicacionSerial.ConvertHex(hex));
        }
    }
}

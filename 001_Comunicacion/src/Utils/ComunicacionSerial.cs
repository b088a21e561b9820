/*
 * Reads weights from serial scales: configurarPuerto opens the port and subscribes
 * recibirRespuesta to DataReceived, and the escucharPeso methods then write a request. Each reply
 * is read in full and sent to an armarPeso builder picked by tipoBalanza. The builder cuts the
 * weight bytes out of the reply, or returns the two ASCII bytes "-1" as a failure marker.
 * validarResultado parses those bytes and updates resultadoActual, resultadoAnterior, tiempo and
 * error, which callers read as shared state. configurarPuerto must succeed before any write, or
 * puertoCom is still null.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Text;
using System.Linq;
using System.Globalization;

namespace Utils
{
    public class ComunicacionSerial
    {
        public string puerto { get; set; }
        private SerialPort puertoCom { get; set; }
        public string resultadoAnterior { get; set; }
        public string resultadoActual { get; set; }
        public bool estaEstable { get; set; }
        public int tipoBalanza { get; set; }
        /// <summary>
        /// Last weight bytes a builder accepted. The single-byte reply paths return this array as
        /// it is, so it stays null until a first valid reading.
        /// </summary>
        public byte[] _resultadoActual;
        public byte[] _resultadoAnterior;
        public int intentos { get; set; }
        /// <summary>
        /// Counts readings that came back as -1 while resultadoActual differed from
        /// resultadoAnterior, and validarResultado compares it with 8.
        /// </summary>
        public int error;
        /// <summary>
        /// ASCII codes used to test and build reply bytes: 32 is a space, 46 is '.', and 45 with 49
        /// spell the "-1" failure marker that validarResultado parses as -1.
        /// </summary>
        byte bdataEspacio = 32;
        byte bdataPunto = 46;
        byte bdataCero = 30;
        byte bdataMenos = 45;
        byte bdataUno = 49;
        byte bdata01 = 1;
        /// <summary>
        /// Starts at 1 and is set back to 1 whenever a new weight is accepted. pesoEstable adds one
        /// each time a builder passes it the array it has just stored.
        /// </summary>
        public int tiempo = 1;
        public ComunicacionSerial(string puerto, int tipoBalanza)
        {
            this.puerto = puerto;
            resultadoAnterior = "";
            this.tipoBalanza = tipoBalanza;
            this.intentos = 0;
        }
        public void configurarPuerto()
        {
            try
            {
                // Only these six tipoBalanza values create a port. Any other value leaves
                // puertoCom null, so the next line throws and the catch below only logs it.
                switch (tipoBalanza)
                {   
                    case 12:
                    case 11:
                    case 3:
                    case 4:
                    case 6:
                        // 9600 baud, 8 data bits, no parity, one stop bit.
                        puertoCom = new SerialPort(puerto, 9600, Parity.None, 8, StopBits.One);
                        break;
                    case 2:
                        // 9600 baud, 7 data bits, even parity, one stop bit.
                        puertoCom = new SerialPort(puerto, 9600, Parity.Even, 7, StopBits.One);
                        break;
                }
                puertoCom.Handshake = Handshake.None;
                // Replies are handled only through this event. The escucharPeso methods never read
                // the port themselves.
                puertoCom.DataReceived += new SerialDataReceivedEventHandler(recibirRespuesta);
                puertoCom.ReadTimeout = 500;
                puertoCom.WriteTimeout = 500;
                puertoCom.Open();
            }
            catch (System.Exception ex)
            {
                // Open failures are only logged and not rethrown, so the caller cannot tell
                // whether the port is usable.
                System.Console.WriteLine("Error al aperturar puerto COM: " + this.puerto + "\n" + ex);
            }


        }
        public void escucharPeso1()
        {
            //Algunas balanzas reciben y envian el peso con simbolo para finalizar entonces tengo que escribir en el puerto
            byte[] byteComando = HexStringToByteArray("52 34 35 46 30 34 2C 30 30 0A");
            // Sends the request bytes and then sleeps, so the reply has time to come in before the
            // caller goes on.
            puertoCom.Write(byteComando, 0, byteComando.Length);
            System.Threading.Thread.Sleep(200);
        }
        public void escucharPeso2()
        {
            // One-byte request. The reply is handled later in recibirRespuesta.
            byte[] byteComando = HexStringToByteArray("57");
            puertoCom.Write(byteComando, 0, byteComando.Length);
            System.Threading.Thread.Sleep(200);
        }
        public void escucharPesoLetraP()
        {
            byte[] byteComando = HexStringToByteArray("50");
            puertoCom.Write(byteComando, 0, byteComando.Length);
            System.Threading.Thread.Sleep(200);

        }
        public void escucharPeso6()//el motivo de los 2 write es el puerto abierto deja algo en el buffer y no se limpia el puerto entonces en el if while devuelve null
        {
            //Algunas balanzas reciben el 05 y envian el peso con simbolo 11h para finalizar entonces tengo que escribir en el puerto

            byte[] byteComando = HexStringToByteArray("05");
            // Two separate writes with pauses, as the comment above explains about data left in
            // the buffer. The second byte is sent 100 ms after the first.
            puertoCom.Write(byteComando, 0, byteComando.Length);
            System.Threading.Thread.Sleep(100);

            byteComando = HexStringToByteArray("11");
            puertoCom.Write(byteComando, 0, byteComando.Length);
            System.Threading.Thread.Sleep(100);
        }
        public void escucharPeso0512()
        {
            // Same two-step pattern as escucharPeso6 with a different second byte and 150 ms
            // pauses.
            byte[] byteComando = HexStringToByteArray("05");
            puertoCom.Write(byteComando, 0, byteComando.Length);
            System.Threading.Thread.Sleep(150);

            byteComando = HexStringToByteArray("12");
            puertoCom.Write(byteComando, 0, byteComando.Length);
            System.Threading.Thread.Sleep(150);
        }
        public void cerrarPuerto()
        {
            try
            {
                // Throws NullReferenceException if the port was never created. The catch logs it.
                puertoCom.Close();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Error al cerrar puerto COM: " + this.puerto + "\n" + ex);
            }
        }

        private delegate void SetDeleg(string respuesta);
        private void recibirRespuesta(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Waits 60 ms so the rest of a reply can reach the buffer. BytesToRead then covers
                // the whole message instead of its first bytes.
                Thread.Sleep(60);
                int bytesLeidos = puertoCom.BytesToRead;
                Byte[] byteRetorno = new byte[bytesLeidos];
                //aca el puerto COM recibe la respuesta
                puertoCom.Read(byteRetorno, 0, bytesLeidos);
                //aca nosotros armamos el resultado segun modulo

                var resultado = armarResultadoPeso(byteRetorno);

                // Any exception here, such as an index past a short reply or a null puertoCom,
                // ends up in the catch below and drops that reply.
                validarResultado(resultado);
            }
            catch (Exception)
            {
                System.Console.WriteLine("Finalizar recibir respuesta");
            }
        }
        private void validarResultado(byte[] byteResultadoParcial)
        {
            NumberFormatInfo nfi = new NumberFormatInfo()
            {
                NumberDecimalSeparator = ".",
                NumberGroupSeparator = ",",
            };

            // Convert Value to Double using the number format
            double resultado = 0;
            // The allowed styles don't include whitespace, hence the Trim. If parsing fails,
            // resultado stays 0 and is reported as "0.00".
            double.TryParse(Encoding.Default.GetString(byteResultadoParcial).Trim()
              , NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, nfi, out resultado);







            // Example: the bytes "12.345" parse to 12.345 and format as "12.35". With no format
            // provider given, the decimal separator comes from the current culture.
            resultadoActual = string.Format("{0:0.00}", resultado);

            // Nothing changes when the formatted value equals the previous one. This keeps
            // resultadoAnterior and tiempo steady while the scale repeats the same weight.
            if (resultadoActual != resultadoAnterior)
            {
                if (resultado != -1)
                {
                    resultadoAnterior = resultadoActual;
                    this.tiempo = 1;
                }
                else
                {
                    error++;
                    // Once eight failed readings have been counted, resultadoAnterior is forced to
                    // "0" and tiempo is reset.
                    if (error >= 8)
                    {
                        resultadoAnterior = "0";
                        this.tiempo = 1;
                    }
                }
                
            }



        }
        /// <summary>
        /// Maps each scale type to the parser for its reply layout. The default returns a single
        /// byte that is not an ASCII digit.
        /// </summary>
        private byte[] armarResultadoPeso(byte[] byteRespuestaRecibida)
        {
            switch (tipoBalanza)
            {
                case 12:
                case 11:
                return armarPeso1(byteRespuestaRecibida);
                case 2:
                    return armarPeso2(byteRespuestaRecibida);
                case 6:
                    return armarPeso6(byteRespuestaRecibida);
                case 3:
                    return armarPesoLetraP(byteRespuestaRecibida);
                case 4:
                    return armarPeso0512(byteRespuestaRecibida);
                default:
                    return new byte[] { bdataCero };
            }
        }

        public void pesoEstable(byte[] resultado)
        {
            // Equals on arrays compares references. The count therefore rises when the array
            // passed in is the same instance the builder has just put in _resultadoActual.
            if (resultado.Equals(new byte[] { bdataMenos, bdataUno }))
            {

            }
            else if (resultado.Equals(_resultadoActual))
            {
                tiempo += 1;
                System.Console.WriteLine(tiempo);
            }
        }

        private byte[] armarPeso1(byte[] byteRespuestaRecibida)
        {
            byte[] byteResultadoFinal;


            // doble chequeo pasar a hexa y pasar a strng
            var respuestaString = ByteArrayToHexString(byteRespuestaRecibida);
            respuestaString = respuestaString.Replace("-", string.Empty);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < respuestaString.Length; i += 2)
            {
                string HexValue = respuestaString.Substring(i, 2);
                sb.Append(Convert.ToChar(Convert.ToUInt32(HexValue, 16)));
            }
            // Keeps the text after the first ':' and splits it on '.' into key=value pieces. A
            // reply with no ':' throws here.
            string[] array = sb.ToString().Split(':')[1].Split('.');
            // Both values are hexadecimal, and Contains is case-sensitive, so "W=" is the raw
            // weight and "w=" is the number of decimals. Example: "W=4D2" and "w=2" give 1234,
            // which becomes 12.34.
            var resultado = Convert.ToInt32(array.FirstOrDefault(stringToCheck => stringToCheck.Contains("W=")).Replace("W=", ""), 16);
            int numeroDecimales = Convert.ToInt32(array.FirstOrDefault(stringToCheck => stringToCheck.Contains("w=")).Replace("w=", ""), 16);

            double final = 0;

            // Only 1, 2 or 3 decimals are scaled. Any other count leaves final at 0, which the
            // test below turns into the "-1" marker.
            switch (numeroDecimales)
            {
                case 1:
                    final= resultado / 10d;
                    break;
                case 2:
                    final= resultado / 100d;
                    break;
                case 3:
                    final= resultado / 1000d;
                    break;
            }

            if(final > 0)
            {
                // InvariantCulture writes '.' as the separator, which matches the format
                // validarResultado parses with.
                byteResultadoFinal = System.Text.Encoding.ASCII.GetBytes(final.ToString(CultureInfo.InvariantCulture));
                _resultadoActual = byteResultadoFinal;
            }
            else
            {
                byteResultadoFinal = new byte[] { bdataMenos, bdataUno };
            }
            
            pesoEstable(byteResultadoFinal);

            return byteResultadoFinal;
        }
        private byte[] armarPeso0512(byte[] byteRespuestaRecibida)
        {
            byte[] byteResultadoFinal = new byte[] { bdataMenos, bdataUno };
            Console.WriteLine(byteRespuestaRecibida.Length);
            try
            {
                // Only a 37-byte reply is accepted. The weight is the seven bytes at positions 14
                // to 20, and any other length keeps the "-1" marker.
                if (byteRespuestaRecibida.Length == 37)
                {
                    byteResultadoFinal = new byte[] {
                    byteRespuestaRecibida[14],byteRespuestaRecibida[15],
                    byteRespuestaRecibida[16],byteRespuestaRecibida[17],
                    byteRespuestaRecibida[18],byteRespuestaRecibida[19],
                    byteRespuestaRecibida[20]
                    };
                    _resultadoActual = byteResultadoFinal;
                }
            }
            catch
            {
                byteResultadoFinal = new byte[] { bdataMenos, bdataUno };
            }
            pesoEstable(byteResultadoFinal);


            return byteResultadoFinal;
        }
        private byte[] armarPeso2(byte[] byteRespuestaRecibida)
        {
            byte[] byteResultadoFinal;
            int numeroByte = 0;
            int posicionPunto = 0;
            // Finds the first '.' in the reply. If there is none, posicionPunto stays 0.
            foreach (var byteInArray in byteRespuestaRecibida)
            {
                if (byteInArray == bdataPunto)
                {
                    posicionPunto = numeroByte;
                    break;
                }
                numeroByte += 1;
            }
            try
            {
                // Takes two bytes before the point and three after it, e.g. "12.345". A point too
                // near either end, or no point at all, makes an index fall outside the array, and
                // the catch returns "-1".
                byteResultadoFinal = new byte[] { byteRespuestaRecibida[posicionPunto - 2], byteRespuestaRecibida[posicionPunto - 1],
                        byteRespuestaRecibida[posicionPunto], byteRespuestaRecibida[posicionPunto + 1],
                        byteRespuestaRecibida[posicionPunto + 2], byteRespuestaRecibida[posicionPunto + 3]};
                _resultadoActual = byteResultadoFinal;
            }
            catch
            {
                byteResultadoFinal = new byte[] { bdataMenos, bdataUno };
            }
            pesoEstable(byteResultadoFinal);

            return byteResultadoFinal;
        }
        private byte[] armarPeso6(byte[] byteRespuestaRecibida)
        {
            // A one-byte reply returns the previous weight without calling pesoEstable.
            if (byteRespuestaRecibida.Length != 1)
            {
                byte[] byteResultadoFinal;
                // A valid reply starts with byte 1 and has a space at position 3, and the six
                // weight bytes follow at positions 4 to 9. Replies shorter than ten bytes throw,
                // and recibirRespuesta catches this.
                if (byteRespuestaRecibida[0] == bdata01 && byteRespuestaRecibida[3] == bdataEspacio)
                {
                    byteResultadoFinal = new byte[] { byteRespuestaRecibida[4],byteRespuestaRecibida[5],
                    byteRespuestaRecibida[6],byteRespuestaRecibida[7], byteRespuestaRecibida[8],byteRespuestaRecibida[9],};
                    _resultadoActual = byteResultadoFinal;
                }
                else
                {
                    byteResultadoFinal = new byte[] { bdataMenos, bdataUno };
                }
                pesoEstable(byteResultadoFinal);
                return byteResultadoFinal;
            }
            /// en el caso que llegue basura
            else
                return _resultadoActual;


        }
        private byte[] armarPesoLetraP(byte[] byteRespuestaRecibida)
        {

            var resultado = Encoding.Default.GetString(byteRespuestaRecibida);
            if (byteRespuestaRecibida.Length != 1)
            {
                byte[] byteResultadoFinal;
                // Only replies containing " lb\r" are accepted. The weight is taken as the five
                // bytes at positions 2 to 6.
                if (resultado.Contains(" lb\r"))
                {
                    byteResultadoFinal = new byte[] { byteRespuestaRecibida[2],byteRespuestaRecibida[3],
                    byteRespuestaRecibida[4],byteRespuestaRecibida[5],byteRespuestaRecibida[6]};
                    _resultadoActual = byteResultadoFinal;
                }
                else
                {
                    byteResultadoFinal = new byte[] { bdataMenos, bdataUno };
                    resultado = Encoding.Default.GetString(byteResultadoFinal);
                }
                pesoEstable(byteResultadoFinal);
                return byteResultadoFinal;
            }
            /// en el caso que llegue basura
            else
                return _resultadoActual;

        }

        #region "Metodos auxiliares"
        private string ByteArrayToHexString(byte[] data)
        {
            // Prepare the return String
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
            {
                // Translate the value to Hexadecimal notation and prepend the trailing zeros if necessary
                // in case the conversion from decimal to hex gives a single digit, pad it on the left and right
                // so it is split through a '-'
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, '-'));

            }
            return sb.ToString().ToUpper();
        }
        private static byte[] HexStringToByteArray(String s)
        {
            // Spaces are removed first, so commands can be written as spaced byte pairs. An odd
            // number of digits throws on the last Substring.
            s = s.Replace(" ", "");
            byte[] buffer = new byte[s.Length / 2];
            for (int i = 0; i < s.Length; i += 2)
                buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
            return buffer;
        }
        public static string ConvertHex(String hexString)
        {
            try
            {
                string ascii = string.Empty;

                // Reads the string two hex digits at a time and turns each pair into one
                // character. On any error it logs the message and returns an empty string.
                for (int i = 0; i < hexString.Length; i += 2)
                {
                    String hs = hexString.Substring(i, 2);
                    uint decval = System.Convert.ToUInt32(hs, 16);
                    char character = System.Convert.ToChar(decval);
                    ascii += character;

                }

                return ascii;
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }

            return string.Empty;
        }
        #endregion
    }
}

/*
 * Reads a scale three times from the command line, where args[0] is the port and args[1] the scale
 * type parsed as an int. The port is configured once; then each pass calls the listener method
 * chosen by the type, waits 300 ms and prints resultadoAnterior and tiempo from the same object,
 * before the port is closed.
 */
using System;
using System.Threading;
using Utils;

namespace Ejemplo
{
    //Lee el peso de una balanza como lo hace el programa de escritorio:
    //dotnet run --project 001_Comunicacion/example -- <puerto> <tipoBalanza>
    class Program
    {
        static void Main(string[] args)
        {
            // Missing arguments or a non-numeric type throw here, before any port is configured.
            ComunicacionSerial balanza = new ComunicacionSerial(args[0], int.Parse(args[1]));
            balanza.configurarPuerto();
            for (int i = 0; i < 3; i++)
            {
                // Types 11 and 12 share escucharPeso1; a type with no case reads nothing, so the
                // pass only reprints the object's current values.
                switch (balanza.tipoBalanza)
                {
                    case 11:
                    case 12:
                        balanza.escucharPeso1();
                        break;
                    case 2:
                        balanza.escucharPeso2();
                        break;
                    case 3:
                        balanza.escucharPesoLetraP();
                        break;
                    case 6:
                        balanza.escucharPeso6();
                        break;
                    case 4:
                        balanza.escucharPeso0512();
                        break;
                }
                Thread.Sleep(300);
                Console.WriteLine("Peso: " + balanza.resultadoAnterior + "  lecturas iguales: " + balanza.tiempo);
            }
            balanza.cerrarPuerto();
        }
    }
}

/*
 * Deserialized device settings: an environment string plus the ticket printers.
 */
using System.Collections.Generic;

namespace Configuracion
{
    public class Dispositivos
    {
        public string ambiente { get; set; }
        public List<ImpresoraTicket> impresorasTicket { get; set; }
    }
}

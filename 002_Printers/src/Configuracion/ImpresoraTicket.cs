/*
 * One printer's settings from the device file: its name, the document it serves, a note, and
 * integer layout values such as columns, copies, height, font, spacing and lines, plus three
 * printing flags.
 */
namespace Configuracion
{
    public class ImpresoraTicket
    {
        public string nombreImpresora { get; set; }
        public string nombreDocumento { get; set; }
        public string observacion { get; set; }
        public int caracteresTicket { get; set; }
        public int copiasTicket { get; set; }
        public int alturaTicket { get; set; }
        public int fuenteTicket { get; set; }
        public int interlineado { get; set; }
        public int numeroLineasTicket { get; set; }
        public int lineasEnBlancoTicket { get; set; }
        public bool imprimirLogo { get; set; }
        public bool imprimirDatosNegocio { get; set; }
        public bool imprimirImpuetos { get; set; }
    }
}

/*
 * Flat settable record tying an ID_AUDITORIA and AUDITORIA text to a NUMALM, an ESTATUS and an
 * ID_CAT_REPORTE.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class ALMACEN_AUDITORIAS
    {
        public int ID_AUDITORIA { get; set; }
        public string AUDITORIA { get; set; }

        public int NUMALM { get; set; }

        public int ESTATUS { get; set; }

        public int ID_CAT_REPORTE { get; set; }
    }
}

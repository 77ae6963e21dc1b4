/*
 * Bundles two lists, audet of auditoria rows and reportes of catReportes rows, which share
 * ID_CAT_REPORTE as their common field.
 */
using System.Collections.Generic;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class DATOS_AUDITORIA_EDITAR
    {
        public List<auditoria> audet { get; set; }
        public List<catReportes> reportes { get; set; }

    }

    /// <summary>
    /// The lowercase auditoria is a separate type from ALMACEN_AUDITORIAS, although its three
    /// fields also appear there.
    /// </summary>
    public class auditoria {
        public int ID_AUDITORIA { get; set; }
        public string AUDITORIA { get; set; }
        public int ID_CAT_REPORTE { get; set; }

    }

    public class catReportes {
        public int ID_CAT_REPORTE { get; set; }
        public string NOMBRE { get; set; }
        public string DESCRIPCION { get; set; }
    }   

}

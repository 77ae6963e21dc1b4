/*
 * Links an ID_CAT_CALIFICACION to an ID_RUBRO with its CALIFICACION text; RUBROS_AUDITORIA_UPDATE
 * lists these.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CAT_CALIFICACION_AUDITORIA
    {
        public int ID_CAT_CALIFICACION { get; set; }
        public int ID_RUBRO { get; set; }
        public string CALIFICACION { get; set; }
    }
}

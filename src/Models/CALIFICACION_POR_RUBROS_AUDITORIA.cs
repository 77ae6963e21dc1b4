/*
 * One CALIFICACION with its ID_CAT_CALIFICACION, ID_GRUPO, GRUPO and DESCRIPCION; Rubs.CALIFIS in
 * AUDITORIA_CATALOGO holds these.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CALIFICACION_POR_RUBROS_AUDITORIA
    {
        public string CALIFICACION { get; set; }
        public int ID_CAT_CALIFICACION { get; set; }
        public int ID_GRUPO { get; set; }
        public string DESCRIPCION { get; set; }
        public string GRUPO { get; set; }
    }
}

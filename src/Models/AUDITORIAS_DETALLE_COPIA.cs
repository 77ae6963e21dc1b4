/*
 * One row keyed by ID_RUBRO, ID_AUDITORIA, ID_CAT_CALIFICACION and NUMALM, with VALOR and
 * COMENTARIO text and two user ids.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class AUDITORIAS_DETALLE_COPIA
    {
        public int ID_RUBRO { get; set; }
        public int ID_AUDITORIA { get; set; }
        public int ID_CAT_CALIFICACION { get; set; }
        public int NUMALM { get; set; }
        /// <summary>
        /// VALOR is a string here, while DATOS_CALIFICACION_AUDITORIA and
        /// NUEVA_CALIFICACION_AUDITORIA hold it as a decimal.
        /// </summary>
        public string VALOR { get; set; }
        public string COMENTARIO { get; set; }
        public int USUARIO_ALTA { get; set; }
        public int USUARIO_GERENTE { get; set; }
    }
}

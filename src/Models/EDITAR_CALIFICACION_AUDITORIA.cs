/*
 * Settable record: ID_CAT_CALIFICACION, CALIFICACION text, ID_GRUPO_CALIFICACION, USUARIO_ALTA and
 * a decimal VALOR.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class EDITAR_CALIFICACION_AUDITORIA
    {

        public int ID_CAT_CALIFICACION {get; set;}
        public string CALIFICACION {get; set;}
        public int ID_GRUPO_CALIFICACION { get; set; }

        public int USUARIO_ALTA {get; set;}
        public decimal VALOR {get; set;}
    }
}

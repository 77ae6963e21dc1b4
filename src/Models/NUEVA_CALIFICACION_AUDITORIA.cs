/*
 * CALIFICACION text, a decimal VALOR, an ID_GRUPO and an ID_USUARIO, with no ID_CAT_CALIFICACION
 * field.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class NUEVA_CALIFICACION_AUDITORIA
    {
        public string CALIFICACION {get; set;}
        public decimal VALOR {get; set;}
        public int ID_GRUPO {get; set;}
        public int ID_USUARIO {get; set;}
    }
}

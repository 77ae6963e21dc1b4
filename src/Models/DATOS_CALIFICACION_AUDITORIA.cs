/*
 * CALIFICACION text with an ID_GRUPO and a decimal VALOR, all settable.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class DATOS_CALIFICACION_AUDITORIA
    {
        public string CALIFICACION { get; set; }
        public int ID_GRUPO { get; set; }
        public decimal VALOR { get; set; }
    }
}

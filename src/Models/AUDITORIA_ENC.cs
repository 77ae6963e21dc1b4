/*
 * Holds an ID_AUDITORIA_ENC with four decimal totals, TOT_CUMPLE, TOT_NO_CUMPLE, TOT_INTERMEDIO
 * and TOT_CALIFICACION; none of them is derived from the others.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class AUDITORIA_ENC
    {
        public int ID_AUDITORIA_ENC { get; set; }
        public decimal TOT_CUMPLE { get; set; }
        public decimal TOT_NO_CUMPLE { get; set; }
        public decimal TOT_INTERMEDIO { get; set; }
        public decimal TOT_CALIFICACION { get; set; }
    }
}

/*
 * TIPO and PAGO strings with decimal DESCUENTO, BILLETERA and PRENOR; apart from PRENOR, these
 * fields also appear in BUEN_FIN_PROMOCIONES.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class BUEN_FIN_APARADOR_ACTUAL
    {
        public string TIPO { get; set; }
        public string PAGO { get; set; }
        public decimal DESCUENTO { get; set; }
        public decimal BILLETERA { get; set; }
        public decimal PRENOR { get; set; }
    }
}

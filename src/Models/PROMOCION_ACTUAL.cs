/*
 * Holds three decimal properties, PRECIO, DESCUENTO and BILLETERA, and has no logic.
 */
namespace Seldara.Web.Api.Models
{
    public class PROMOCION_ACTUAL
    {
        public decimal PRECIO { get; set; }
        public decimal DESCUENTO { get; set; }
        public decimal BILLETERA { get; set; }
    }


}

/*
 * Holds a single decimal IMPORTE, which is zero until set.
 */
namespace Seldara.Web.Api.Models
{
    public class TOTAL_COMPRAS_POR_CORTAR
    {
        public decimal IMPORTE { get; set; }
    }
}

/*
 * DESTIP text, a decimal IMPORTE and a BARCODE string, the same field name and type that
 * CLAPP_COMPRAS uses.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CLAPP_COMPRAS_D_PAGOS
    {
        public string DESTIP { get; set; }
        public decimal IMPORTE { get; set; }
        public string BARCODE { get; set; }
    }
}

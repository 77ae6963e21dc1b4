/*
 * Holds NUM_TARJETA and NIP strings, a decimal NUMCTE, and decimal BILLETERA, NOTCR and CERT
 * amounts.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CLAPP_SALDOS
    {
        public string NUM_TARJETA { get; set; }
        public decimal NUMCTE { get; set; }
        public decimal BILLETERA { get; set; }
        public decimal NOTCR { get; set; }
        public decimal CERT { get; set; }
        public string NIP { get; set; }
    }
}

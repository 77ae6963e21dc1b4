/*
 * Pairs an integer TIPO_MONTO with a decimal ABOMIN amount.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class DISAPP_ABOMIN
    {
        public int TIPO_MONTO { get; set; }
        public decimal ABOMIN { get; set; }
    }
}

/*
 * Three decimals, minimo, limite and step, each zero until assigned.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class DISAPP_LIMITES_VALE
    {
        public decimal minimo { get; set; }
        public decimal limite { get; set; }
        public decimal step { get; set; }
    }
}

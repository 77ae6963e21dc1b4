/*
 * Two bool visibility switches, both false unless explicitly set.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class DISAPP_COONFIGURACION
    {
        public bool VISIBLE_REF_BANCOMER { get; set; }
        public bool VISIBLE_REF_OXXO { get; set; }

    }
}

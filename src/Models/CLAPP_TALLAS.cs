/*
 * Pairs an integer TALLA with DESCRIPL text; APARADOR_TALLAS keeps TALLA as a string instead.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CLAPP_TALLAS
    {
        public int TALLA { get; set; }
        public string DESCRIPL { get; set; }
    }
}

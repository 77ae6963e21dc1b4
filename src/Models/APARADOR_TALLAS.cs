/*
 * Pairs a TALLA string with an integer EXISTENCIA count, which is zero by default.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class APARADOR_TALLAS
    {
        public string TALLA { get; set; }
        public int EXISTENCIA { get; set; }
    }
}

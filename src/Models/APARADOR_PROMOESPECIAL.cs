/*
 * Wraps a single PROMOCION_ESPECIAL string, which stays null until a caller sets it.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class APARADOR_PROMOESPECIAL
    {
        public string PROMOCION_ESPECIAL { get; set; }
    }
}

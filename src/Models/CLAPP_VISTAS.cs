/*
 * Wraps one integer MSJ_NO_VISTOS count, which is zero by default.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CLAPP_VISTAS
    {
        public int MSJ_NO_VISTOS { get; set; }
    }
}

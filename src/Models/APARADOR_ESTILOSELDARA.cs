/*
 * Wraps a single ESTILO_SELDARA value, held as a 64-bit long.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class APARADOR_ESTILOSELDARA
    {
        public long ESTILO_SELDARA { get; set; }
    }
}

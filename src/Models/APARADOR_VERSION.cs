/*
 * Settable record of PLATAFORMA and VERSION strings with integer NUMERO_CODIGO, ESTATUS, USUALTA
 * and FECALTA values; none of them is checked.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class APARADOR_VERSION
    {
        public string PLATAFORMA { get; set; }
        public string VERSION { get; set; }
        public int NUMERO_CODIGO { get; set; }
        public int ESTATUS { get; set; }
        public int USUALTA { get; set; }
        public int FECALTA { get; set; }
    }
}

/*
 * Record of an ARTID, ARTDESC, a decimal ARTMON and an ARTPIC string; ARTSVAL adds ARTCLAS.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class ARTVAL
    {
        public int ARTID { get; set; }
        public string ARTDESC { get; set; }
        public decimal ARTMON { get; set; }
        public string ARTPIC { get; set; }

    }
}

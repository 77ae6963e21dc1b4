/*
 * Pairs an integer NUMALM with an integer EXISTENCIA, both zero by default.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CLAPP_EXIST
    {
        public int NUMALM { get; set; }
        public int EXISTENCIA { get; set; }
    }
}

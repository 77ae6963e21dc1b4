/*
 * Wraps a single Campo string, which stays null until it is set.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CLAPP_CAMP
    {
        public string Campo { get; set; }
    }
}

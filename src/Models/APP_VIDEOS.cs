/*
 * Holds three strings, TITULO, DESCRIP and URL, with no checks on their format.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class APP_VIDEOS
    {
        public string TITULO { get; set; }
        public string DESCRIP { get; set; }
        public string URL { get; set; }
    }
}

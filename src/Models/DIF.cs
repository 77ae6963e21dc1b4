/*
 * Three strings; FECHA is text here, not a DateTime, so no date parsing happens.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class DIF
    {
        public string FECHA { get; set; }
        public string CLASE { get; set; }
        public string MENSAJE { get; set; }
    }
}

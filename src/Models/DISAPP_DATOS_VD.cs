/*
 * Wraps an MCDIS and a DETCLIDIS with an int ERROR code and MENSAJE_ERROR text.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class DISAPP_DATOS_VD
    {
        public MCDIS DISTRIB { get; set; }
        public DETCLIDIS CLZCLIEN { get; set; }
        public int ERROR { get; set; }
        public string  MENSAJE_ERROR { get; set; }
    }
}

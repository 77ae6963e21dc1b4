/*
 * Holds an int ID_ZONA with the strings ZONA, SOCIO and RUTA_BANNER, as settable properties only.
 */
namespace Seldara.Web.Api.Models
{
    public class SOCIOS_COMERCIALES
    {
        public int ID_ZONA { get; set; }
        public string ZONA { get; set; }
        public string SOCIO { get; set; }
        public string RUTA_BANNER { get; set; }
    }
}

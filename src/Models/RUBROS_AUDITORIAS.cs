/*
 * A plain record that pairs RUBRO and ID_RUBRO with ID_CAT_CALIFICACION and CALIFICACION; it has
 * no logic.
 */
namespace Seldara.Web.Api.Models
{
    public class RUBROS_AUDITORIAS
    {
        public string RUBRO { get; set; }
        public int ID_RUBRO { get; set; }
        public int ID_CAT_CALIFICACION { get; set; }
        public string CALIFICACION { get; set; }
    }
}

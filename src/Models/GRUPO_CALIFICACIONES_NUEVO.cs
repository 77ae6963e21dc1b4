/*
 * GRUPO and DESCRIPCION strings with an integer ID_USUARIO, all settable.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class GRUPO_CALIFICACIONES_NUEVO
    {
        public string GRUPO { get; set; }
        public int ID_USUARIO { get; set; }
        public string DESCRIPCION { get; set; }
    }
}

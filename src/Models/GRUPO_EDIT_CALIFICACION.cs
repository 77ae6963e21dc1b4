/*
 * Same fields as GRUPO_CALIFICACIONES_NUEVO plus an integer ID_GRUPO_CALIFICACION.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class GRUPO_EDIT_CALIFICACION
    {
        public int ID_GRUPO_CALIFICACION { get; set; }
        public string GRUPO { get; set; }
        public int ID_USUARIO { get; set; }
        public string DESCRIPCION { get; set; }
    }
}

/*
 * A plain record of an int ID_GRUPO_CALIFICACION with GRUPO and DESCRIPCION strings.
 */
namespace Seldara.Web.Api.Models
{
    public class TOTAL_GRUPOS_AUDITORIA
    {
        public int ID_GRUPO_CALIFICACION { get; set; }
        public string GRUPO { get; set; }
        public string DESCRIPCION { get; set; }
    }
}

/*
 * A plain carrier for an int ID_CAT_REPORTE with NOMBRE and DESCRIPCION strings.
 */
namespace Seldara.Web.Api.Models
{
    public class REPORTES_CAT_AUDITORIA
    {
        public int ID_CAT_REPORTE { get; set; }
        public string NOMBRE { get; set; }
        public string DESCRIPCION { get; set; }
    }


}

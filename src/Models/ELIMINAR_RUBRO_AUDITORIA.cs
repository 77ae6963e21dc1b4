/*
 * An ID_AUDITORIA and ID_USUARIO with an ID_RUBROS list that starts empty rather than null.
 */
using System.Collections.Generic;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class ELIMINAR_RUBRO_AUDITORIA
    {
        public int ID_AUDITORIA { get; set; }
        public int ID_USUARIO { get; set; }
        public List<int> ID_RUBROS = new List<int>();
    }
}

/*
 * Carries an almacenes list of SOLO_ALMACENES_AUDITORIA and a rubros list in which each
 * RUBROS_AUDITORIA_UPDATE holds an ID_RUBRO and CAT_CALIFICACION_AUDITORIA entries; all of these
 * lists start null.
 */
using System.Collections.Generic;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class DATOS_RUBROS_ALMACENES_AUDITORIA
    {
        public List<SOLO_ALMACENES_AUDITORIA> almacenes { get; set; }
        public List<RUBROS_AUDITORIA_UPDATE> rubros { get; set; }
    }
    public class RUBROS_AUDITORIA_UPDATE {
        public string RUBRO {get; set;}
        public int ID_RUBRO {get; set;}
        public List<CAT_CALIFICACION_AUDITORIA> CALIFIS {get; set;}
    }
}

/*
 * Bundles a RUBROS_AUDITORIAS list and a CAT_CALIFICACION_AUDITORIA list; both stay null until
 * set.
 */
using System.Collections.Generic;

namespace Seldara.Web.Api.Models
{
    public class RUBROS_CALIFICACIONES_AUDITORIA
    {
        public List<RUBROS_AUDITORIAS> LISTA_RUBROS { get; set; }
        public List<CAT_CALIFICACION_AUDITORIA> LISTA_CALIFICACIONES { get; set; }
    }


}

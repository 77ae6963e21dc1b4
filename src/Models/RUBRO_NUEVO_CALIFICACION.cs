/*
 * Carries ID_AUDITORIA, RUBRO and ID_USUARIO together with a CALIS list.
 */
using System.Collections.Generic;

namespace Seldara.Web.Api.Models
{
    public class RUBRO_NUEVO_CALIFICACION
    {
        public int ID_AUDITORIA { get; set; }
        public string RUBRO { get; set; }
        public int ID_USUARIO { get; set; }

        /// <summary>
        /// CALIS is a field that starts as an empty list, so it is never null unless something
        /// reassigns it.
        /// </summary>
        public List<CAT_CALIFICACION_AUDITORIA> CALIS = new List<CAT_CALIFICACION_AUDITORIA>();
    }


}

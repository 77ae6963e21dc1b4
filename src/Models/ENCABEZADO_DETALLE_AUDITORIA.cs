/*
 * Pairs an ID_AUDITORIA_ENC with RUBRO_DETALLE entries, each linking an ID_RUBRO to an
 * ID_AUDITORIA_DETALLE.
 */
using System.Collections.Generic;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class ENCABEZADO_DETALLE_AUDITORIA
    {
        public int ID_AUDITORIA_ENC { get; set; }
        public List<RUBRO_DETALLE> RUBROSDETALELS { get; set; }


        /// <summary>
        /// Creates the list up front, so entries can be appended to RUBROSDETALELS right after
        /// construction.
        /// </summary>
        public ENCABEZADO_DETALLE_AUDITORIA() 
        {
            RUBROSDETALELS = new List<RUBRO_DETALLE>();
        }
    }

    public class RUBRO_DETALLE 
    {
        public int ID_RUBRO { get; set; }
        public int ID_AUDITORIA_DETALLE { get; set; }

    }
}

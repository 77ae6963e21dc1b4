/*
 * Carries ID_AUDITORIA, RUBRO, ID_RUBRO and ID_USUARIO with a CALIS list of CalisUpdate entries,
 * each with its own ESTATUS and NUEVO flag.
 */
using System.Collections.Generic;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class EDITAR_RUBRO
    {
        public int ID_AUDITORIA { get; set; }
    
        public string RUBRO { get; set; }

        public int ID_RUBRO { get; set; }
        public int ID_USUARIO { get; set; }

        /// <summary>
        /// CALIS is a public field initialised to an empty list, so it is never null on a new
        /// instance unless it is reassigned.
        /// </summary>
        public List<CalisUpdate> CALIS = new List<CalisUpdate>();
    }

    public class CalisUpdate
    {
        public string CALIFICACION { get; set; }
        public int ID_CAT_CALIFICACION { get; set; }
        public int ID_RUBRO { get; set; }
        public int ESTATUS { get; set; }
        public bool NUEVO { get; set; }
    }
}

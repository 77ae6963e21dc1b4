/*
 * Header fields ID_AUDITORIA, AUDITORIA, ID_CAT_REPORTE and USUARIO_MODIFICA, with an ALMACEN list
 * and a RUBROS list whose entries each carry a CALIFIS list; every nested item has an ESTATUS and
 * a NUEVO flag.
 */
using System.Collections.Generic;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class INSERT_UPDATE_AUDITORIA
    {
        public int ID_AUDITORIA { get; set; }
        public string AUDITORIA { get; set; }
        public int ID_CAT_REPORTE { get; set; }
        public int USUARIO_MODIFICA { get; set; }
        /// <summary>
        /// Both lists are public fields created empty, so items can be added to a fresh instance
        /// without null checks.
        /// </summary>
        public List<Almacenes> ALMACEN = new List<Almacenes>();
        public List<Rubs> RUBROS = new List<Rubs>();

        /// <summary>
        /// These nested Almacenes and Rubs hide the namespace-level types of the same names within
        /// this class.
        /// </summary>
        public class Almacenes
        {
            public int NUMALM { get; set; }
            public int ESTATUS { get; set; }
            public bool NUEVO { get; set; }
        }

        public class Rubs
        {
            public string RUBRO { get; set; }
            public int ID_RUBRO { get; set; }
            public int ESTATUS { get; set; }
            public bool NUEVO { get; set; }
            /// <summary>
            /// Each Rubs gets its own empty CALIFIS list, unlike EDITAR_AUDITORIA.Rubs, whose list
            /// starts null.
            /// </summary>
            public List<CALS> CALIFIS = new List<CALS>();
        }

        public class CALS
        {
            public string CALIFICACION { get; set; }
            public int ID_CAT_CALIFICACION { get; set; }
            public int ID_RUBRO { get; set; }
            public int ESTATUS { get; set; }
            public bool NUEVO { get; set; }
        }
    }
}

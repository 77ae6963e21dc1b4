/*
 * Its nested Almacenes, Rubs and CALS types add ESTATUS to the namespace-level shapes, and CALS
 * also carries ID_RUBRO; RUBROS starts as an empty list, while ALMACEN starts null.
 */
using System.Collections.Generic;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class EDITAR_AUDITORIA
    {
        public string AUDITORIA { get; set; }
        public int ID_CAT_REPORTE { get; set; }
        public List<Almacenes> ALMACEN { get; set; }
        /// <summary>
        /// RUBROS is a public field, not a property, and is initialised so callers can add to it
        /// without a null check.
        /// </summary>
        public List<Rubs> RUBROS = new List<Rubs>();

        /// <summary>
        /// Inside this class the name Almacenes resolves to this nested type, so ALMACEN holds
        /// these objects rather than the namespace-level Almacenes.
        /// </summary>
        public class Almacenes
        {
            public int NUMALM { get; set; }
            public int ESTATUS { get; set; }

        }

        public class Rubs
        {
            public string RUBRO { get; set; }
            public List<CALS> CALIFIS { get; set; }
        }

        public class CALS
        {
            public string CALIFICACION { get; set; }
            public int ID_CAT_CALIFICACION { get; set; }
            public int ID_RUBRO { get; set; }
            public int ESTATUS { get; set; }
        }
    }
}

/*
 * Nested shape: AUDITORIA_CATALOGO holds ALMACEN and RUBROS lists, and each Rubs holds its own
 * CALIFIS list of CALIFICACION_POR_RUBROS_AUDITORIA; all the lists start null.
 */
using System.Collections.Generic;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class AUDITORIA_CATALOGO
    {
        public string AUDITORIA { get; set; }
        public int USUARIO_ALTA { get; set; }
        public int ID_CAT_REPORTE { get; set; }
        public List<Almacenes> ALMACEN { get; set; }
        public List<Rubs> RUBROS { get; set; }
  
    }
    /// <summary>
    /// These namespace-level Almacenes and Rubs are hidden inside EDITAR_AUDITORIA and
    /// INSERT_UPDATE_AUDITORIA, which declare nested types with the same names.
    /// </summary>
    public class Almacenes
    {
        public int NUMALM { get; set; }
    }
    public class Rubs
    {
        public string RUBRO { get; set; }
        public List<CALIFICACION_POR_RUBROS_AUDITORIA> CALIFIS { get; set; }
    }
}

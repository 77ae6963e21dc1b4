/*
 * A flat record of settable properties with no logic; FECHA_ALTA is a non-nullable DateTime, so an
 * unset value reads as DateTime.MinValue.
 */
using System;

namespace Seldara.Web.Api.Models
{
    public class PERMISOS_AUDITORIA
    {
        public int ID_PERMISO { get; set; }
        public string PERMISO { get; set; }
        public int USUARIO_ALTA { get; set; }
        public DateTime FECHA_ALTA { get; set; }
        public string DESCRIPCION { get; set; }
        public int ESTATUS { get; set; }
    }


}

/*
 * Settable record of USUARIO, CLAVE, NOMBRE, PUESTO, DEPTO and ZONA, plus ID_PERMISO, ID_MODULO
 * and ESTATUS integers, none of them validated.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class LOGIN_AUDITORIA
    {
        public int USUARIO { get; set; }
        public string CLAVE { get; set; }
        public string NOMBRE { get; set; }
        public string PUESTO { get; set; }
        public string DEPTO { get; set; }
        public int ZONA { get; set; }
        public int ID_PERMISO { get; set; }
        public int ID_MODULO { get; set; }
        public int ESTATUS { get; set; }
    }
}

/*
 * Holds three int properties; USUARIOS.PERMISOS keeps a list of these.
 */
namespace Seldara.Web.Api.Models
{
    public class PERMISOS_USUARIOS
    {
        public int ID_PERMISO { get; set; }
        public int ID_MODULO { get; set; }
        public int ESTATUS { get; set; }
    }


}

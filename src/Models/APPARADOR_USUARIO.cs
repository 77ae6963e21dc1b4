/*
 * Settable record: integer USUARIO and NUMALM plus CLAVE, NOMBRE, APPATERNO, APMATERNO and PUESTO
 * strings, with no validation on any of them.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class APPARADOR_USUARIO
    {
        public int USUARIO { get; set; }
        public string CLAVE { get; set; }
        public string NOMBRE { get; set; }
        public string APPATERNO { get; set; }
        public string APMATERNO { get; set; }
        public string PUESTO { get; set; }
        public int NUMALM { get; set; }
    }
}

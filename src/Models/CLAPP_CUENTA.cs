/*
 * Settable record with USERID, EMAIL and NOMBRE strings, an int CODIGO, a FECHA_VENC date, three
 * bools and a mensaje string.
 */
using System;
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CLAPP_CUENTA
    {
        public string USERID { get; set; }
        public string EMAIL { get; set; }
        public string NOMBRE { get; set; }
        public int CODIGO { get; set; }
        public DateTime FECHA_VENC { get; set; }
        public bool VERIFICADO { get; set; }
        public bool enviarCorreo { get; set; }
        public bool ACTIVO { get; set; }
        /// <summary>
        /// Initialised so mensaje is never null on a new instance, while the other strings start
        /// null.
        /// </summary>
        public string mensaje { get; set; } = "";

    }
}

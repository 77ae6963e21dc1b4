/*
 * Record of a NUMALM with SEGMENTO, NOMBRE_TIENDA, DIRECCION and PIN strings and double LATITUDE
 * and LONGITUDE.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CLAPP_ALMACENES
    {
        public int NUMALM { get; set; }
        public string SEGMENTO { get; set; }
        public string NOMBRE_TIENDA { get; set; }
        public string DIRECCION { get; set; }
        /// <summary>
        /// The coordinates are doubles, so an unset one reads as 0; APIS_TOKEN keeps its
        /// coordinates as strings instead.
        /// </summary>
        public double LATITUDE { get; set; }
        public double LONGITUDE { get; set; }
        public string PIN { get; set; }

    }
}

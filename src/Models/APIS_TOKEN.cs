/*
 * Record of a TOKEN string for a decimal NUMCTE, with creation and expiration DateTimes, ESTATUS,
 * PLATAFORMA_CONSUME, coordinates kept as strings, and a TIEMPO_RESTANTE span.
 */
using System;
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class APIS_TOKEN
    {
        public int FOL_TOKEN { get; set; }
        public decimal NUMCTE { get; set; }
        public string TOKEN { get; set; }
        public DateTime FECHA_CREACION { get; set; }
        public DateTime FECHA_EXPIRACION { get; set; }
        public int ESTATUS { get; set; }
        public string PLATAFORMA_CONSUME { get; set; }
        public string LONGITUDE { get; set; }
        public string LATITUDE { get; set; }
        /// <summary>
        /// TIEMPO_RESTANTE is stored, not computed from FECHA_EXPIRACION, so it is only as current
        /// as its last assignment.
        /// </summary>
        public TimeSpan TIEMPO_RESTANTE { get; set; }
    }
}

/*
 * Settable record of a decimal CUPON and NUMCTE, FECHA_CREACION and FECHA_LIMITE DateTimes, and an
 * int STATUS.
 */
using System;
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CLAPP_CUPON
    {
        public decimal CUPON { get; set; }
        public DateTime FECHA_CREACION { get; set; }
        public DateTime FECHA_LIMITE { get; set; }
        public int STATUS { get; set; }
        public decimal NUMCTE { get; set; }
    }
}

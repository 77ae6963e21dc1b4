/*
 * A flat record with no logic: NUMCTE and IMPORTE are decimals, NUMVALE is an int, and FECHAVTA,
 * INICIO and FIN are non-nullable DateTimes that read as DateTime.MinValue when never set.
 */
using System;

namespace Seldara.Web.Api.Models
{
    public class VTASDIS
    {
        public decimal NUMCTE{ get; set; }
        public string NOMCTE{ get; set; }
        public int NUMVALE{ get; set; }
        public string EMISORA{ get; set; }
        public DateTime FECHAVTA{ get; set; }
        public string MOVIMIENTO{ get; set; }
        public decimal IMPORTE{ get; set; }
        public string ALMACEN{ get; set; }
        public string CONTRAVALE{ get; set; }
        public DateTime INICIO { get; set; }
        public DateTime FIN { get; set; }
    }
}

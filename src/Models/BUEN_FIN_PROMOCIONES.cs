/*
 * Settable record: TIPO and PAGO strings, a long FOLIO, three nullable dates, decimal DESCUENTO,
 * BILLETERA, PRECIO_OFERTA and PORCENTAJE, and two long quincena counts.
 */
using System;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class BUEN_FIN_PROMOCIONES
    {
        public string TIPO { get; set; }
        public string PAGO { get; set; }
        public long FOLIO { get; set; }
        /// <summary>
        /// The dates are nullable, so a missing one stays null instead of DateTime.MinValue, and
        /// readers must check HasValue before using Value.
        /// </summary>
        public DateTime? FECHA_INICIO { get; set; }
        public DateTime? FECHA_FIN { get; set; }
        public decimal DESCUENTO { get; set; }
        public decimal BILLETERA { get; set; }
        public decimal PRECIO_OFERTA { get; set; }
        public long QUINCENAS_VARIABLES { get; set; }
        public decimal PORCENTAJE { get; set; }
        public DateTime? FECHA_EMPIEZA_PAGAR { get; set; }
        public long QUINCENAS_COMPRE_HOY { get; set; }
    }
}

/*
 * Settable record of NUMVALE, NOMCTE, a decimal IMPVTA, NUMALM, ALMACEN and four non-nullable
 * DateTimes: FECCOR, FECVTA, INICIO and FIN.
 */
using System;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CXCDIST
    {
        public int NUMVALE { get; set; }
        public string NOMCTE { get; set; }
        public decimal IMPVTA { get; set; }
        public int NUMALM { get; set; }
        public DateTime FECCOR { get; set; }
        public DateTime FECVTA { get; set; }
        public DateTime INICIO { get; set; }
        public DateTime FIN { get; set; }
        public string ALMACEN { get; set; }
    }
}

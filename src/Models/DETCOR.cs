/*
 * Holds FECHACORTE and FPDIS dates, a decimal NUMCTE with NOMCTE, and decimal AMDIS, NCOCTE,
 * SALCTE, AMCTE, NSCTE and TACKS amounts; none of them is computed from another.
 */
using System;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class DETCOR
    {
        public DateTime FECHACORTE { get; set; }
        public decimal AMDIS { get; set; }
        public string NOMCTE { get; set; }
        public decimal NCOCTE { get; set; }
        public decimal SALCTE { get; set; }
        public decimal AMCTE { get; set; }
        public decimal NSCTE { get; set; }
        public decimal TACKS { get; set; }
        public DateTime FPDIS { get; set; }
        public decimal NUMCTE { get; set; }
    }
}

/*
 * Record of a NUMCTE under a NUMDIS: name, address and phone strings, decimal SALCTE and ABOMIN, a
 * long NUMCARD, a STATUS, and NumeroDistribs with SaldoTotalDistribs.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class DETCLIDIS
    {
        public int NUMDIS { get; set; }
        public decimal NUMCTE { get; set; }
        public string NOMCTE { get; set; }
        public string DIRCTE { get; set; }
        public string COLCTE { get; set; }
        public string CIUCTE { get; set; }
        public string EDOCTE { get; set; }
        public string TELCTE { get; set; }
        public decimal SALCTE { get; set; }
        public decimal ABOMIN { get; set; }
        public long NUMCARD { get; set; }
        public int STATUS { get; set; }
        /// <summary>
        /// NumeroDistribs and SaldoTotalDistribs are stored values, not totals computed from other
        /// instances.
        /// </summary>
        public int NumeroDistribs { get; set; }
        public decimal SaldoTotalDistribs { get; set; }

    }
}

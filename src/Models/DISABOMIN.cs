/*
 * Holds a long NUMDIS, a nullable FECCOR, and decimal ABOMIN, BLINDAJE, CARCTE and SALVENCIDO.
 */
using System;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class DISABOMIN
    {
        public long NUMDIS { get; set; }
        /// <summary>
        /// FECCOR is null when no date is set, unlike MCDIS.FECCOR, which is non-nullable.
        /// </summary>
        public DateTime? FECCOR { get; set; }
        public decimal ABOMIN { get; set; }
        public decimal  BLINDAJE { get; set; }
        public decimal CARCTE { get; set; }
        public decimal SALVENCIDO { get; set; }
    }
}

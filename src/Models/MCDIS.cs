/*
 * Holds NUMDIS, LIMITEDIS, SALDISPDIS, ABOMIN, FECCOR and SALDOVD, and derives SALDOFINAL from two
 * of them.
 */
using System;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class MCDIS
    {
        public int NUMDIS { get; set; }
        public decimal LIMITEDIS { get; set; }
        public decimal SALDISPDIS { get; set; }
        public decimal ABOMIN { get; set; }
        public DateTime FECCOR { get; set; }

        public decimal SALDOVD { get; set; }
        /// <summary>
        /// SALDOFINAL is read-only and recomputed on each read: a SALDISPDIS of 1000 minus a
        /// SALDOVD of 250 gives 750, and the result goes negative when SALDOVD is larger.
        /// </summary>
        public decimal SALDOFINAL {
            get {
                return SALDISPDIS - SALDOVD;
            }
        }

    }
}

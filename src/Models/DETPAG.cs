/*
 * Pairs a decimal PAGOMONTO with a PAGOFECHA DateTime.
 */
using System;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class DETPAG
    {
        public decimal PAGOMONTO { get; set; }
        public DateTime PAGOFECHA { get; set; }
    }
}

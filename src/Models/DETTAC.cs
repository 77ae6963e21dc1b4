/*
 * Holds decimal TACKS and MONTOMOV, an FECMOV date, and a CLASE string with its CLASDESCP text.
 */
using System;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class DETTAC
    {
        public decimal TACKS { get; set; }
        public DateTime FECMOV { get; set; }
        public decimal MONTOMOV { get; set; }
        public string CLASE { get; set; }
        public string CLASDESCP { get; set; }
    }
}

/*
 * Pairs a FECHACORTE DateTime with an integer IDCORTE, both settable.
 */
using System;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CRTES
    {
        public DateTime FECHACORTE { get; set; }
        public int IDCORTE { get; set; }
    }
}

/*
 * A plain data holder: NUMCTE, MONTO and DISPONIBLE are decimal; NUMVALE, ZONA, NUMDIS and ESTATUS
 * are int; FECHA and FECVEN are DateTime and default to DateTime.MinValue if unset.
 */
using System;

namespace Seldara.Web.Api.Models
{
    public class Voldemort
    {
        public int NUMVALE { get; set; }
        public DateTime FECHA { get; set; }
        public int ZONA { get; set;}
        public int NUMDIS { get; set; }
        public decimal NUMCTE { get; set; }
        public decimal MONTO { get; set; }
        public int ESTATUS { get; set; }
        public DateTime FECVEN { get; set; }
        public string DESCESTATUS { get; set; }
        public string NOMBRE { get; set; }
        public decimal DISPONIBLE { get; set; }

    }


}

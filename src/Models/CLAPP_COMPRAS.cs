/*
 * Flat settable record: ALMACEN and SGTO strings, integer NUMCAJ, NUM_DIS, NUMVALE and CANTIDAD,
 * decimal IMPORTE, BLINDAJE, ARTIMPORTE and CODIGO, FECVTA and FECHACORTE dates, and BARCODE,
 * DESCRIPCION, DESMARCA, DESCOLOR and ESTILO text.
 */
using System;
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CLAPP_COMPRAS
    {
        public string ALMACEN { get; set; }
        public string SGTO { get; set; }
        public int NUMCAJ { get; set; }
        public DateTime FECVTA { get; set; }
        public int NUM_DIS { get; set; }
        public int NUMVALE { get; set; }
        public decimal IMPORTE { get; set; }
        public decimal BLINDAJE { get; set; }
        public int CANTIDAD { get; set; }
        public decimal ARTIMPORTE { get; set; }
        public string BARCODE { get; set; }
        /// <summary>
        /// CODIGO is a decimal, while BARCODE is a string; CLAPP_COMPRAS_D_PAGOS carries a BARCODE
        /// of the same type.
        /// </summary>
        public decimal CODIGO { get; set; }
        public string DESCRIPCION { get; set; }
        public string DESMARCA { get; set; }
        public string DESCOLOR { get; set; }
        public DateTime FECHACORTE { get; set; }
        public string ESTILO { get; set; }

    }
}

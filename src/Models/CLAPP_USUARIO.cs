/*
 * Settable record: decimal NUMCTE and CUPONREG, name, address and contact strings, FECNACCLIE with
 * a separate EDAD, PSWCLIE, TOKEN_FB and SECRETNAME strings, a ZONA, and an ERROR code with
 * DESCERROR text.
 */
using System;
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CLAPP_USUARIO
    {
        public decimal NUMCTE { get; set; }
        public string NOMCLIE { get; set; }
        public string APPCLIE { get; set; }
        public string APMCLIE { get; set; }
        public string NUM_TARJETA { get; set; }
        public string DIRCLIE { get; set; }
        public int CPCLIE { get; set; }
        public string EMAILCLIE { get; set; }
        public string CELCLIE { get; set; }
        public DateTime FECNACCLIE { get; set; }
        /// <summary>
        /// EDAD is stored, not computed from FECNACCLIE, so the two can disagree unless both are
        /// set together.
        /// </summary>
        public int EDAD { get; set; }
        public string SEXO { get; set; }
        public string TOKEN_FB { get; set; }
        public bool ATYCCLIE { get; set; }
        public string PSWCLIE { get; set; }
        public int ZONA { get; set; }
        public string SECRETNAME { get; set; }
        public int ERROR { get; set; }
        public string DESCERROR { get; set; }
        public decimal CUPONREG { get; set; }
    }
}

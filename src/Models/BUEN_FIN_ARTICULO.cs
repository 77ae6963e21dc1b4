/*
 * Describes an item by MARCA, ESTILO, COLOR, ACABADO, REGLETA and ESTILO_SELDARA strings, with
 * three price values and an APLICA_PRECIO_CREDITO flag.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class BUEN_FIN_ARTICULO
    {
        public string MARCA { get; set; }
        public string ESTILO { get; set; }
        public string COLOR { get; set; }
        public string ACABADO { get; set; }
        public string REGLETA { get; set; }
        public string ESTILO_SELDARA { get; set; }
        /// <summary>
        /// The prices are strings, so formatting and parsing are left to whoever fills or reads
        /// them.
        /// </summary>
        public string PRECIO { get; set; }
        public string PRECIO_CONTADO { get; set; }
        public string PRECIO_CREDITO { get; set; }
        /// <summary>
        /// APLICA_PRECIO_CREDITO is an int rather than a bool, so it can hold any integer value.
        /// </summary>
        public int APLICA_PRECIO_CREDITO { get; set; }
    }
}

/*
 * Record of one ID_MENSAJE for a NUMDIS: TITULO_MENSAJE and MENSAJE with FECMENSAJE, a
 * STATUS_MENSAJE, RESPUESTA with FECHA_RESPUESTA and USUARIO_CONTESTA, and integer VISTO and
 * NUEVOS.
 */
using System;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class MSGLST
    {
        public int ID_MENSAJE { get; set; }
        public int NUMDIS { get; set; }
        public string MENSAJE { get; set; }
        public DateTime FECMENSAJE { get; set; }
        public int STATUS_MENSAJE { get; set; }
        public string RESPUESTA { get; set; }
        /// <summary>
        /// FECHA_RESPUESTA is non-nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime FECHA_RESPUESTA { get; set; }
        public int USUARIO_CONTESTA { get; set; }
        public string TITULO_MENSAJE { get; set; }
        public int VISTO { get; set; }
        public int NUEVOS { get; set; }
    }
}

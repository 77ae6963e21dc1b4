/*
 * Uses a subset of MSGLST's fields, ID_MENSAJE, NUMDIS, MENSAJE, FECMENSAJE, VISTO, NUEVOS and
 * TITULO_MENSAJE, without the RESPUESTA fields.
 */
using System;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class NTFLST
    {
        public int ID_MENSAJE { get; set; }
        public int NUMDIS { get; set; }
        public string MENSAJE { get; set; }
        public DateTime FECMENSAJE { get; set; }
        public int VISTO { get; set; }
        public int NUEVOS { get; set; }
        public string TITULO_MENSAJE { get; set; }
    }
}

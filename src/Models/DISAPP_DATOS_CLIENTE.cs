/*
 * Wraps one DETCLIDIS, a LISTA_COMPRAS list of VTASDIS rows and a bool ERROR flag.
 */
using System.Collections.Generic;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class DISAPP_DATOS_CLIENTE
    {
        public DETCLIDIS DATOS_CLIENTE { get; set; }
        public List<VTASDIS> LISTA_COMPRAS { get; set; }
        public bool ERROR { get; set; }

    }


}

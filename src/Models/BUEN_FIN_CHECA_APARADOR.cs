/*
 * Holds an integer ZONA with MARCA, ESTILO, COLOR and MATERIAL strings, all settable.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class BUEN_FIN_CHECA_APARADOR
    {
        public int  ZONA { get; set; }
        public string MARCA { get; set; }
        public string ESTILO { get; set; }
        public string COLOR { get; set; }
        public string MATERIAL { get; set; }
    }
}

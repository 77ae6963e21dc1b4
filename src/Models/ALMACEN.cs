/*
 * Plain data holder of six string properties with no logic of its own; each one stays null until
 * set.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class ALMACEN
    {
        public string NUMALM { get; set; }
        public string RAZONCOM { get; set; }
        public string DIRECCOM { get; set; }
        public string COLONCOM { get; set; }
        public string CPCOM { get; set; }
        public string CIUDACOM { get; set; }
	}
}

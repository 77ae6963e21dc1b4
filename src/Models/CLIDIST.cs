/*
 * Pairs a decimal NUMCTE with a NOMCTE string, both settable.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CLIDIST
    {
        public decimal NUMCTE { get; set; }
        public string NOMCTE { get; set; }
    }
}

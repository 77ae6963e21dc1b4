/*
 * Same shape as ARTVAL plus an integer ARTCLAS; ARTMON is a decimal and ARTPIC a string.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class ARTSVAL
    {
        public int ARTID { get; set; }
        public int ARTCLAS { get; set; }
        public string ARTDESC { get; set; }
        public decimal ARTMON { get; set; }
        public string ARTPIC { get; set; }
    }
}

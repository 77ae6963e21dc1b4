/*
 * Four bool switches, each false unless set: PermitirBuscarExistenciasBaseColor, VisibleNip,
 * VisibleToken and VisibleCambioNip.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CLAPP_CONFIG
    {
        public bool PermitirBuscarExistenciasBaseColor { get; set; }
        public bool VisibleNip { get; set; }
        public bool VisibleToken { get; set; }
        public bool VisibleCambioNip { get; set; }
    }
}

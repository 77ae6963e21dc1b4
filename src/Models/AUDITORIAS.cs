/*
 * Wraps one AUDITORIA string, null until set, with no identifier field.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class AUDITORIAS
    {
        public string AUDITORIA { get; set; }
    }
}

/*
 * Holds one RUBROS list that is private, so only code inside this class can reach it.
 */
using System.Collections.Generic;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class INFORMACION_DE_AUDITORIAS
    {
        private List<RUBROS_AUDITORIAS> RUBROS { get; set; }
    }
}

/*
 * Pairs a rubro string with a Fotos list, which stays null until assigned.
 */
using System.Collections.Generic;

namespace Seldara.Web.Api.Models
{
    public class PruebaGenModelo
    {
        public string rubro { get; set; }
        public List<Fotos> lista_fotos { get; set; }
    }


}

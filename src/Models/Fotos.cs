/*
 * Holds a single path string; a list of these fills PruebaGenModelo.lista_fotos.
 */
namespace Seldara.Web.Api.Models
{
    public class Fotos
    {
        public string path { get; set; }
    }
}

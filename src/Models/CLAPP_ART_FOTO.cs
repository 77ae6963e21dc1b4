/*
 * One element of CLAPP_ART.Fotos, holding Ruta, Imagen, an integer Num_Foto and its own RootUrl.
 */
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CLAPP_ART_FOTO
    {
        public string Ruta { get; set; }
        public string Imagen { get; set; }
        public int Num_Foto { get; set; }
        public string RootUrl { get; set; }
    }
}

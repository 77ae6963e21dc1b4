/*
 * Holds an ID_RUBRO with FOTO and FOTOBYTE strings and a MemoryStream FOTOBYE_CONTENT.
 */
using System.Web;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Seldara.Web.Api.Models
{
    public class FOTO_DETALLES
    {
        public int ID_RUBRO { get; set; }
        public string FOTO { get; set; }
        public string FOTOBYTE { get; set; }

        /// <summary>
        /// MemoryStream is disposable, but this class does not implement IDisposable, so disposal
        /// is left to whoever holds the stream.
        /// </summary>
        public System.IO.MemoryStream FOTOBYE_CONTENT { get; set; }
    }
}

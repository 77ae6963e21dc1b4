/*
 * Saves audit photos sent in a POST body as image files on disk. The body carries a JSON string of
 * photo records plus numeric ids, and each record's base64 photo is decoded and written under a
 * folder built from enc and det. The reply is always HTTP 200 with a FOTO_DETALLES whose FOTOBYTE
 * holds either the count of photos saved or an exception message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Http;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.Web.UI.WebControls;
using Seldara.Web.Api.Models;
using Newtonsoft.Json;
using Seldara.Web.Vale.Repositorio;
using System.CodeDom;

namespace Seldara.Web.Api.Controllers
{
    public class AUDITORIA_FOTOGRACIA_LISTAController : ApiController
    {
        public async Task<IHttpActionResult> PostAsync([FromBody] dynamic value)
        {
            try
            {
                string lista = Convert.ToString(value.lista);
                // A missing or non-numeric field throws here, and the catch below reports it.
                int det = value.det;
                int enc = value.enc;
                int usuario = value.usuario;
                int ident = value.ident;
                Repo repo = new Repo();
                FOTO_DETALLES itemok = new FOTO_DETALLES();
                List<FOTO_DETALLES> items = JsonConvert.DeserializeObject<List<FOTO_DETALLES>>(lista);
                // Each audit's photos go to a folder of their own, enc then det.
                var carpeta = "C:\\\\inetpub\\\\wwwroot\\\\imagenesAuditoria\\\\" + enc + "\\\\" + det;
                Directory.CreateDirectory(carpeta);

                for (int i = 0; i < items.Count(); i++)
                {
                    // Names follow list position, so a later post for the same enc and det reuses
                    // img-0.jpg, img-1.jpg and so on.
                    var path = carpeta + "\\\\img-" + i + ".jpg";
                    using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(items[i].FOTOBYTE)))
                    using (System.Drawing.Image imagen = System.Drawing.Image.FromStream(ms))
                    {
                        imagen.Save(path);
                    }
                }

                // The success reply puts the saved count in FOTOBYTE, so a list of three photos
                // returns "3".
                itemok.FOTOBYTE = Convert.ToString(items.Count());
                return Ok(itemok);
            }
            catch (Exception ex)
            {
                FOTO_DETALLES itemErr = new FOTO_DETALLES();
                // The error text goes in the same field as the count, so the caller tells failure
                // from success only by what that text holds.
                itemErr.FOTOBYTE = ex.Message ?? "";
                return Ok(itemErr);
            }

        }


    }

}

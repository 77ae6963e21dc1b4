/*
 * Accepts a JSON body carrying two JSON-encoded strings and three integer ids. It deserializes the
 * strings into a photo detail and a rubro detail and passes them with the ids to
 * Repo.insertFotografias. It always answers HTTP 200 with a FOTO_DETALLES whose FOTOBYTE holds
 * either the repository result or the exception text.
 */
using System;
using Seldara.Web.Vale.Repositorio;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Seldara.Web.Api.Models;
using Newtonsoft.Json;

namespace Seldara.Web.Api.Controllers
{
    public class AUDITORIA_FOTOGRAFIAController : ApiController
    {
   
        public async System.Threading.Tasks.Task<IHttpActionResult> PostAsync([FromBody] dynamic value)
        {
            try
            {
                string lista = Convert.ToString(value.lista);
                string enc = Convert.ToString(value.enc);

                // Assigning a dynamic member to int converts it at run time, so a missing or
                // non-numeric field throws here and ends in the catch.
                int IDUsuario = value.usuario;
                int IDAuditoria = value.ident;
                int IDReferencia = value.id_enc;
               

                Repo repo = new Repo();
                var foto = Newtonsoft.Json.JsonConvert.DeserializeObject<FOTO_DETALLES>(lista);
                var rubro = Newtonsoft.Json.JsonConvert.DeserializeObject<RUBRO_DETALLE>(enc);

                var rubrosF = repo.insertFotografias(foto, IDReferencia, rubro, IDUsuario, IDAuditoria);
  
                var data = new FOTO_DETALLES(){FOTOBYTE = rubrosF};
                return Ok(data);
            }
            catch (System.Exception e)
            {
                var data = new FOTO_DETALLES(){ FOTOBYTE =e.ToString() ?? ""};
                return Ok(data);
            }
        }
    }
}

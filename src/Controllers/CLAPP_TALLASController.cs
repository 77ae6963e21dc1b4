/*
 * Exposes two read endpoints over Repo. GET passes an id to the sizes query. POST pulls the
 * article, color and size from an untyped body and queries stock with them.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;

namespace Seldara.Web.Api.Controllers
{
    public class CLAPP_TALLASController : ApiController
    {
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult GET(int id)
        {
            Repo repo = new Repo();

            List<CLAPP_TALLAS> tallas = repo.CLAPP_TALLAS(id);            
            return Ok(tallas);
        }

        [HttpPost]
        public IHttpActionResult POST([FromBody]dynamic value)
        {
            // The JSON keys Base, color and talla are read by name and converted implicitly to
            // decimal and int.
            decimal articulo = value.Base;
            int colorId = value.color;
            int tallaId = value.talla;

            Repo repo = new Repo();
            List<CLAPP_EXIST> clapp_existencias = repo.CLAPP_Existencias(articulo, colorId, tallaId);
            return Ok(clapp_existencias);

        }
    }
}

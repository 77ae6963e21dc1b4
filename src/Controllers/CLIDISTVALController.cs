/*
 * For an authorized caller, returns the CLIDIST list that the repository's cliedistri builds for
 * the numeric id in the route, with CORS open to any origin, header and method.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Cors;
using Newtonsoft.Json;

namespace Seldara.Web.Api.Controllers
{
    [Authorize]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class CLIDISTVALController : ApiController
    {
        // api/CLIDISTVAL/id
        [ResponseType(typeof(CLIDIST))]
        public IHttpActionResult Get(int id)
        {
            Repo pr = new Repo();
            // This endpoint always passes true as the second argument.
            List<CLIDIST> cliente = pr.cliedistri(id, true);
            return Ok(cliente);
        }



    }
}

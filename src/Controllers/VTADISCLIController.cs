/*
 * On GET, hands the string id from the request straight to vtascliente and returns the resulting
 * VTASDIS list as 200 OK. Class-level authorization and any-origin CORS apply to the action.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Web.Http.Description;


namespace Seldara.Web.Api.Controllers
{
    [Authorize]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class VTADISCLIController : ApiController
    {
        [ResponseType(typeof(VTASDIS))]

        public IHttpActionResult Get(string id)
        {
            Repo r = new Repo();

            List<VTASDIS> vtasdis = r.vtascliente(id);

            return Ok(vtasdis);
        }

    }
}

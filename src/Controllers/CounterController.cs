/*
 * For authorized callers, returns the NTFLST list that the repository's contadormsg produces for
 * the id in the route, sent back as a 200 response.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Cors;
using Newtonsoft.Json;

namespace Seldara.Web.Api.Controllers
{
    [Authorize]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class CounterController : ApiController
    {
        // GET: api/Counter/id
        public IHttpActionResult Get(int id) 
        {
            Repo pr = new Repo();
            List<NTFLST> countMsg = pr.contadormsg(id);
            return Ok(countMsg);
        }
    }
}

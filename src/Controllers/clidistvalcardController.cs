/*
 * Looks up a single CLIDIST through the repository's cliedistriCard. The route id binds as a
 * string, so non-numeric ids reach the repository as given.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;
using Newtonsoft.Json;

namespace Seldara.Web.Api.Controllers
{
    [Authorize]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
   
    public class clidistvalcardController : ApiController
    {
        // GET: api/clidistvalcard/id
        [ResponseType(typeof(CLIDIST))]
        public IHttpActionResult Get(string id)
        {
            Repo pr = new Repo();
            CLIDIST cliente = pr.cliedistriCard(id);
            // A null result from the repository still goes back as a 200.
            return Ok(cliente);
        }

    }
}

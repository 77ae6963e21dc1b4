/*
 * Answers every POST with whatever the repository's CLAPP_OBTENER_VIG_BILLETE returns, and the
 * request body is accepted but never read.
 */
using Seldara.Web.Vale.Repositorio;
using System.Web.Http;
using Newtonsoft.Json;

namespace Seldara.Web.Api.Controllers
{
    public class CLAPP_VIG_BILLETEController : ApiController
    {
        // POST api/<CLAPP_VIG_BILLETEController>
        public IHttpActionResult Post([FromBody] dynamic value)
        {
            Repo repo = new Repo();
            return Ok(repo.CLAPP_OBTENER_VIG_BILLETE());
        }
    }
}

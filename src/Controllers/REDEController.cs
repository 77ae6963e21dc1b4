/*
 * Authenticated POST that passes the string id from the body to the repository's redencion call
 * and replies "ok", or the exception's message when that call throws, in both cases as a plain
 * string.
 */
using System;
using System.Web.Http;
using System.Web.Http.Cors;
using Seldara.Web.Vale.Repositorio;


namespace Seldara.Web.Api.Controllers
{
    [Authorize]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class REDEController : ApiController
    {
        [HttpPost]
        public string Post([FromBody]string id)
        {
            try
            {
                Repo repo = new Repo();
                repo.redencion(id);
                return "ok";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }


        }
    }
}

/*
 * Issues per-customer tokens for callers in the Cliente role: GET returns the token for the
 * signed-in user's own customer number, and POST creates one from the posted customer number,
 * platform and coordinates.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;


namespace Seldara.Web.Api.Controllers
{
    [Authorize(Roles = "Cliente")]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class APIS_TOKENController : ApiController

    {


        public IHttpActionResult Get([FromBody]dynamic value)
        {

            Repo repo = new Repo();

            // The caller's own customer number: a GET may carry no body.
            var token = repo.CLAPP_GET_TOKEN(repo.Clapp_Cliente(User.Identity.Name)[0].NUMCTE);



            return Ok(token);

        }

        public IHttpActionResult Post([FromBody]dynamic value)
        {

            Repo repo = new Repo();
            // The posted numcte must equal the signed-in user's customer number, so a caller can
            // only create a token for their own customer; on a mismatch the call returns 403
            // before anything is written.
            if (repo.Clapp_Cliente(User.Identity.Name)[0].NUMCTE != Convert.ToDecimal(value.numcte))
                return StatusCode(HttpStatusCode.Forbidden);
            var token = repo.CLAPP_CREAR_TOKEN(Convert.ToDecimal(value.numcte), Convert.ToString(value.plataforma), Convert.ToString(value.longitude), Convert.ToString(value.latitude));

            return Ok(token);
        }
    }
}

/*
 * Accepts a POST with any body and always answers with an empty 200 OK without reading the body.
 */
using System;
using System.Web.Http;
using System.Web.Http.Cors;
using Seldara.Web.Vale.Repositorio;

namespace Seldara.Web.Api.Controllers
{
    public class PruebaController:ApiController
    {
        public IHttpActionResult Post([FromBody]Object value)
        {
            Repo repo = new Repo();

            return Ok();
        }
    }
}

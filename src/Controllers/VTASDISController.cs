/*
 * On GET, passes the integer id to the repository's VTADIS call and returns the VTASDIS list as
 * 200 OK. Authorization and any-origin CORS are set on the class, and no exceptions are caught.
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

    public class VTASDISController : ApiController
    {
        [ResponseType(typeof(VTASDIS))]
        public IHttpActionResult Get(int id)
        {
            Repo r = new Repo();

            List<VTASDIS> vtasdis =  r.VTADIS(id);

           

            return Ok(vtasdis);

           
        }
    }
}

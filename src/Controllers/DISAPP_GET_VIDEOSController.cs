/*
 * Returns Repo.videos with 200 OK on POST; the request body is accepted but never read.
 */
using Seldara.Web.Api.Models;
using System.Data.SqlClient;
using System.Web.Http;
using Seldara.Web.Vale.Repositorio;

namespace Seldara.Web.Api.Controllers
{
	public class DISAPP_GET_VIDEOSController : ApiController
	{
		public IHttpActionResult Post([FromBody]dynamic value)
		{
            var r = new Repo();
			return Ok(r.videos());
        }
	}
}

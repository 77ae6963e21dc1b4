/*
 * Returns the result of Repo.CargaHistorialVoldemortDistribuidor for the numdis and zona query
 * values to an authorized caller from any origin.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Controllers;
using System.Web.Http.Results;
using System.Web.Http.Cors;

namespace Seldara.Web.Api.Controllers
{
    public class HistorialVoldemortController : ApiController
    {
        [EnableCorsAttribute("*", "*", "*"), Authorize, ResponseType(typeof(Voldemort))]
        public IHttpActionResult Get(int numdis, int zona)
        {
            Repo repo = new Repo();
            

                // Exceptions from the repository are not caught here and go to Web API's default
                // error handling.
                return Ok(repo.CargaHistorialVoldemortDistribuidor(numdis, zona));
        }
    }
}

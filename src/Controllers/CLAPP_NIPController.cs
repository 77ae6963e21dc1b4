using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Net.Http;
using System.Web.Http.Cors;

using Seldara.Web.Api.Models;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    [Authorize(Roles = "Cliente")]
    [EnableCors(origins: "*", headers: "*", methods: "*", SupportsCredentials = true)]
    public class CLAPP_NIPController : ApiController
    {
        public IHttpActionResult Post([FromBody] dynamic value)
        {
            Repo r = new Repo();
            var num_tarjeta = (decimal)value.num_tarjeta;
            var num_cliente = (decimal)value.num_cliente;
            var nip = (string)value.nip;
        
            string msg = r.CLAPP_UPDATE_NIP(num_tarjeta, num_cliente, nip);


            return Ok(msg);
        }



    }
}

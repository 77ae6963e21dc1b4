/*
 * Lets a signed-in caller in the Cliente role change the NIP of one card. The card number, client
 * number and NIP from the body are first checked against the cards listed for the caller's
 * identity name. Only on a match are they passed to the repository update, and its message is
 * returned.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Net;
using System.Net.Http;
using System.Web.Http.Cors;

using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    [Authorize(Roles = "Cliente")]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class CLAPP_NIPController : ApiController
    {
        public IHttpActionResult Post([FromBody] dynamic value)
        {
            Repo r = new Repo();
            // The body is dynamic, so these casts run at runtime and are where a malformed body
            // fails.
            var num_tarjeta = (decimal)value.num_tarjeta;
            var num_cliente = (decimal)value.num_cliente;
            var nip = (string)value.nip;
            // Only the card registered under the e-mail the caller signed in with.
            if (!r.Clapp_Cliente(User.Identity.Name).Exists(u => u.NUMCTE == num_cliente && u.NUM_TARJETA == num_tarjeta.ToString()))
                return StatusCode(HttpStatusCode.Forbidden);
        
            // The card number is passed on as a decimal, while the check above compares it as
            // text, e.g. 1234 matches "1234".
            string msg = r.CLAPP_UPDATE_NIP(num_tarjeta, num_cliente, nip);


            return Ok(msg);
        }



    }
}

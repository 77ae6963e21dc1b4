/*
 * Serves users in the Cliente role their own record and lets them update a Firebase token. Both
 * actions take the email Base64-encoded as UTF-8 and compare it, ignoring case, with the signed-in
 * name before calling Repo.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Http;

using System.Web.Http;
using System.Web.Http.Cors;

namespace Seldara.Web.Api.Controllers
{
    [Authorize(Roles = "Cliente")]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class CLAPP_USRController : ApiController
    {

        public IHttpActionResult Get(string id)
        {
            Repo repo = new Repo();
            // FromBase64String throws FormatException on malformed input, so a bad id fails before
            // the identity check or any lookup.
            byte[] data = System.Convert.FromBase64String(id);
            string email = System.Text.Encoding.UTF8.GetString(data);
            // Only the caller's own profile.
            if (!email.Equals(User.Identity.Name, StringComparison.OrdinalIgnoreCase))
                return StatusCode(HttpStatusCode.Forbidden);
            List<CLAPP_USUARIO> clapp_cliente = repo.Clapp_Cliente(email);
            return Ok(clapp_cliente);
        }

        public void Post([FromBody]dynamic value)
        {
            Repo repo = new Repo();
            // Only tipo 4 does any work. Other values fall through, and because the action is
            // void, the response is an empty success.
            if (value.tipo == 4)
            {
                string token = value.fbToken;
                byte[] data = System.Convert.FromBase64String((string)value.email);
                string email = System.Text.Encoding.UTF8.GetString(data);
                if (!email.Equals(User.Identity.Name, StringComparison.OrdinalIgnoreCase))
                    throw new HttpResponseException(HttpStatusCode.Forbidden);
                repo.CLAPP_actualizarTokenFirebase(email, token);                            
            }
        }
    }
}

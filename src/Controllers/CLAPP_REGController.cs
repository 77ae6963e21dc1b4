/*
 * Handles two registration steps selected by the body's tipo. Tipo 1 looks up a user by client
 * number, and tipo 2 registers a client number with a card, e-mail and zone. Each of these cases,
 * and an unknown tipo, is returned as a user object with status 200.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Net.Http;
using System.Web.Http.Cors;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    public class CLAPP_REGController : ApiController
    {
       
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Post([FromBody] dynamic value)
        {
            Repo r = new Repo();
            if (value.tipo == 1)
            {
                // The id field changes meaning with tipo: it is the client number here and the
                // card number in the tipo 2 branch.
                decimal numcte = value.id;
                CLAPP_USUARIO usuario = r.Clapp_CARDNAME(numcte);
                return Ok(usuario);
            }
            else
            {
                if (value.tipo == 2)
                {
                    decimal numcte = value.numcte;
                    decimal num_tarjeta = value.id;

                    string email = value.email;

                    int zona = value.zona;

                    CLAPP_USUARIO usuario = r.Clapp_REG(numcte, num_tarjeta, email, zona);
                    return Ok(usuario);
                }
                else
                {
                    // Any other tipo, e.g. 3, gets a fresh user whose ERROR field marks the
                    // request as not handled.
                    CLAPP_USUARIO usuario = new CLAPP_USUARIO();
                    usuario.ERROR = 1984;
                    return Ok(usuario);
                }
            }


        }






    }
}

/*
 * Reads a distributor's WEBDIS record by id and applies partial updates to a distributor's data
 * from a posted JSON body. Each action creates its own Repo. Post first requires the signed-in
 * user's name to equal the posted numdis. It then picks exactly one repository update by the
 * numeric tipo field.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;

namespace Seldara.Web.Api.Controllers
{
    [Authorize]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class WEBDISController : ApiController
    {
        [ResponseType(typeof(WEBDIS))]
        public IHttpActionResult Get(int id)
        {
            Repo repo = new Repo();
            var datos = repo.WEBDIS(id);
            // Returns whatever repo.WEBDIS gives for the id in a 200 response.
            return Ok(datos);
        }
        // POST api/<controller>
        public void Post([FromBody] dynamic value)
        {
            Repo repo = new Repo();
            // Only the signed-in distributor's own account.
            if (Convert.ToString(value.numdis) != User.Identity.Name)
                throw new HttpResponseException(HttpStatusCode.Forbidden);

            // Each branch returns after its single update, so one request changes one thing. A
            // tipo outside 1 to 4 matches no branch and updates nothing.
            if (value.tipo == 1)
            {
                String teldis = value.teldis;
                String celdis = value.celdis;
                String emaildis = value.emaildis;
                // numdis is converted to int here, while the check above compared its string form.
                int numdis = value.numdis;
                repo.actualizardatos(numdis, teldis, celdis, emaildis);
                return;
            }
            if (value.tipo == 2)
            {
                String pass = value.newcondis;
                int numdis = value.numdis;
                repo.actualizarpass(numdis, pass);
                return;
            }
            //Terminos y condiciones
            if (value.tipo == 3)
            {
                // fecnac must be convertible to DateTime, or this dynamic conversion throws before
                // any update runs.
                DateTime fnac = value.fecnac;
                int numdis = value.numdis;
                repo.actualizarTyC(numdis, fnac);
                return;
            }
            //Token
            if (value.tipo == 4)
            {
                String token = value.fbToken;
                int numdis = value.numdis;
                repo.actualizarTokenFirebase(numdis, token);
            }
        }
    }
}

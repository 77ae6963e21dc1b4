using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;

namespace Seldara.Web.Api.Controllers
{
    [EnableCors("*", "*", "*")]
    public class PROMOCIONES_BUENFIN_ACTUALController : ApiController
    {
        public IHttpActionResult Post([FromBody] dynamic value)
        {



            try
            {

                int numero = value.numalm;

                int estilo = value.estilom;


                Repo Repo = new Repo();

                var usr = Repo.BUEN_FIN_PROMO_ACTUAL(numero , estilo);
              
                return Ok(usr);




            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }


        }
    }
}

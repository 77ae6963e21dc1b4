using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System;
using System.Net.Http;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    public class PROMOCIONES_BUENFIN_CHECAAPARADORController : ApiController
    {
        public IHttpActionResult Post([FromBody] dynamic value)
        {



            try
            {

                int numero = value.numalm;

                int estilo = value.estilom;


                Repo Repo = new Repo();

                var usr = Repo.BUEN_FIN_CHECA_APARADOR(numero , estilo);
              
                return Ok(usr);




            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }


        }
    }
}

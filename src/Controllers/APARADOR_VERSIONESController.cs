using System;
using System.Collections.Generic;
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Web.Http;


namespace Seldara.Web.Api.Controllers
{
    /// <summary>
    /// Lists the app versions. On error the exception text is returned with status 200, so clients
    /// have to tell a string apart from a list.
    /// </summary>
    public class APARADOR_VERSIONESController : ApiController
    {
        public IHttpActionResult Post([FromBody] object value)
        {
            try
            {

                Repo repo = new Repo();
                List<APARADOR_VERSION> Datos = repo.APARADOR_GET_VERSIONES();
                
                return Ok(Datos);
            }
            catch (Exception ex)
            {
                return Ok(ex.ToString());
            }
        }
    }
}

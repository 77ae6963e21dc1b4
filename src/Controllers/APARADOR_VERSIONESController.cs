/*
 * Each POST ignores its body, asks a new Repo for the APARADOR_VERSION list and sends that list
 * back as the 200 payload.
 */
using System;
using System.Collections.Generic;
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Web.Http;


namespace Seldara.Web.Api.Controllers
{
    /// <summary>
    /// Lists the app versions. An error answers 500.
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
                // The caught exception is handed to the 500 result, so no partial list is ever
                // returned.
                return InternalServerError(ex);
            }
        }
    }
}

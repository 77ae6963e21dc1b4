/*
 * Each POST builds a new Repo and returns its APARADOR_GET_ALMACENES list with status 200, or a
 * 500 holding whatever exception was thrown.
 */
using System;
using System.Collections.Generic;
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Web.Http;


namespace Seldara.Web.Api.Controllers
{
    public class APARADOR_ALMACENESController : ApiController
    {
        /// <summary>
        /// value is never read, so every body gives the same list.
        /// </summary>
        public IHttpActionResult Post([FromBody] object value)
        {
            try
            {
                Repo repo = new Repo();
                List<ALMACEN> Datos = repo.APARADOR_GET_ALMACENES();

                return Ok(Datos);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }


    }

}

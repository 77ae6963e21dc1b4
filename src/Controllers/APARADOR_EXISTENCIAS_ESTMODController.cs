/*
 * Takes numalm and estilom from the POST body and returns with status 200 the APARADOR_TALLAS list
 * from a new Repo's APPARADOR_EXISTENCIAS_ESTMOD; a failure at any step returns 500.
 */
using System;
using System.Collections.Generic;
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Web.Http;


namespace Seldara.Web.Api.Controllers
{
    public class APARADOR_EXISTENCIAS_ESTMODController : ApiController
    {
        public IHttpActionResult Post([FromBody] object value)
        {
            try
            {
                // numalm must convert to an int and estilom to a long; if either is missing or
                // does not convert, the code throws into the catch.
                int ALMACEN = ((dynamic)value).numalm;
                long ESTILO = ((dynamic)value).estilom;
                Repo repo = new Repo();
                List<APARADOR_TALLAS> Datos = repo.APPARADOR_EXISTENCIAS_ESTMOD(ALMACEN, ESTILO);

                return Ok(Datos);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }
    }

}

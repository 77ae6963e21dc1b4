/*
 * Handles a POST by reading numdis as a long from the JSON body and returning the repository's
 * getAbonoMinimo list of DISABOMIN. Any exception, including one from a missing numdis, gives a
 * 500 that carries it.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    public class DISAPP_GET_ABONOMINIMOController : ApiController
    {
        public IHttpActionResult Post([FromBody]dynamic value)
        {
            try
            {
                long numDis = value.numdis;
                Repo repo = new Repo();
                List<DISABOMIN> result = repo.getAbonoMinimo(numDis);
                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

    }
}

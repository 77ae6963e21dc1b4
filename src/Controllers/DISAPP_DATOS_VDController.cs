/*
 * Handles a POST by reading numdis and numcte from the JSON body and returning the repository's
 * DISAPP_DATOS_VD list, or a 500 with the exception on failure.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    public class DISAPP_DATOS_VDController : ApiController
    {
        public IHttpActionResult Post([FromBody]dynamic value)
        {
            try
            {
                int numdis = value.numdis;
                decimal numcte = value.numcte;

                Repo repo = new Repo();
                // The repository takes numcte first and numdis second, the reverse of the order in
                // which they are read above.
                List<DISAPP_DATOS_VD> result = repo.DISAPP_OBTENER_DATOS_VD(numcte, numdis);
                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

    }
}

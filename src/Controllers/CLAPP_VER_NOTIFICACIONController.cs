/*
 * Handles a POST whose JSON body carries a customer number and an action code. Action 1 marks that
 * customer's notifications as seen, and any other value asks the repository how many are still
 * unseen. Either way the reply is a one-item list of CLAPP_VISTAS.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using Newtonsoft.Json;

namespace Seldara.Web.Api.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class CLAPP_VER_NOTIFICACIONController : ApiController
    {
        // POST api/<CLAPP_VER_NOTIFICACIONController>
        public IHttpActionResult Post([FromBody] dynamic value)
        {
            try
            {
                // Both fields are read through the dynamic binder, so a missing field or an empty
                // body throws here and ends in the catch as a 500.
                decimal numcte = value.numcte;
                int accion = value.accion;
                List<CLAPP_VISTAS> registros = new List<CLAPP_VISTAS>();
                if (accion == 1)
                {
                    Repo repo = new Repo();
                    repo.UpdateNotificacionesVistas(numcte);
                    // After the update the count is reported as 0 without querying the repository
                    // again.
                    registros.Add(new CLAPP_VISTAS { MSJ_NO_VISTOS = 0 });
                    return Ok(registros);
                }
                else
                {
                    Repo repo = new Repo();
                    int noVistos = repo.VerficiarNotificacionesNoVistas(numcte);
                    registros.Add(new CLAPP_VISTAS { MSJ_NO_VISTOS = noVistos });
                    return Ok(registros);
                }

            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }


    }
}

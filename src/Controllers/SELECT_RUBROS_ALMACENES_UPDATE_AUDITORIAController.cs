/*
 * Handles a POST that wraps an INSERT_UPDATE_AUDITORIA record. It deserializes the record, passes
 * it to insertUpdateAuditoria and returns the repository's string reply as 200 OK. Failures become
 * a 500.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    public class SELECT_RUBROS_ALMACENES_UPDATE_AUDITORIAController : ApiController
    {
        public IHttpActionResult Post([FromBody] dynamic value)
        {
            try
            {
                // The record arrives as a JSON string in the body's valor field, so it is parsed a
                // second time below.
                string json = Convert.ToString(value.valor);
                Repo repo = new Repo();

                INSERT_UPDATE_AUDITORIA auditoria = JsonConvert.DeserializeObject<INSERT_UPDATE_AUDITORIA>(json);

                string result = repo.insertUpdateAuditoria(auditoria);

                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }
    }
}

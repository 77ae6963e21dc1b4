using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Web.Mvc;
using System.Net.Http.Headers;
using System.Data.OleDb;

namespace Seldara.Web.Api.Controllers
{
    public class RUBROS_AUDITORIAController : ApiController
    {
        /// <summary>
        /// Expects a JSON body holding an integer "auditoria", e.g. {"auditoria": 5}.
        /// </summary>
        public IHttpActionResult Post([FromBody] dynamic value)
        {
            try
            {
                // A missing body or a value that cannot convert to int throws here, and the catch
                // below answers it with 500.
                int Id = value.auditoria;
                Repo r = new Repo();
                List<RUBROS_AUDITORIAS> lista = r.RUBROS_AUDITORIA(Id);
                return Ok(lista);
            }
            catch (Exception es)
            {
                return InternalServerError(es);
            }
        }
    }
}

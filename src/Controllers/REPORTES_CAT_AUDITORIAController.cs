/*
 * Answers a bodiless POST with the REPORTES_CAT_AUDITORIA list that a fresh Repo returns, sent as
 * 200 OK.
 */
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
    public class REPORTES_CAT_AUDITORIAController : ApiController
    {
        public IHttpActionResult Post()
        {
            try
            {
                Repo r = new Repo();
                List<REPORTES_CAT_AUDITORIA> lista = r.reportesCatAUDITORIA();
                return Ok(lista);
            }
            catch (Exception es)
            {
                // Failures also return 200, so callers can tell them apart only because the body
                // is a string, not a list.
                return Ok(es.Message + " error controller");
            }
        }

    }
}

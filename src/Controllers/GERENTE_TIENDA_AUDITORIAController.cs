/*
 * Reads a user number from the POST body, passes it to Repo.gerenteTiendaAuditoria and returns its
 * result as a 200 response.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using Newtonsoft.Json;

namespace Seldara.Web.Api.Controllers
{
    public class GERENTE_TIENDA_AUDITORIAController : ApiController
    {
        public IHttpActionResult Post([FromBody] dynamic value )
        {
            try
            {
                // A missing or non-numeric usuario member throws, which gives a 500 response.
                int usuario = value.usuario;    

                Repo repo = new Repo();
                var resultado = repo.gerenteTiendaAuditoria(usuario);
                return Ok(resultado);

            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
            
        }
    }
}

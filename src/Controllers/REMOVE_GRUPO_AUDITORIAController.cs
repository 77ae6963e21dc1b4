/*
 * Takes integer id and usuario from a JSON POST body, passes them to the repository's removeGrupos
 * and returns the string it gives back as 200 OK; any exception becomes a 500 response.
 */
using System;
using System.Web.Http;
using System.Web.Http.Cors;
using Seldara.Web.Vale.Repositorio;
using Seldara.Web.Api.Models;

namespace Seldara.Web.Api.Controllers
{
    public class REMOVE_GRUPO_AUDITORIAController:ApiController
    {
        public IHttpActionResult Post([FromBody]dynamic value)
        {
            try
            {
                int id = value.id;
                int usuario = value.usuario;

                Repo repo = new Repo();
                string resultado = repo.removeGrupos(id, usuario);
                return Ok(resultado);

            }
            catch(Exception ex)
            {
                return InternalServerError(ex);
            }
        }
    }
}

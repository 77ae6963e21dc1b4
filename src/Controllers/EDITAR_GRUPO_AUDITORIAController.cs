using System;
using System.Net.Http;
using System.Web.Http;
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using Newtonsoft.Json;

namespace Seldara.Web.Api.Controllers
{
    public class EDITAR_GRUPO_AUDITORIAController : ApiController
    {
        public IHttpActionResult Post([FromBody] dynamic value )
        {
            try
            {
                string lista = Convert.ToString(value.lista);
                GRUPO_EDIT_CALIFICACION model = new GRUPO_EDIT_CALIFICACION();
                Repo repo = new Repo();
                model = JsonConvert.DeserializeObject<GRUPO_EDIT_CALIFICACION>(lista);

                var data = repo.updateGrupos(model);
               
                return Ok(data);

            }
            catch
            {
                return null;
            }
            
        }
    }
}

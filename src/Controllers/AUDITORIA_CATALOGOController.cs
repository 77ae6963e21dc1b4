/*
 * Receives an audit catalogue entry as JSON in the lista field of the POST body, deserializes it
 * with Newtonsoft.Json and passes it to Repo.auditoriaCatalogo, returning that method's string
 * result to the caller.
 */
using Seldara.Web.Api.Models;

using Seldara.Web.Vale.Repositorio;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    public class AUDITORIA_CATALOGOController : ApiController
    {
        

        // POST api/<controller> 
        public string Post([FromBody] dynamic value)
        {
            try
            {
                //variables

                string json = Convert.ToString(value.lista);
                AUDITORIA_CATALOGO rubro = new AUDITORIA_CATALOGO();
                rubro = JsonConvert.DeserializeObject<AUDITORIA_CATALOGO>(json);
                Repo repo = new Repo();
                return repo.auditoriaCatalogo(rubro);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
    }
}

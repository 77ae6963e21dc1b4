/*
 * Serves one POST endpoint that reads a numeric tipo from the JSON body and passes selected string
 * fields to one of four Repo queries, returning the query result as 200 OK. Tipo 1 queries by
 * campo, 2 and 4 filter by the same six structure fields, and 3 fetches by id and color.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Web.Http;
using System.Web.Http.Cors;

namespace Seldara.Web.Api.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class CLAPP_ArtController : ApiController
    {
        // POST api/<controller>
        public IHttpActionResult Post([FromBody]dynamic value)
        {
            // A fresh Repo is built for every request.
            Repo repo = new Repo();
            // The branches are tested in order against integer literals, so a JSON number 1 for
            // tipo selects this branch.
            if (value.tipo == 1)
            {
                string campo = value.campo;
                var resultado = repo.Clapp_Campos(campo);
                return Ok(resultado);
            }
            else if (value.tipo == 2)
            {
                string marca = value.marca;
                string giro = value.giro;
                string division = value.division;
                string depto = value.depto;
                string linea = value.linea;
                string sublinea = value.sublinea;
                var resultado = repo.Clapp_getArticulosEstruc(marca, giro, division, depto, linea, sublinea);
                return Ok(resultado);
            }
            else if (value.tipo == 3)
            {
                string id = value.id;
                string color = value.color;
                var resultado = repo.Clapp_getArticulo(id, color);
                return Ok(resultado);

            }
            else if (value.tipo == 4)
            {
                // This branch reads the same six fields as branch 2; only the repository method it
                // calls differs.
                string marca = value.marca;
                string giro = value.giro;
                string division = value.division;
                string depto = value.depto;
                string linea = value.linea;
                string sublinea = value.sublinea;
                var resultado = repo.Clapp_getArticulosEstruc10(marca, giro, division, depto, linea, sublinea);
                return Ok(resultado);
            }

                // Any tipo other than 1 to 4 runs no query and still returns 200 OK with an empty
                // body.
                return Ok();
        }
    }
}

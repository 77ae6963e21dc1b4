/*
 * Reads listaobj from the POST body as PruebaGenModelo entries and returns each entry's rubro with
 * a photo count, or the exception text on failure, as 200 OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Cors;
using Seldara.Web.Vale.Repositorio;
using Seldara.Web.Api.Models;

using Newtonsoft.Json;

namespace Seldara.Web.Api.Controllers
{
    public class PruebaGenListasController : ApiController
    {
        public IHttpActionResult Post([FromBody]dynamic value)
        {
            string resp = "";
            try
            {
                List<PruebaGenModelo> items = JsonConvert.DeserializeObject<List<PruebaGenModelo>>((string)Convert.ToString(value.listaobj));

                foreach (var emp in items)
                {
                    // The count comes from the first entry with the same rubro, so two A entries
                    // with 2 and 5 photos give "A:2,A:2,".
                    resp = resp + emp.rubro + ":" + items.Where(x => x.rubro == emp.rubro).FirstOrDefault().lista_fotos.Count().ToString() + ",";
                }
            }
            catch (Exception ex)
            {
                resp = ex.ToString();
            }

            return Ok(resp);
        }
    }
}

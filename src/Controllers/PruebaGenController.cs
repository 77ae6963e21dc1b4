/*
 * Deserializes the POST body as a list of strings and returns the items joined by commas, or the
 * exception text if anything fails; both come back as 200 OK.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Cors;
using Seldara.Web.Vale.Repositorio;

using Newtonsoft.Json;

namespace Seldara.Web.Api.Controllers
{
    public class PruebaGenController:ApiController
    {
        public IHttpActionResult Post([FromBody]dynamic value)
        {
            string resp = "";
            try
            {
                List<string> items = JsonConvert.DeserializeObject<List<String>>(value);

                foreach (var emp in items)
                {
                    // Every item gets a trailing comma: ["a","b"] yields "a,b,".
                    resp = resp + emp + ",";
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

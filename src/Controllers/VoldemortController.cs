/*
 * Wraps the repository's Voldemort operations. GET lists them by numdis and zona, DELETE removes
 * one by id and returns the repository's result, and POST checks four body fields before
 * inserting. All three actions require authorization, and only GET enables any-origin CORS.
 */
using Seldara.Web.Vale.Repositorio;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using Seldara.Web.Api.Models;
using System.Web.Http.Description;

namespace Seldara.Web.Api.Controllers
{
    public class VoldemortController : ApiController
    {
        [Authorize]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [ResponseType(typeof(Voldemort))]
        public IHttpActionResult Get(int numdis, int zona)
        {
            Repo repo = new Repo();
            List<Voldemort> stock = repo.CargaListaVoldemortDistribuidor(numdis, zona);

            return Ok(stock);
        }


        [Authorize]
        [HttpDelete]
        public IHttpActionResult Delete(int id)
        {
            Repo repo = new Repo();

            return Ok(repo.EliminaVoldemort(id));
        }

        [Authorize]
        [HttpPost]
        public string Post([FromBody] dynamic value)
        {
            try
            {
                Repo repo = new Repo();

                int numdis = value.numdis;
                string numcte = value.numcte;
                decimal monto = value.monto;
                int zona = value.zona;

                // A zero numdis, monto or zona, or an empty numcte, stops the insert with this
                // message. For example, monto 0 is rejected even when the other fields are filled.
                if (numdis == 0 || numcte == "" || monto == 0 || zona == 0)
                    return "Debe Llenar todos los campos.";



                return repo.insertaVoldemort(numdis, numcte, monto, zona);
            }
            catch (Exception ex)
            {

                // Exceptions, including a body field that cannot convert to its declared type,
                // return only their message text as a normal string response, not as an error
                // status.
                return ex.Message;
            }

        }

    }
}

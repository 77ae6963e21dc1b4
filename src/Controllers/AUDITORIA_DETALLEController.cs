/*
 * Handles POST requests whose dynamic body carries an opcion selector: option 1 copies the audit
 * detail fields (rubro, audit id, numalm, valor, comentario, foto and creating user) into typed
 * locals, and option 2 has an empty branch.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    public class AUDITORIA_DETALLEController : ApiController
    {
        

        // POST api/<controller>
        public void Post([FromBody] dynamic value)
        {
            try
            {
                //variables
               
                if (value.opcion == 1)
                {
                    Repo repo = new Repo();
                    // Assigning a dynamic member to a typed local converts it at run time, so a
                    // field that cannot be converted throws here, and the catch block rethrows it.
                    int id_rubro = value.id_rubro;
                    int id_audit = value.id_auditoria;
                    int numalm = value.numalm;
                    string valor = value.valor;
                    string comentario = value.comentario;
                    string foto = value.foto;
                    int user = value.usuario_alta;
                    

                    
                }
                else if (value.opcion == 2)
                {
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
          
        }
    }
}

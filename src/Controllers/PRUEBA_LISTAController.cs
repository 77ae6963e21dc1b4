/*
 * Turns the lista member of a POST body into AUDITORIAS_DETALLE_COPIA items, hands the whole list
 * to the repository's auditoriasTransaccionBool and sends back the ENCABEZADO_DETALLE_AUDITORIA it
 * produces as the response body.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Cors;

using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using Newtonsoft.Json;


namespace Seldara.Web.Api.Controllers
{
    public class PRUEBA_LISTAController : ApiController
    {
        public ENCABEZADO_DETALLE_AUDITORIA Post([FromBody]dynamic value)
        {
            try
            {
                // Converting to string yields JSON text whether lista arrives as an array or as a
                // string holding JSON, so both forms deserialize below.
                string objeto_lista = Convert.ToString(value.lista);
                    Repo repo = new Repo();

                List<AUDITORIAS_DETALLE_COPIA> items = JsonConvert.DeserializeObject<List<AUDITORIAS_DETALLE_COPIA>>(objeto_lista);

                ENCABEZADO_DETALLE_AUDITORIA resultado = repo.auditoriasTransaccionBool(items);
                 if (resultado != null) { 
                            return resultado; 
                        } 
                        else { 
                            return null; 
                        } 

                
            }
            catch(Exception e)
            {
                throw e;
            }
            

        }
    }
}

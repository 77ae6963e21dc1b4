/*
 * Handles an HTTP POST whose body is bound as dynamic, reading its fields into int and decimal
 * locals; any failure while reading is passed on to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Seldara.Web.Vale.Repositorio;

namespace Seldara.Web.Api.Controllers
{
    public class AUDITORIAS_ENCController : ApiController
    {

        /// <summary>
        /// Because the method returns void, Web API answers a successful call with an empty 204
        /// response.
        /// </summary>
        public void Post([FromBody] dynamic value)
        {

            try
            {

                var repo = new Repo();

                // Each assignment converts a dynamic member at run time, so a missing field or a
                // value that cannot become int or decimal throws here.
                int idAuditoria = value.id_auditoria;

                int numAlm = value.numalm;

                decimal totCumple = value.tot_cumple;

                decimal totNoCumple = value.tot_no_cumple;

                decimal totIntermedio = value.tot_intermedio;

                decimal totCalificacion = value.tot_calificacion;

                int usuarioAlta = value.usuario_alta;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}

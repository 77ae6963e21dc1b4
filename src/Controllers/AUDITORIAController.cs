/*
 * Web API controller whose POST action reads a dynamically bound JSON body, branches on its opcion
 * value (1, 2 or 3), and copies that option's audit fields into typed locals.
 */
using Seldara.Web.Vale.Repositorio;
using System;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace Seldara.Web.Api.Controllers
{
    public class AUDITORIAController : ApiController
    {




        public void Post([FromBody] dynamic value)
        {
            try
            {
                // An opcion other than 1, 2 or 3 matches no branch, and the request finishes
                // without error.
                if (value.opcion == 1)
                {
                    Repo Repo = new Repo();

                    // Converting a dynamic member to int happens at runtime and throws if the
                    // field cannot convert.
                    int usuario_alta = value.usuario_alta;
                    string auditoria = value.auditoria;


                }

                else if (value.opcion == 2 )
                {
                    Repo Repo = new Repo();

                    int id_auditoria = value.id_auditoria;

                }

                else if ( value.opcion == 3)
                {
                    Repo Repo = new Repo();

                    int id_auditoria = value.id_auditoria;
                    int usuario_alta = value.usuario_alta;
                    string auditoria = value.auditoria;

                }






            }

            catch (Exception e)
            {

                // Any exception from binding or conversion is rethrown to the Web API pipeline.
                throw e;
            }



        }



    }
}

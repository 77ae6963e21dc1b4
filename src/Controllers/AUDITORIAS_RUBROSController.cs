/*
 * Accepts a POST body as a dynamic object and, depending on its opcion value of 1, 2 or 3, builds
 * a Repo and reads a different set of integer fields; any other opcion value matches none of the
 * three checks.
 */
using Seldara.Web.Vale.Repositorio;
using System;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    public class AUDITORIAS_RUBROSController : ApiController
    {
        



        public void Post([FromBody]dynamic value)
        {

            try
            {
                // The checks are separate ifs, but opcion holds one value, so a request enters at
                // most one branch.
                if (value.opcion == 1)
                {
                    Repo repo = new Repo();

                    // Assigning a dynamic member to int is bound at runtime; a member that cannot
                    // convert throws, and the catch below passes that exception on.
                    int id_auditoria = value.id_auditoria;
                    int id_rubro = value.id_rubro;
                    int usuario_alta = value.usuario_alta;
                    int estatus = value.estatus;
                }

                if (value.opcion == 2)
                {
                    Repo repo = new Repo();

                    int id_auditoria = value.id_auditoria;
                    int id_rubro = value.id_rubro;
                }

                // Option 3 reads usuario_modifica where option 1 reads usuario_alta, while option
                // 2 reads only the two ids.
                if (value.opcion == 3)
                {
                    Repo repo = new Repo();

                    int id_auditoria = value.id_auditoria;
                    int id_rubro = value.id_rubro;
                    int usuario_modifica = value.usuario_modifica;
                    int estatus = value.estatus;
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
    }
}

/*
 * Handles HTTP POST bodies read as dynamic objects, picking a branch by the numeric opcion field;
 * each branch creates a Repo and reads its own fields as integers.
 */
using System;
using Seldara.Web.Vale.Repositorio;

namespace Seldara.Web.Api.Controllers
{
    public class RUBROS_CALIFICACION_AUDITORIAController : System.Web.Http.ApiController

    {
        public void Post([System.Web.Http.FromBody] dynamic value)
        {
            try
            {
                // Comparisons and int assignments bind at runtime, so a missing or non-numeric
                // field throws here rather than at compile time; other opcion values match no
                // branch.
                if (value.opcion == 1)
                {
                    var repo = new Repo();

                    int id_rubro = value.id_rubro;
                    int id_cat_calificacion = value.id_cat_calificacion;
                    int usuario_alta = value.usuario_alta;
                    int estatus = value.estatus;
                }
                else if (value.opcion == 2)
                {
                    var repo = new Repo();

                    int id_rubro = value.id_rubro;
                }
                else if (value.opcion == 3)
                {
                    var repo = new Repo();

                    int id_rubro = value.id_rubro;
                    int id_cat_calificacion = value.id_cat_calificacion;
                    int estatus = value.estatus;
                }

            }
            catch (Exception e)
            {
                throw e;
            }
        }
   }
}

/*
 * Deserializes the lista field of a POST body into a NUEVA_CALIFICACION_AUDITORIA and returns the
 * string that Repo.NuevaCalificacion gives for it.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using Newtonsoft.Json;
using System;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;

namespace Seldara.Web.Api.Controllers
{
    public class NUEVA_CALIFICACION_AUDITORIAController : ApiController
	{


	
		public string Post([FromBody] dynamic value)
		{
			try
			{
				// lista may arrive as a nested object or as a JSON string, and either way this
				// yields JSON text for the deserializer.
				string lista = Convert.ToString(value.lista);

				

				NUEVA_CALIFICACION_AUDITORIA calificacion = JsonConvert.DeserializeObject<NUEVA_CALIFICACION_AUDITORIA>(lista);

                Repo Repo = new Repo();

				return Repo.NuevaCalificacion(calificacion);

			}

		

			catch (Exception ex)
			{
				throw ex;
			}

			
		}

	}
}

/*
 * Web API controller, open to cross-origin calls from any origin, that declares no actions.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Net.Http;
using System.Web.Http.Cors;

using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class CLAPP_ENVIAR_CORREOController : ApiController
    {

    
    }
}

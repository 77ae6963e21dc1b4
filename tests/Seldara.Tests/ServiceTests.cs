/*
 * Checks routes the controllers answer by themselves, plus the host's token and authorization
 * handling, against the shared running service. Requests go through the fixture's Post, Get and
 * RequestToken, and Json asserts a 200 before parsing the body.
 */
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Seldara.Tests.ServiceFixture;

namespace Seldara.Tests
{
    /// <summary>Routes that the controllers answer alone, and the host's sign-in plumbing.</summary>
    [Collection("service")]
    public class ServiceTests
    {
        private readonly ServiceFixture service;

        public ServiceTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public async Task PruebaGenEchoesTheItemsOfTheArrayInTheString()
        {
            // The body is a JSON string that holds a JSON array: the array is serialized here and
            // Post serializes that text again. The answer lists each item followed by a comma, so
            // ["a","b"] gives "a,b,".
            var answer = await Json(service.Post("PruebaGen", JsonConvert.SerializeObject(new[] { "a", "b" })));
            Assert.Equal("a,b,", (string)answer);
        }

        [Fact]
        public async Task PruebaGenListasCountsThePhotosOfEachRubro()
        {
            // Empty photo objects are enough, because only the number of photos per rubro is
            // checked: two for PISOS and none for CAJAS.
            var lista = new object[]
            {
                new { rubro = "PISOS", lista_fotos = new object[] { new { }, new { } } },
                new { rubro = "CAJAS", lista_fotos = new object[0] }
            };
            // listaobj carries the list as serialized text, not as a nested array.
            var answer = await Json(service.Post("PruebaGenListas", new { listaobj = JsonConvert.SerializeObject(lista) }));
            Assert.Equal("PISOS:2,CAJAS:0,", (string)answer);
        }

        [Fact]
        public async Task PruebaAnswersAnEmptySuccess()
        {
            var response = await service.Post("Prueba", new { });
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // A successful answer with no body reads as an empty string.
            Assert.Equal("", await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Each row gives a route, a body in relaxed JSON (unquoted keys, single quotes) that
        /// JObject.Parse accepts, and the field to corrupt.
        /// </summary>
        [Theory]
        [InlineData("AUDITORIA", "{opcion:1, usuario_alta:7, auditoria:'GENERAL'}", "usuario_alta")]
        [InlineData("AUDITORIAS_RUBROS", "{opcion:1, id_auditoria:1, id_rubro:2, usuario_alta:7, estatus:1}", "id_rubro")]
        [InlineData("AUDITORIA_DETALLE", "{opcion:1, id_rubro:2, id_auditoria:1, numalm:101, valor:'SI', comentario:'', foto:'', usuario_alta:7}", "numalm")]
        [InlineData("RUBROS_CALIFICACION_AUDITORIA", "{opcion:1, id_rubro:2, id_cat_calificacion:3, usuario_alta:7, estatus:1}", "estatus")]
        [InlineData("AUDITORIAS_ENC", "{id_auditoria:1, numalm:101, tot_cumple:1.5, tot_no_cumple:0, tot_intermedio:0, tot_calificacion:1.5, usuario_alta:7}", "tot_cumple")]
        public async Task TheVoidAuditPostsReadTheirFieldsAndFailOnOneThatDoesNotConvert(string route, string body, string field)
        {
            var stored = await service.Post(route, JObject.Parse(body));
            Assert.Equal(HttpStatusCode.NoContent, stored.StatusCode);

            var wrong = JObject.Parse(body);
            // Only one field changes, to a non-numeric string. The earlier 204 shows the rest of
            // the body is accepted, so the 500 comes from that one field.
            wrong[field] = "siete";
            Assert.Equal(HttpStatusCode.InternalServerError, (await service.Post(route, wrong)).StatusCode);
        }

        [Fact]
        public async Task AnAuthorizedRouteRefusesARequestWithoutAValidToken()
        {
            // Both a missing Authorization header and a malformed bearer token must get 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await service.Get("WEBDIS/100001")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await service.Get("WEBDIS/100001", "not-a-token")).StatusCode);
        }

        [Fact]
        public async Task TheTokenEndpointRefusesAnUnknownGrantType()
        {
            // Sends only a grant_type that the token endpoint does not handle.
            var response = await service.RequestToken(("grant_type", "client_credentials"));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            // The refusal comes as a JSON object whose "error" member names the reason.
            Assert.Equal("unsupported_grant_type", (string)JObject.Parse(await response.Content.ReadAsStringAsync())["error"]);
        }
    }
}

using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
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
            var answer = await Json(service.Post("PruebaGen", JsonConvert.SerializeObject(new[] { "a", "b" })));
            Assert.Equal("a,b,", (string)answer);
        }

        [Fact]
        public async Task PruebaGenListasCountsThePhotosOfEachRubro()
        {
            var lista = new object[]
            {
                new { rubro = "PISOS", lista_fotos = new object[] { new { }, new { } } },
                new { rubro = "CAJAS", lista_fotos = new object[0] }
            };
            var answer = await Json(service.Post("PruebaGenListas", new { listaobj = JsonConvert.SerializeObject(lista) }));
            Assert.Equal("PISOS:2,CAJAS:0,", (string)answer);
        }

        [Fact]
        public async Task PruebaAnswersAnEmptySuccess()
        {
            var response = await service.Post("Prueba", new { });
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AuditoriaReadsItsFieldsAndFailsOnOneThatDoesNotConvert()
        {
            var stored = await service.Post("AUDITORIA", new { opcion = 1, usuario_alta = 7, auditoria = "GENERAL" });
            Assert.Equal(HttpStatusCode.NoContent, stored.StatusCode);

            var refused = await service.Post("AUDITORIA", new { opcion = 1, usuario_alta = "siete", auditoria = "GENERAL" });
            Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
        }

        [Fact]
        public async Task AnAuthorizedRouteRefusesARequestWithoutAValidToken()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, (await service.Get("WEBDIS/100001")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await service.Get("WEBDIS/100001", "not-a-token")).StatusCode);
        }

        [Fact]
        public async Task TheTokenEndpointRefusesAnUnknownGrantType()
        {
            var response = await service.RequestToken(("grant_type", "client_credentials"));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("unsupported_grant_type", (string)Newtonsoft.Json.Linq.JObject.Parse(await response.Content.ReadAsStringAsync())["error"]);
        }
    }
}

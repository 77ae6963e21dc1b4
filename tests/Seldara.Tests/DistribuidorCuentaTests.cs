/*
 * Exercises the distributor side of the service through the shared fixture's token endpoint and
 * routes: password and refresh-token sign-in, the WEBDIS profile read and its typed updates, the
 * MCDIS credit figures, the cut lists and charge tables, and the DISAPP_ routes. Each test signs
 * in again through SignIn, so tokens are never shared between tests. The DISAPP_ routes are posted
 * without any token and still answer. The two tests that write use distributors 100003 and 100006,
 * which no other test here reads. The credit figures asserted in MCDIS reappear in
 * DISAPP_DATOS_VD, so those two tests check each other.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Seldara.Tests.ServiceFixture;

namespace Seldara.Tests
{
    /// <summary>
    /// Distributor sign-in, account and the zone databases' routes, on the rows of
    /// tests/seed/10_distribuidores.sql.
    /// </summary>
    [Collection("service")]
    public class DistribuidorCuentaTests
    {
        /// <summary>
        /// One fixture instance is shared by every class in the "service" collection, and xUnit
        /// runs that collection's tests one after another.
        /// </summary>
        private readonly ServiceFixture service;

        public DistribuidorCuentaTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Returns the parsed token answer whatever the status, so a caller can read either
        /// access_token or the error fields from the same object.
        /// </summary>
        private async Task<JObject> SignIn(string numdis, string password)
        {
            var response = await service.RequestToken(("grant_type", "password"), ("username", numdis), ("password", password));
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Signs in as 100001 on every call. A failed sign-in would surface here as a null token
        /// rather than as an exception.
        /// </summary>
        private async Task<string> Token() => (string)(await SignIn("100001", "clave1"))["access_token"];

        [Fact]
        public async Task SignInGivesAUserTokenThatARefreshTokenRenews()
        {
            var answer = await SignIn("200002", "clave2");
            var token = (string)answer["access_token"];
            // The distributor's own profile answers OK, which proves that the new access token is
            // accepted.
            Assert.Equal(HttpStatusCode.OK, (await service.Get("WEBDIS/200002", token)).StatusCode);
            // Role "user", not "Cliente": the customer routes refuse it.
            Assert.Equal(HttpStatusCode.Unauthorized, (await service.Get("CLAPP_USR/eA==", token)).StatusCode);

            // The refresh_token from the first answer is exchanged without the password. The new
            // access token must differ from the first one and must work on the same route.
            var renewed = JObject.Parse(await (await service.RequestToken(("grant_type", "refresh_token"), ("refresh_token", (string)answer["refresh_token"]))).Content.ReadAsStringAsync());
            Assert.NotEqual(token, (string)renewed["access_token"]);
            Assert.Equal(HttpStatusCode.OK, (await service.Get("WEBDIS/200002", (string)renewed["access_token"])).StatusCode);
        }

        [Fact]
        public async Task SignInWithAWrongPasswordIsRefused()
        {
            // The password belongs to a real distributor, but not to this one. The refusal is a
            // 400 with the OAuth "invalid_grant" code rather than a 401.
            var response = await service.RequestToken(("grant_type", "password"), ("username", "100001"), ("password", "clave2"));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            var answer = JObject.Parse(await response.Content.ReadAsStringAsync());
            Assert.Equal("invalid_grant", (string)answer["error"]);
            Assert.Equal("El Nombre de Usuario o Contraseña es Incorrecto.", (string)answer["error_description"]);
            // A username that is not a distributor number is refused with the same error code.
            Assert.Equal("invalid_grant", (string)(await SignIn("maria", "clave1"))["error"]);
        }

        [Fact]
        public async Task WebdisGivesTheProfileWithItsZone()
        {
            var token = await Token();
            var dis = (await Json(service.Get("WEBDIS/100001", token))).Single();
            Assert.Equal(100001, (int)dis["NUMDIS"]);
            Assert.Equal("MARIA GARCIA LOPEZ", (string)dis["NOMDIS"]);
            Assert.Equal("AV. JUAREZ 100, CENTRO", (string)dis["DIRDIS"]);
            Assert.Equal("6671100001", (string)dis["CELDIS"]);
            Assert.Equal("maria@example.com", (string)dis["EMAILDIS"]);
            Assert.Equal(new DateTime(1985, 2, 14), (DateTime)dis["FECNACDIS"]);
            Assert.Equal(1, (int)dis["ACEPTO_TYC"]);
            Assert.Equal(1, (int)dis["ZONA"]);
            Assert.Equal("5%", (string)dis["BONIF"]);
            Assert.Equal(11, (int)dis["USRDIS"]);
            // A token for 100001 can read another distributor's profile here. Posting for another
            // distributor, by contrast, is Forbidden in the password test.
            Assert.Equal(2, (int)(await Json(service.Get("WEBDIS/200002", token))).Single()["ZONA"]);
        }

        [Fact]
        public async Task WebdisPostUpdatesTheProfileTheTermsAndTheFirebaseToken()
        {
            var token = (string)(await SignIn("100003", "clave3"))["access_token"];
            var posts = new object[]
            {
                new { tipo = 1, numdis = 100003, teldis = "6670001111", celdis = "6670002222", emaildis = "laura@correo.example" },
                new { tipo = 3, numdis = 100003, fecnac = "1990-05-03T14:20:00" },
                new { tipo = 4, numdis = 100003, fbToken = "firebase-token-100003" }
            };
            // tipo selects which fields a post changes: 1 sets the contact fields, 3 sets the
            // birth date and 4 sets the Firebase token. Every post must answer 204, and they run
            // in this order.
            foreach (var post in posts)
                Assert.Equal(HttpStatusCode.NoContent, (await service.Post("WEBDIS", post, token)).StatusCode);

            var dis = (await Json(service.Get("WEBDIS/100003", token))).Single();
            Assert.Equal("6670001111", (string)dis["TELDIS"]);
            Assert.Equal("6670002222", (string)dis["CELDIS"]);
            Assert.Equal("laura@correo.example", (string)dis["EMAILDIS"]);
            // The birth date was sent at 14:20 but reads back as midnight, so only the date is
            // kept.
            Assert.Equal(new DateTime(1990, 5, 3), (DateTime)dis["FECNACDIS"]);
            // The Firebase token is never read back; only the 204 answer covers tipo 4.
            Assert.Equal(1, (int)dis["ACEPTO_TYC"]);
        }

        [Fact]
        public async Task WebdisPostChangesThePasswordSignInChecks()
        {
            // Another distributor's token changes nothing.
            Assert.Equal(HttpStatusCode.Forbidden, (await service.Post("WEBDIS", new { tipo = 2, numdis = 100006, newcondis = "ajena" }, await Token())).StatusCode);
            // The same tipo 2 post succeeds with the owner's own token. Only the distributor it
            // names can change its password.
            var token = (string)(await SignIn("100006", "clave6"))["access_token"];
            Assert.Equal(HttpStatusCode.NoContent, (await service.Post("WEBDIS", new { tipo = 2, numdis = 100006, newcondis = "nueva6" }, token)).StatusCode);

            // The profile's CONDIS reads back the new value. The old password then fails to sign
            // in while the new one succeeds.
            Assert.Equal("nueva6", (string)(await Json(service.Get("WEBDIS/100006", token))).Single()["CONDIS"]);
            Assert.NotNull((await SignIn("100006", "nueva6"))["access_token"]);
            Assert.Equal("invalid_grant", (string)(await SignIn("100006", "clave6"))["error"]);
        }

        [Fact]
        public async Task McdisGivesTheCreditOfADistributorInEachZone()
        {
            var token = await Token();
            // Zone 1: limit 8000 less balances 3000 + 500; the latest cut's minimum 850.25 rounded up;
            // only the live, unused vouchers of zone 1 (1200).
            var uno = (await Json(service.Get("MCDIS/100004", token))).Single();
            // NUMDIS comes back as 4, not as the 100004 used in the route.
            Assert.Equal(4, (int)uno["NUMDIS"]);
            Assert.Equal(8000m, (decimal)uno["LIMITEDIS"]);
            // 8000 − 3000 − 500 = 4500.
            Assert.Equal(4500m, (decimal)uno["SALDISPDIS"]);
            Assert.Equal(851m, (decimal)uno["ABOMIN"]);
            Assert.Equal(new DateTime(2024, 6, 30), (DateTime)uno["FECCOR"]);
            Assert.Equal(1200m, (decimal)uno["SALDOVD"]);
            // SALDOFINAL is the available balance less the vouchers: 4500 − 1200 = 3300.
            Assert.Equal(3300m, (decimal)uno["SALDOFINAL"]);

            // Zone 2 reads SUPER_DGO's distrib; without a cut its minimum is 0.
            var dos = (await Json(service.Get("MCDIS/200005", token))).Single();
            // In the same way, the route 200005 answers NUMDIS 5.
            Assert.Equal(5, (int)dos["NUMDIS"]);
            Assert.Equal(4250m, (decimal)dos["SALDISPDIS"]);
            Assert.Equal(0m, (decimal)dos["ABOMIN"]);
            Assert.Equal(300m, (decimal)dos["SALDOVD"]);

            // An unknown distributor gives an empty array rather than an error status.
            Assert.Empty(await Json(service.Get("MCDIS/100099", token)));
        }

        [Fact]
        public async Task CrtesGivesTheTwoLatestRunCuts()
        {
            var cortes = await Json(service.Get("CRTES", await Token()));
            // Cut 1 is dated later than cut 2, so the list comes back newest first rather than in
            // id order.
            Assert.Equal(new[] { 1, 2 }, cortes.Select(c => (int)c["IDCORTE"]));
            Assert.Equal(new[] { new DateTime(2024, 6, 30), new DateTime(2024, 6, 15) }, cortes.Select(c => (DateTime)c["FECHACORTE"]));
        }

        [Fact]
        public async Task TabcorGivesTheTableOfZoneOne()
        {
            // The token belongs to 100001, whose profile reads ZONA 1.
            var tabla = await Json(service.Get("TABCOR", await Token()));
            // Two bands are returned. The first starts at 0 and ends at 5000, and only the first
            // one applies charges.
            Assert.Equal(new[] { 5000m, 99999m }, tabla.Select(t => (decimal)t["rangoFinal"]));
            var primero = tabla.First();
            Assert.Equal(0m, (decimal)primero["rangoInicial"]);
            Assert.Equal(15, (int)primero["dia"]);
            Assert.Equal(1.5m, (decimal)primero["factor"]);
            Assert.Equal(3, (int)primero["diasTolerancia"]);
            Assert.True((bool)primero["AplicaCargos"]);
            Assert.False((bool)tabla.Last()["AplicaCargos"]);
        }

        [Fact]
        public async Task DisappGetTabuladorReadsTheTableOfTheDistributorsZone()
        {
            // The zone comes from numdis in the body, since no token is sent. 200005 gets a single
            // band, while 100004 gets the same two bands that TABCOR returns for zone 1.
            var dgo = (await Json(service.Post("DISAPP_GET_TABULADOR", new { numdis = 200005 }))).Single();
            Assert.Equal(8000m, (decimal)dgo["rangoFinal"]);
            Assert.Equal(1.25m, (decimal)dgo["factor"]);
            Assert.Equal(10, (int)dgo["dia"]);
            Assert.True((bool)dgo["AplicaCargos"]);
            Assert.Equal(2, (await Json(service.Post("DISAPP_GET_TABULADOR", new { numdis = 100004 }))).Count());
        }

        [Fact]
        public async Task DisappDatosVdGivesTheCustomerAndTheDistributorsBalanceInEachZone()
        {
            // Zone 1 computes the balance inline; the customer was in the last cut with two distributors.
            var uno = (await Json(service.Post("DISAPP_DATOS_VD", new { numdis = 100004, numcte = 1001 }))).Single();
            // ERROR 0 marks success. CLZCLIEN holds the customer and DISTRIB holds the
            // distributor's balances.
            Assert.Equal(0, (int)uno["ERROR"]);
            Assert.Equal("ANA LOPEZ RUIZ", (string)uno["CLZCLIEN"]["NOMCTE"]);
            Assert.Equal(4000000000001001L, (long)uno["CLZCLIEN"]["NUMCARD"]);
            Assert.Equal(2, (int)uno["CLZCLIEN"]["NumeroDistribs"]);
            // Both figures equal MCDIS/100004's SALDISPDIS and SALDOVD.
            Assert.Equal(4500m, (decimal)uno["DISTRIB"]["SALDISPDIS"]);
            Assert.Equal(1200m, (decimal)uno["DISTRIB"]["SALDOVD"]);

            // Zone 2 reads its customers in CREDITODGO and the balance from SUPER_DGO's fnc_SaldoDis.
            var dos = (await Json(service.Post("DISAPP_DATOS_VD", new { numdis = 200005, numcte = 2001 }))).Single();
            Assert.Equal(0, (int)dos["ERROR"]);
            Assert.Equal("LUIS PEREZ SOTO", (string)dos["CLZCLIEN"]["NOMCTE"]);
            Assert.Equal(1, (int)dos["CLZCLIEN"]["NumeroDistribs"]);
            // These match MCDIS/200005's 4250 and 300.
            Assert.Equal(4250m, (decimal)dos["DISTRIB"]["SALDISPDIS"]);
            Assert.Equal(300m, (decimal)dos["DISTRIB"]["SALDOVD"]);
        }

        [Theory]
        [InlineData(400001, 1001, 1, "Ocurrió un error, intanta nuevamente.")]
        [InlineData(100004, 9999, 2, "No se encontró el cliente.")]
        [InlineData(100004, 1002, 3, "No tiene tarjeta asociada.")]
        [InlineData(100099, 1001, 4, "No se encontró información de la cuenta.")]
        public async Task DisappDatosVdAnswersEachError(int numdis, int numcte, int error, string mensaje)
        {
            // Failures still answer with a single row, carrying the numeric ERROR code and its
            // MENSAJE_ERROR text, rather than an HTTP error.
            var answer = (await Json(service.Post("DISAPP_DATOS_VD", new { numdis, numcte }))).Single();
            Assert.Equal(error, (int)answer["ERROR"]);
            Assert.Equal(mensaje, (string)answer["MENSAJE_ERROR"]);
        }

        [Fact]
        public async Task DisappGetVideosListsTheVideos()
        {
            // The body is an empty object; the list does not depend on any parameter.
            var videos = await Json(service.Post("DISAPP_GET_VIDEOS", new { }));
            Assert.Equal(new[] { "Bienvenida", "Vale digital" }, videos.Select(v => (string)v["TITULO"]));
            Assert.Equal("https://videos.example.com/vale.mp4", (string)videos.Last()["URL"]);
            Assert.Equal("Como usar la app", (string)videos.First()["DESCRIP"]);
        }
    }
}

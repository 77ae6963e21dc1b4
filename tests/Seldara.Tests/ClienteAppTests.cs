using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Seldara.Tests.ServiceFixture;

namespace Seldara.Tests
{
    /// <summary>
    /// The customer app (CLAPP) routes on tests/seed/20_clientes_app.sql: customers 900001 (Ana,
    /// registered), 900002 (Jorge, not registered) and 900003 (Luisa, registered), articles 700101..700114.
    /// </summary>
    [Collection("service")]
    public class ClienteAppTests
    {
        /// <summary>
        /// E-mail addresses of the two customers seeded as registered.
        /// </summary>
        private const string Ana = "ana.app@cliente.example", Luisa = "luisa.app@cliente.example";
        /// <summary>Where the fixture's SMTP stand-in writes the mails it receives.</summary>
        private static readonly string MailFolder = Path.Combine(AppContext.BaseDirectory, "mail");
        /// <summary>
        /// Injected by xUnit as the "service" collection fixture.
        /// </summary>
        private readonly ServiceFixture service;

        public ClienteAppTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Sends a password grant to the token endpoint. Cliente=true marks it as a customer
        /// sign-in; the distributor sign-in further down leaves that field out. The default
        /// password "-" serves customers who sign in by e-mail alone.
        /// </summary>
        private Task<HttpResponseMessage> SignIn(string email, string password = "-") =>
            service.RequestToken(("grant_type", "password"), ("username", email), ("password", password), ("Cliente", "true"));

        /// <summary>Luisa has a stored password (tests/seed/20_clientes_app.sql); the others sign in by e-mail alone.</summary>
        private async Task<string> CustomerToken(string email) => (string)(await Json(SignIn(email, email == Luisa ? "clave-luisa" : "-")))["access_token"];

        /// <summary>
        /// Profile routes take the e-mail as Base64 of its UTF-8 bytes. For example, "a@b" becomes
        /// "YUBi".
        /// </summary>
        private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// NOMBRE is fixed and CODIGO defaults to 0. The tests use tipo 3 to create and mail, 2 to
        /// verify a code, 1 to read and 4 to delete.
        /// </summary>
        private Task<JToken> Cuenta(int tipo, string userid, object codigo = null, string email = null, int valido = 0, string token = null) =>
            Json(service.Post("CLAPP_CUENTAS", new { tipo, USERID = userid, CODIGO = codigo ?? 0, EMAIL = email, NOMBRE = "PRUEBA", VALIDO = valido }, token));

        /// <summary>The decoded body of the mail the stand-in received for that address, or null.</summary>
        private static string MailBodyTo(string email)
        {
            // A missing folder yields no files instead of throwing, so the result is null when no
            // mail was sent.
            foreach (var file in Directory.Exists(MailFolder) ? Directory.GetFiles(MailFolder, "*.eml") : new string[0])
            {
                // The first blank line separates headers from body. A count of 2 keeps any later
                // blank lines inside the body.
                var parts = File.ReadAllText(file).Split("\r\n\r\n", 2);
                if (!parts[0].Contains("To: " + email))
                    continue;
                // A base64 body is decoded as UTF-8, and any other body is returned as written.
                // The first matching file found wins.
                return parts[0].Contains("Content-Transfer-Encoding: base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(parts[1])) : parts[1];
            }
            return null;
        }

        [Fact]
        public async Task ACustomerSignsInByEmailAndReadsTheirProfile()
        {
            var token = await CustomerToken(Ana);
            var perfil = (await Json(service.Get("CLAPP_USR/" + Base64(Ana), token))).Single();
            Assert.Equal(900001m, (decimal)perfil["NUMCTE"]);
            Assert.Equal("9876543210987653", (string)perfil["NUM_TARJETA"]);
            Assert.Equal("ANA LAURA", (string)perfil["NOMCLIE"]);
            Assert.Equal(2, (int)perfil["ZONA"]);
            Assert.Equal(777001m, (decimal)perfil["CUPONREG"]);
            var hoy = DateTime.Today;
            // The expected age is computed from today and is one less before this year's birthday,
            // so the check holds on any day.
            Assert.Equal(hoy.Year - 1990 - (hoy < new DateTime(hoy.Year, 5, 20) ? 1 : 0), (int)perfil["EDAD"]);

            // Both an unknown address and a wrong password fail the grant with 400 and the OAuth
            // error code invalid_grant.
            foreach (var refused in new[] { await SignIn("nadie@cliente.example"), await SignIn(Luisa, "otra") })
            {
                Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
                Assert.Equal("invalid_grant", (string)JObject.Parse(await refused.Content.ReadAsStringAsync())["error"]);
            }
            // With no token the profile route answers 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await service.Get("CLAPP_USR/" + Base64(Ana))).StatusCode);
            // Nor does a customer read or change another's profile.
            Assert.Equal(HttpStatusCode.Forbidden, (await service.Get("CLAPP_USR/" + Base64(Luisa), token)).StatusCode);
            // A valid token asking about, or changing, another customer's profile gets 403 rather
            // than 401.
            Assert.Equal(HttpStatusCode.Forbidden, (await service.Post("CLAPP_USR", new { tipo = 4, email = Base64(Luisa), fbToken = "ajeno" }, token)).StatusCode);
        }

        [Fact]
        public async Task ClappUsrTipo4KeepsTheFirebaseToken()
        {
            var token = await CustomerToken(Luisa);
            // A fresh value, so a value left by an earlier run cannot make the check pass.
            var fb = "fb-" + Guid.NewGuid();
            var stored = await service.Post("CLAPP_USR", new { tipo = 4, email = Base64(Luisa), fbToken = fb }, token);
            // The status code is passed as the failure message, so a failing run shows which
            // status came back.
            Assert.True(stored.IsSuccessStatusCode, stored.StatusCode.ToString());
            Assert.Equal(fb, (string)(await Json(service.Get("CLAPP_USR/" + Base64(Luisa), token))).Single()["TOKEN_FB"]);
        }

        [Fact]
        public async Task ClappNipChangesTheNipOfAMatchingCardOnly()
        {
            var token = await CustomerToken(Ana);
            // The NIP change answers "OK" for the customer's own card and number. Another
            // customer's card and number gets 403.
            Assert.Equal("OK", (string)await Json(service.Post("CLAPP_NIP", new { num_tarjeta = 9876543210987653, num_cliente = 900001, nip = "4321" }, token)));
            Assert.Equal(HttpStatusCode.Forbidden, (await service.Post("CLAPP_NIP", new { num_tarjeta = 5000000000900003, num_cliente = 900003, nip = "4321" }, token)).StatusCode);
        }

        [Fact]
        public async Task ApisTokenPostCreatesTheActiveTokenThatGetReturns()
        {
            var token = await CustomerToken(Luisa);
            var creado = await Json(service.Post("APIS_TOKEN", new { numcte = 900003, plataforma = "android", longitude = "-104.65", latitude = "24.02" }, token));
            Assert.Equal(900003m, (decimal)creado["NUMCTE"]);
            Assert.Equal(1, (int)creado["ESTATUS"]);
            Assert.Equal("android", (string)creado["PLATAFORMA_CONSUME"]);
            Assert.Equal("24.02", (string)creado["LATITUDE"]);
            // TIEMPO_RESTANTE parses as a TimeSpan, such as 00:09:59, which just after creation
            // lies between nine and ten minutes.
            Assert.InRange(TimeSpan.Parse((string)creado["TIEMPO_RESTANTE"]), TimeSpan.FromMinutes(9), TimeSpan.FromMinutes(10));
            // A GET carrying a body and a plain GET both answer the token just created.
            Assert.Equal((string)creado["TOKEN"], (string)(await Json(service.Send(HttpMethod.Get, "APIS_TOKEN", new { numcte = 900003 }, token)))["TOKEN"]);
            Assert.Equal((string)creado["TOKEN"], (string)(await Json(service.Get("APIS_TOKEN", token)))["TOKEN"]);
            // Asking for a token for another customer's number gets 403.
            Assert.Equal(HttpStatusCode.Forbidden, (await service.Post("APIS_TOKEN", new { numcte = 900001, plataforma = "android", longitude = "", latitude = "" }, token)).StatusCode);

            // A second POST makes a new token, and GET then answers that one, as the FOL_TOKEN
            // comparison shows.
            var otro = await Json(service.Post("APIS_TOKEN", new { numcte = 900003, plataforma = "ios", longitude = "", latitude = "" }, token));
            Assert.NotEqual((string)creado["TOKEN"], (string)otro["TOKEN"]);
            Assert.Equal((int)otro["FOL_TOKEN"], (int)(await Json(service.Send(HttpMethod.Get, "APIS_TOKEN", new { numcte = 900003 }, token)))["FOL_TOKEN"]);
        }

        [Fact]
        public async Task CustomerRoutesRefuseADistributorsToken()
        {
            // 100001 is the distributor sign-in that tests/seed/10_distribuidores.sql keeps for all test classes.
            var distribuidor = (string)(await Json(service.RequestToken(("grant_type", "password"), ("username", "100001"), ("password", "clave1"))))["access_token"];
            // A valid distributor token is answered with 401 on every customer route, the same as
            // no token at all.
            Assert.Equal(HttpStatusCode.Unauthorized, (await service.Get("CLAPP_USR/" + Base64(Ana), distribuidor)).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await service.Post("CLAPP_NIP", new { num_tarjeta = 9876543210987653, num_cliente = 900001, nip = "1" }, distribuidor)).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await service.Post("APIS_TOKEN", new { numcte = 900001 }, distribuidor)).StatusCode);
        }

        [Fact]
        public async Task ClappCuentasMailsTheCodeThatVerifiesTheAccountThenDeletesIt()
        {
            // A fresh user id, so repeated runs never meet an existing account.
            var userid = "uid-" + Guid.NewGuid().ToString("N");
            var email = Ana;
            // tipo 3 creates the account unverified and mails its code.
            var creada = await Cuenta(3, userid, email: email);
            Assert.Equal("Correo Enviado", (string)creada["mensaje"]);
            Assert.False((bool)creada["VERIFICADO"]);
            // The code is the six digits that end the mail body. ?? "" turns a missing mail into
            // an empty match, which then fails the next check.
            var codigo = Regex.Match(MailBodyTo(email) ?? "", @"\d{6}\s*$").Value.Trim();
            Assert.Equal(((int)creada["CODIGO"]).ToString(), codigo);

            // code % 999999 + 1 always differs from the code: 123456 gives 123457, and 999999
            // gives 1. The wrong code must leave the account unverified.
            Assert.False((bool)(await Cuenta(2, userid, int.Parse(codigo) % 999999 + 1))["VERIFICADO"]);
            Assert.True((bool)(await Cuenta(2, userid, int.Parse(codigo)))["VERIFICADO"]);
            var leida = await Cuenta(1, userid);
            Assert.True((bool)leida["VERIFICADO"] && (bool)leida["ACTIVO"]);
            Assert.Equal(email, (string)leida["EMAIL"]);

            // Only the customer signed in with the account's e-mail deletes it.
            Assert.Equal(HttpStatusCode.Unauthorized, (await service.Post("CLAPP_CUENTAS", new { tipo = 4, USERID = userid })).StatusCode);
            // Deleting with the owner's token answers ACTIVO false, and a later read answers null.
            Assert.False((bool)(await Cuenta(4, userid, token: await CustomerToken(Ana)))["ACTIVO"]);
            Assert.Equal(JTokenType.Null, (await Cuenta(1, userid)).Type);
        }

        [Fact]
        public async Task ClappCuentasNeitherMailsAnAlreadyValidEmailNorTakesAnExpiredCode()
        {
            var userid = "uid-" + Guid.NewGuid().ToString("N");
            // VALIDO 1 creates the account already verified, with an empty mensaje and no mail
            // sent.
            var creada = await Cuenta(3, userid, email: userid + "@cliente.example", valido: 1);
            Assert.True((bool)creada["VERIFICADO"]);
            Assert.Equal("", (string)creada["mensaje"]);
            Assert.Null(MailBodyTo(userid + "@cliente.example"));

            // The seeded account uid-vencida holds an expired code, so the check answers not
            // verified.
            Assert.False((bool)(await Cuenta(2, "uid-vencida", 654321))["VERIFICADO"]);
        }

        [Fact]
        public async Task ClappRegTipo1NamesTheCardHolderHalfHidden()
        {
            // tipo 1 looks up the card holder by the card number in id, and SECRETNAME shows only
            // the first name and an initial.
            var titular = await Json(service.Post("CLAPP_REG", new { tipo = 1, id = 5000000000900002 }));
            Assert.Equal("JORGE R.", (string)titular["SECRETNAME"]);
            Assert.Equal(900002m, (decimal)titular["NUMCTE"]);
            Assert.Equal(3, (int)titular["ZONA"]);
        }

        [Fact]
        public async Task ClappRegTipo2RegistersTheCardSoTheCustomerCanSignIn()
        {
            // tipo 2 ties the e-mail to the customer's card, and ERROR 0 means success. Afterwards
            // that e-mail can sign in and read its profile.
            var usuario = await Json(service.Post("CLAPP_REG", new { tipo = 2, numcte = 900002, id = 5000000000900002, email = "jorge.app@cliente.example", zona = 3 }));
            Assert.Equal(0, (int)usuario["ERROR"]);
            Assert.Equal("jorge.app@cliente.example", (string)usuario["EMAILCLIE"]);
            Assert.Equal("5000000000900002", (string)usuario["NUM_TARJETA"]);
            var token = await CustomerToken("jorge.app@cliente.example");
            Assert.Equal(900002m, (decimal)(await Json(service.Get("CLAPP_USR/" + Base64("jorge.app@cliente.example"), token))).Single()["NUMCTE"]);
        }

        [Fact]
        public async Task ClappRegRefusesAnotherCustomersCardAnAlreadyRegisteredCardAndAnUnknownTipo()
        {
            var ajena = await Json(service.Post("CLAPP_REG", new { tipo = 2, numcte = 900002, id = 9876543210987653, email = "otro@cliente.example", zona = 3 }));
            // ERROR 1 means the card belongs to another customer.
            Assert.Equal(1, (int)ajena["ERROR"]);
            var registrada = await Json(service.Post("CLAPP_REG", new { tipo = 2, numcte = 900001, id = 9876543210987653, email = "otro@cliente.example", zona = 2 }));
            // ERROR 2 means the card is already registered, and it comes with a description.
            Assert.Equal(2, (int)registrada["ERROR"]);
            Assert.NotEmpty((string)registrada["DESCERROR"]);
            // An unknown tipo answers ERROR 1984.
            Assert.Equal(1984, (int)(await Json(service.Post("CLAPP_REG", new { tipo = 7 })))["ERROR"]);
        }

        [Fact]
        public async Task ClappArtTipo1ListsTheValuesOfALevelAmongArticlesNotDeleted()
        {
            // tipo 1 with campo "linea" answers the distinct values of that level, each in a Campo
            // field, in the order shown.
            var lineas = await Json(service.Post("CLAPP_Art", new { tipo = 1, campo = "linea" }));
            Assert.Equal(new[] { "SANDALIA", "TENIS" }, lineas.Select(l => (string)l["Campo"]));
        }

        [Fact]
        public async Task ClappArtTipo2FiltersTheCatalogueAndTipo4KeepsTheTenNewest()
        {
            // Builds the same filter for tipo 2 and tipo 4; only marca, division and sublinea are
            // set.
            object Filtro(int tipo) => new { tipo, marca = "PASOS", giro = "", division = "DAMA", depto = "", linea = "", sublinea = "CORRER" };
            var todos = await Json(service.Post("CLAPP_Art", Filtro(2)));
            // tipo 2 answers all twelve matching articles in ascending Base order, 700101 through
            // 700112, each with its image name and image root.
            Assert.Equal(Enumerable.Range(700101, 12).Select(b => (decimal)b), todos.Select(a => (decimal)a["Base"]));
            Assert.Equal("700101_1_1.jpg", (string)todos[0]["ImagenMin"]);
            Assert.Equal("https://imagenes.example/", (string)todos[0]["RootUrl"]);

            var nuevos = await Json(service.Post("CLAPP_Art", Filtro(4)));
            // tipo 4 keeps ten of them, answered from 700112 down to 700103.
            Assert.Equal(Enumerable.Range(700103, 10).Reverse().Select(b => (decimal)b), nuevos.Select(a => (decimal)a["Base"]));
        }

        [Fact]
        public async Task ClappArtTipo3GivesTheArticleWithItsPhotosInOrder()
        {
            // id and color are sent as strings.
            var articulo = await Json(service.Post("CLAPP_Art", new { tipo = 3, id = "700101", color = "1" }));
            Assert.Equal("TENIS CORRER 1", (string)articulo["Descripl"]);
            Assert.Equal(30, (int)articulo["Regleta"]);
            // Photos come back ordered by Num_Foto.
            Assert.Equal(new[] { 1, 2 }, articulo["Fotos"].Select(f => (int)f["Num_Foto"]));
            Assert.Equal("700101_1_2.jpg", (string)articulo["Fotos"][1]["Imagen"]);
        }

        [Fact]
        public async Task ClappTallasGivesTheSizesOfARangeAndTheStoresWithStockOfOne()
        {
            // The range number goes in the path, and each size pairs its code with its label, such
            // as 225 with 22.5.
            var tallas = await Json(service.Get("CLAPP_TALLAS/30"));
            Assert.Equal(new[] { "220:22", "225:22.5" }, tallas.Select(t => $"{t["TALLA"]}:{t["DESCRIPL"]}"));
            // Stock per store for one article, color and size. Only stores with stock are expected
            // to appear.
            var existencias = await Json(service.Post("CLAPP_TALLAS", new { Base = 700101, color = 1, talla = 225 }));
            Assert.Equal(new[] { "11:4", "13:2" }, existencias.Select(e => $"{e["NUMALM"]}:{e["EXISTENCIA"]}"));
        }

        [Fact]
        public async Task ClappAlmacenesListsTheOpenStores()
        {
            // No body at all is sent.
            var tiendas = await Json(service.Post("CLAPP_ALMACENES", null));
            Assert.Equal(new[] { "TIENDA CENTRO", "TIENDA NORTE" }, tiendas.Select(t => (string)t["NOMBRE_TIENDA"]));
            // The longitude is compared to four decimal places.
            Assert.Equal(-104.6532, (double)tiendas[0]["LONGITUDE"], 4);
            Assert.Equal("pin_ropa", (string)tiendas[1]["PIN"]);
        }

        [Fact]
        public async Task ClappNotificacionesListsTheCustomersNewestFirst()
        {
            // The newest notification comes first, each rendered as "Titulo:Cuerpo".
            var avisos = await Json(service.Post("CLAPP_NOTIFICACIONES", new { numcte = 900001 }));
            Assert.Equal(new[] { "PROMOCION:20% en tenis", "BIENVENIDA:Gracias por registrarte" }, avisos.Select(a => $"{a["Titulo"]}:{a["Cuerpo"]}"));
        }

        [Fact]
        public async Task ClappVerNotificacionCountsTheUnseenAndMarksThemSeen()
        {
            // accion 2 counts the unseen messages, and accion 1 marks them seen and answers 0. The
            // final count of 0 shows the marking was stored.
            Task<JToken> NoVistos(int accion) => Json(service.Post("CLAPP_VER_NOTIFICACION", new { numcte = 900003, accion }));
            Assert.Equal(2, (int)(await NoVistos(2)).Single()["MSJ_NO_VISTOS"]);
            Assert.Equal(0, (int)(await NoVistos(1)).Single()["MSJ_NO_VISTOS"]);
            Assert.Equal(0, (int)(await NoVistos(2)).Single()["MSJ_NO_VISTOS"]);
        }

        [Fact]
        public async Task ClappVigBilleteGivesTheEndOfTheCampaignNotYetOver()
        {
            // The answer is a one-row list whose response field holds the end date as yyyy-MM-dd.
            Assert.Equal("2099-12-15", (string)(await Json(service.Post("CLAPP_VIG_BILLETE", null))).Single()["response"]);
        }
    }
}

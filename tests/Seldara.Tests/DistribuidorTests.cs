/*
 * Runs the distributor app's lists and actions through one cached sign-in as 100001: clients,
 * cuts, sales, tacks, messages, vouchers, redemptions and the DISAPP_ routes. Several assertions
 * tie routes to one another. DETPAG's payments add up to the statement's 750.40, CXCDIST's sales
 * add up to TOTCOMPRAS's 550, and a voucher moves MCDIS's balances by its amount. The tests that
 * write depend on their seeded starting state and on their own call order. In particular, the
 * unread counter, the voucher issue and delete, the tacks redemption and the statement charge each
 * check a value before and after a write.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Seldara.Tests.ServiceFixture;

namespace Seldara.Tests
{
    /// <summary>
    /// The distributor app's lists and actions (database/12_distribuidores_procs.sql) on the rows of
    /// tests/seed/12_distribuidores_procs.sql: distributors 100001 (zone 1) and 200002 (zone 2).
    /// Tests that write use zone 2 rows that no other test reads.
    /// </summary>
    [Collection("service")]
    public class DistribuidorTests
    {
        /// <summary>
        /// This is static because xUnit builds a new class instance for each test. The first
        /// Token() call signs in, and every later test reuses that token.
        /// </summary>
        private static string token;
        private readonly ServiceFixture service;

        public DistribuidorTests(ServiceFixture service)
        {
            this.service = service;
        }

        private async Task<string> Token() =>
            token ??= (string)(await Json(service.RequestToken(("grant_type", "password"), ("username", "100001"), ("password", "clave1"))))["access_token"];

        private async Task<JToken> Get(string route) => await Json(service.Get(route, await Token()));

        /// <summary>
        /// This wraps the fixture's generic send with the cached token, for POST and DELETE calls
        /// whose answer is a bare value such as "OK" or true.
        /// </summary>
        private async Task<JToken> Send(HttpMethod method, string route, object body) => await Json(service.Send(method, route, body, await Token()));

        /// <summary>
        /// Every date seeded for these routes falls in 2024.
        /// </summary>
        private static DateTime Day(int month, int day) => new DateTime(2024, month, day);

        [Fact]
        public async Task ClidistvalListsTheDistributorsClientsThatHaveACard()
        {
            // The list is ordered by client number. Client 1002 is absent from it.
            var clientes = await Get("CLIDISTVAL/100001");
            Assert.Equal(new[] { (1001m, "ANA LOPEZ"), (1003m, "CARMEN RUIZ") }, clientes.Select(c => ((decimal)c["NUMCTE"], (string)c["NOMCTE"])));
        }

        [Fact]
        public async Task ClidistvalcardFindsTheClientByCardInTheZoneOfTheDistributor()
        {
            var cliente = await Get("clidistvalcard/2000025000221");
            Assert.Equal(2101m, (decimal)cliente["NUMCTE"]);
            Assert.Equal("DORA SOTO", (string)cliente["NOMCTE"]);
            // The route answers a single object rather than an array. A card outside this
            // distributor's zone gives JSON null.
            Assert.Equal(JTokenType.Null, (await Get("clidistvalcard/2000024000111")).Type);
        }

        [Fact]
        public async Task DetclidisGivesTheClientWithItsBalanceWithTheDistributor()
        {
            var cliente = (await Get("DETCLIDIS/1000011001")).Single();
            Assert.Equal("ANA LOPEZ", (string)cliente["NOMCTE"]);
            // The address is joined from three fields, each separated by a space.
            Assert.Equal("HIDALGO 12 CENTRO SAN LUIS POTOSI", $"{cliente["DIRCTE"]} {cliente["COLCTE"]} {cliente["CIUCTE"]}");
            Assert.Equal(1500.50m, (decimal)cliente["SALCTE"]);
            Assert.Equal(250m, (decimal)cliente["ABOMIN"]);
            Assert.Equal(4000111L, (long)cliente["NUMCARD"]);
            // An unknown client gives an empty array.
            Assert.Empty(await Get("DETCLIDIS/2000022999"));
        }

        [Fact]
        public async Task DetclidisvalCountsTheClientsDistributorsAndItsBalanceWithAll()
        {
            var cliente = (await Get("DETCLIDISVAL/1000011001")).Single();
            Assert.Equal("ANA LOPEZ", (string)cliente["NOMCTE"]);
            Assert.Equal(2, (int)cliente["NumeroDistribs"]);
            // The total, 2000, exceeds DETCLIDIS's 1500.50 with this distributor by 499.50.
            Assert.Equal(2000m, (decimal)cliente["SaldoTotalDistribs"]);
        }

        [Fact]
        public async Task VtasdisListsTheSalesChargedInTheLatestOrThePreviousCut()
        {
            var ultimo = await Get("VTASDIS/1000011");
            Assert.Equal(new[] { 7002, 7001 }, ultimo.Select(v => (int)v["NUMVALE"]));
            Assert.Equal(("BRUNO DIAZ", 800m, "TIENDA NORTE", "CV7002"), ((string)ultimo[0]["NOMCTE"], (decimal)ultimo[0]["IMPORTE"], (string)ultimo[0]["ALMACEN"], (string)ultimo[0]["CONTRAVALE"]));
            // The previous cut's FIN, 11/15, is the latest cut's INICIO.
            Assert.Equal((Day(11, 15), Day(11, 30)), ((DateTime)ultimo[0]["INICIO"], (DateTime)ultimo[0]["FIN"]));

            var anterior = await Get("VTASDIS/1000012");
            Assert.Equal(7003, (int)anterior.Single()["NUMVALE"]);
            Assert.Equal(Day(11, 15), (DateTime)anterior[0]["FIN"]);
        }

        [Fact]
        public async Task VtadiscliListsAllTheSalesOfOneClientNewestFirst()
        {
            var ventas = await Get("VTADISCLI/1000011001");
            // Voucher 7004, dated 12/02, is still uncut (it appears in CXCDIST) and comes first,
            // followed by the cut sales.
            Assert.Equal(new[] { 7004, 7001, 7003 }, ventas.Select(v => (int)v["NUMVALE"]));
            Assert.Equal(Day(12, 2), (DateTime)ventas[0]["FECHAVTA"]);
            Assert.Equal("COMPRA", (string)ventas[0]["MOVIMIENTO"]);
            Assert.Equal(450.25m, (decimal)ventas[0]["IMPORTE"]);
        }

        [Fact]
        public async Task DetcorGivesTheStatementOfTheCutChosenByItsNumber()
        {
            var corte = await Get("DETCOR/1000011");
            Assert.Equal(new[] { "ANA LOPEZ", "BRUNO DIAZ" }, corte.Select(c => (string)c["NOMCTE"]));
            Assert.Equal((750.40m, 250m, 1250.50m, 35m), ((decimal)corte[0]["AMDIS"], (decimal)corte[0]["AMCTE"], (decimal)corte[0]["NSCTE"], (decimal)corte[0]["TACKS"]));
            Assert.Equal((Day(11, 30), Day(12, 5)), ((DateTime)corte[0]["FECHACORTE"], (DateTime)corte[0]["FPDIS"]));
            // The previous cut has a single row, with AMCTE equal to 90.
            Assert.Equal(90m, (decimal)(await Get("DETCOR/1000012")).Single()["AMCTE"]);
        }

        [Fact]
        public async Task DetpagGivesThePaymentsOfTheCut()
        {
            var pagos = await Get("DETPAG/1000011");
            // 300 + 450.40 = 750.40, which is the first DETCOR row's AMDIS and the ABOMIN of
            // DISAPP_GET_ABONOMINIMO.
            Assert.Equal(new[] { 300m, 450.40m }, pagos.Select(p => (decimal)p["PAGOMONTO"]));
            Assert.Equal(Day(12, 1), (DateTime)pagos[0]["PAGOFECHA"]);
        }

        [Fact]
        public async Task DettacListsTheTacksMovementsWithTheirClass()
        {
            var tacks = await Get("DETTAC/100001");
            Assert.Equal(new[] { (-5m, "AJUSTE"), (8m, "COMPRA"), (12m, "COMPRA") }, tacks.Select(t => ((decimal)t["TACKS"], (string)t["CLASDESCP"])));
            // The COMPRA row worth 8 tacks sits on an 800 movement dated 11/25.
            Assert.Equal((800m, Day(11, 25)), ((decimal)tacks[1]["MONTOMOV"], (DateTime)tacks[1]["FECMOV"]));
        }

        [Fact]
        public async Task CxcdistListsTheSalesNotCutYet()
        {
            var compras = await Get("CXCDIST/1000011");
            // 450.25 + 99.75 = 550, which is the total asserted by TOTCOMPRAS_POR_CORTAR.
            Assert.Equal(new[] { (7004, "ANA LOPEZ", 450.25m), (7005, "CARMEN RUIZ", 99.75m) }, compras.Select(c => ((int)c["NUMVALE"], (string)c["NOMCTE"], (decimal)c["IMPVTA"])));
            Assert.Equal((Day(12, 15), Day(12, 4), 4), ((DateTime)compras[1]["FECCOR"], (DateTime)compras[1]["FECVTA"], (int)compras[1]["NUMALM"]));
        }

        [Fact]
        public async Task TotcomprasPorCortarAddsUpTheSalesNotCutYet()
        {
            // IMPORTE is read as float. Since 550 is exact in float, the equality check is safe to
            // make.
            Assert.Equal(550f, (float)(await Get("TOTCOMPRAS_POR_CORTAR?numdis=100001")).Single()["IMPORTE"]);
        }

        [Fact]
        public async Task DifShowsTheBroadcastsForTheDistributorItsZoneAndEveryone()
        {
            var difusiones = await Get("DIF/100001");
            // FECHA comes back as a dd/MM/yyyy string, and the rows run newest first.
            Assert.Equal(new[] { "03/12/2024 PERSONAL Felicidades por tu meta", "02/12/2024 PROMOCION Doble tacks en zona 1", "01/12/2024 AVISO Horario de fin de año" },
                difusiones.Select(d => $"{d["FECHA"]} {d["CLASE"]} {d["MENSAJE"]}"));
        }

        [Fact]
        public async Task MsglstListsTheAnsweredMessagesAndCountsTheUnread()
        {
            var mensajes = await Get("MSGLST/100001");
            Assert.Equal(new[] { "Limite", "Pago" }, mensajes.Select(m => (string)m["TITULO_MENSAJE"]));
            // NUEVOS is 1 on a row whose VISTO is 0.
            Assert.Equal(("Lo revisamos en el corte", 502, 0, 1), ((string)mensajes[0]["RESPUESTA"], (int)mensajes[0]["USUARIO_CONTESTA"], (int)mensajes[0]["VISTO"], (int)mensajes[0]["NUEVOS"]));
            Assert.Equal(Day(11, 12), (DateTime)mensajes[0]["FECHA_RESPUESTA"]);
        }

        [Fact]
        public async Task OpeningAnAnsweredMessageMarksItReadAndTheCounterDrops()
        {
            // This first assertion holds only while the seeded reply is still unread, so the test
            // expects the seeded state. Opening the message is what drops the counter to 0.
            Assert.Equal(1, (int)(await Get("Counter/200002")).Single()["NUEVOS"]);
            var id = (int)(await Get("MSGLST/200002")).Single()["ID_MENSAJE"];

            // Adding ID_MENSAJE to the query returns the single message and marks it VISTO 1 in
            // the same call.
            var mensaje = (await Get($"MSGLST?NUMDIS=200002&ID_MENSAJE={id}")).Single();
            Assert.Equal(("Pasa a sucursal", 1), ((string)mensaje["RESPUESTA"], (int)mensaje["VISTO"]));
            Assert.Equal(0, (int)(await Get("Counter/200002")).Single()["NUEVOS"]);
        }

        [Fact]
        public async Task NtflstListsTheNotificationsNewestFirst()
        {
            var notificaciones = await Get("NTFLST/100001");
            Assert.Equal(new[] { "CORTE Tu relacion esta lista 0", "PAGO Tu pago fue aplicado 1" },
                notificaciones.Select(n => $"{n["TITULO_MENSAJE"]} {n["MENSAJE"]} {n["VISTO"]}"));
            Assert.Equal(Day(12, 2), (DateTime)notificaciones[0]["FECMENSAJE"]);
        }

        [Fact]
        public async Task OpeningANotificationMarksItSeen()
        {
            var id = (int)(await Get("NTFLST/200002")).Single()["ID_MENSAJE"];
            var notificacion = (await Get($"NTFLST?NUMDIS=200002&ID_MENSAJE={id}")).Single();
            Assert.Equal(("PROMO", 1), ((string)notificacion["TITULO_MENSAJE"], (int)notificacion["VISTO"]));
            // Listing again afterwards shows the change was stored, not only reported in the open
            // answer.
            Assert.Equal(1, (int)(await Get("NTFLST/200002")).Single()["VISTO"]);
        }

        [Fact]
        public async Task SociosComercialListsThePartnersByZone()
        {
            var socios = await Get("SOCIOS_COMERCIAL");
            Assert.Equal(new[] { "1 SAN LUIS FARMACIAS DEL CENTRO banners/farmacias.png", "2 DURANGO ZAPATERIA NORTE banners/zapateria.png" },
                socios.Select(s => $"{s["ID_ZONA"]} {s["ZONA"]} {s["SOCIO"]} {s["RUTA_BANNER"]}"));
        }

        [Fact]
        public async Task VoldemortListsTheActiveVouchersAndTheHistoryTheRest()
        {
            // The query uses numdis=1 and zona=1 rather than the six-digit route numbers. FECVEN
            // is compared with the clock instead of a fixed date, since a voucher counts as
            // VIGENTE only while it has not expired.
            var vale = (await Get("Voldemort?numdis=1&zona=1")).Single();
            Assert.Equal(("ANA LOPEZ", 1001m, 500m, 500m, "VIGENTE"), ((string)vale["NOMBRE"], (decimal)vale["NUMCTE"], (decimal)vale["MONTO"], (decimal)vale["DISPONIBLE"], (string)vale["DESCESTATUS"]));
            Assert.True((DateTime)vale["FECVEN"] > DateTime.Now);

            var historial = await Get("HistorialVoldemort?numdis=1&zona=1");
            // A used voucher keeps 0 available, while an expired one keeps its remaining 200.
            Assert.Equal(new[] { ("CARMEN RUIZ", "UTILIZADO", 0m), ("ANA LOPEZ", "VENCIDO", 200m) }, historial.Select(v => ((string)v["NOMBRE"], (string)v["DESCESTATUS"], (decimal)v["DISPONIBLE"])));
        }

        [Fact]
        public async Task AVoucherIssuedAppearsInTheBalanceAndOnceDeletedMovesToTheHistory()
        {
            // Reads MCDIS/200002 and returns the voucher total and the final balance, checked
            // before and after each write.
            async Task<(decimal, decimal)> Saldos()
            {
                var cuenta = (await Get("MCDIS/200002")).Single();
                return ((decimal)cuenta["SALDOVD"], (decimal)cuenta["SALDOFINAL"]);
            }
            Assert.Equal((0m, 4000m), await Saldos());
            // Without a token the post is refused, and nothing is created: the Single() that
            // follows still finds only one voucher.
            Assert.Equal(HttpStatusCode.Unauthorized, (await service.Post("Voldemort", new { numdis = 2, numcte = "2101", monto = 650, zona = 2 })).StatusCode);
            // The body numbers are decimal but numcte is sent as a string. Success answers with
            // the bare string "OK".
            Assert.Equal("OK", (string)await Send(HttpMethod.Post, "Voldemort", new { numdis = 2, numcte = "2101", monto = 650, zona = 2 }));
            var vale = (await Get("Voldemort?numdis=2&zona=2")).Single();
            Assert.Equal(("DORA SOTO", 650m, 650m, "VIGENTE"), ((string)vale["NOMBRE"], (decimal)vale["MONTO"], (decimal)vale["DISPONIBLE"], (string)vale["DESCESTATUS"]));
            // The expiry date is 30 days from the day of issue, compared by date only.
            Assert.Equal(DateTime.Today.AddDays(30), ((DateTime)vale["FECVEN"]).Date);
            // 4000 − 650 = 3350.
            Assert.Equal((650m, 3350m), await Saldos());
            // A delete without a token is refused, and the balances stay unchanged.
            Assert.Equal(HttpStatusCode.Unauthorized, (await service.Send(HttpMethod.Delete, $"Voldemort/{vale["NUMVALE"]}", null, null)).StatusCode);
            Assert.Equal((650m, 3350m), await Saldos());

            // The authorised delete answers true. The voucher then leaves the active list, its 650
            // returns to the balance, and the history shows it as CANCELADO.
            Assert.True((bool)await Send(HttpMethod.Delete, $"Voldemort/{vale["NUMVALE"]}", null));
            Assert.Empty(await Get("Voldemort?numdis=2&zona=2"));
            Assert.Equal((0m, 4000m), await Saldos());
            Assert.Equal("CANCELADO", (string)(await Get("HistorialVoldemort?numdis=2&zona=2")).Single(v => (int)v["NUMVALE"] == (int)vale["NUMVALE"])["DESCESTATUS"]);
        }

        [Theory]
        [InlineData("2101", 0, "Debe Llenar todos los campos.")]
        [InlineData("2102", 500, "El cliente no tiene tarjeta con este distribuidor.")]
        [InlineData("2101", 125, "El monto no es valido.")]
        [InlineData("2101", 3050, "El monto no es valido.")]
        public async Task AVoucherNeedsAllFieldsACardHoldingClientAndAnAmountInSteps(string numcte, int monto, string respuesta)
        {
            // Each refusal comes back as a message string with a normal answer, not as an HTTP
            // error. 125 lies within 100–3000 but is off the 50 step, and 3050 is above the 3000
            // limit that DISAPP_GET_LIMITE_VALE reports. An amount of 0 is refused as an empty
            // field.
            Assert.Equal(respuesta, (string)await Send(HttpMethod.Post, "Voldemort", new { numdis = 2, numcte, monto, zona = 2 }));
            // A refused post leaves no voucher with that amount among the active ones.
            Assert.DoesNotContain(await Get("Voldemort?numdis=2&zona=2"), v => (decimal)v["MONTO"] == monto);
        }

        [Fact]
        public async Task ArtsvalAndArtvalShowTheArticlesOfValeTotal()
        {
            var articulos = await Get("ARTSVAL");
            // Class 1 articles come before class 2, so article 12 is listed ahead of 11.
            Assert.Equal(new[] { (10, 1, "TERMO 1L", 40m), (12, 1, "GORRA", 25m), (11, 2, "MOCHILA", 150m) }, articulos.Select(a => ((int)a["ARTID"], (int)a["ARTCLAS"], (string)a["ARTDESC"], (decimal)a["ARTMON"])));
            var articulo = (await Get("ARTVAL/11")).Single();
            Assert.Equal(("MOCHILA", 150m, "art/mochila.jpg"), ((string)articulo["ARTDESC"], (decimal)articulo["ARTMON"], (string)articulo["ARTPIC"]));
        }

        [Fact]
        public async Task RedeSpendsTheArticlesCostInTacksOnlyWhenTheyReach()
        {
            // The redemption answers "ok" and adds a REDENCION row of −40, the ARTMON of TERMO 1L.
            // The seeded COMPRA of 64 tacks stays.
            Assert.Equal("ok", (string)await Send(HttpMethod.Post, "REDE", "20000210"));
            var tacks = await Get("DETTAC/200002");
            Assert.Equal(new[] { (-40m, "REDENCION"), (64m, "COMPRA") }, tacks.Select(t => ((decimal)t["TACKS"], (string)t["CLASDESCP"])));

            // This request also answers "ok" yet adds no row. 64 − 40 leaves 24 tacks, below
            // MOCHILA's 150.
            Assert.Equal("ok", (string)await Send(HttpMethod.Post, "REDE", "20000211"));
            Assert.Equal(2, (await Get("DETTAC/200002")).Count());
        }

        [Fact]
        public async Task BolcteAcceptsAMultipartForm()
        {
            // The request is built by hand because the body is multipart. It goes straight to
            // service.Client with the "seldara/" path and a Bearer header set here. Only the OK
            // status is checked.
            var request = new HttpRequestMessage(HttpMethod.Post, "seldara/BOLCTE")
            {
                Content = new MultipartFormDataContent { { new StringContent("1001"), "numcte" }, { new ByteArrayContent(new byte[] { 1, 2, 3 }), "archivo", "boletin.pdf" } }
            };
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", await Token());
            Assert.Equal(HttpStatusCode.OK, (await service.Client.SendAsync(request)).StatusCode);
        }

        [Fact]
        public async Task ARelationCanBeDownloadedOnceItsChargeIsRegistered()
        {
            var descarga = new { id_corte = 21, zona = 2 };
            // Before the charge is registered, the download check answers "NO".
            Assert.Equal("NO", (string)(await Json(service.Post("DISAPP_VALIDA_DESCARGA", descarga)))[0]["response"]);
            // Registering the charge for the distributor's own cut 21 answers "OK", and the same
            // download check then turns to "OK".
            Assert.Equal("OK", (string)(await Json(service.Post("DISAPP_CARGO_RELACION", new { webdis = "200002", id_corte = 21 })))[0]["response"]);
            Assert.Equal("OK", (string)(await Json(service.Post("DISAPP_VALIDA_DESCARGA", descarga)))[0]["response"]);
            // A statement of another distributor is refused.
            Assert.Equal("NO", (string)(await Json(service.Post("DISAPP_CARGO_RELACION", new { webdis = "200002", id_corte = 12 })))[0]["response"]);
        }

        [Fact]
        public async Task DisappConfiguracionesGivesThePaymentReferencesOfTheZone()
        {
            // Zone 1 shows only the Bancomer reference, while zone 2 shows both references.
            var zona1 = (await Json(service.Post("DISAPP_CONFIGURACIONES", new { numdis = 100001 }))).Single();
            var zona2 = (await Json(service.Post("DISAPP_CONFIGURACIONES", new { numdis = 200002 }))).Single();
            Assert.Equal((true, false, true, true), ((bool)zona1["VISIBLE_REF_BANCOMER"], (bool)zona1["VISIBLE_REF_OXXO"], (bool)zona2["VISIBLE_REF_BANCOMER"], (bool)zona2["VISIBLE_REF_OXXO"]));
        }

        [Fact]
        public async Task DisappGetAbonoMinimoGivesTheLatestStatementsAmounts()
        {
            var abono = (await Json(service.Post("DISAPP_GET_ABONOMINIMO", new { numdis = 100001 }))).Single();
            // NUMDIS is 1 for the route number 100001. FECCOR is the same 11/30 cut that DETCOR
            // returns.
            Assert.Equal((1L, Day(11, 30)), ((long)abono["NUMDIS"], (DateTime)abono["FECCOR"]));
            Assert.Equal((750.40m, 15m, 20m, 35.50m), ((decimal)abono["ABOMIN"], (decimal)abono["BLINDAJE"], (decimal)abono["CARCTE"], (decimal)abono["SALVENCIDO"]));
        }

        [Fact]
        public async Task DisappGetDatosClienteGivesTheClientAndItsPurchases()
        {
            var datos = (await Json(service.Post("DISAPP_GET_DATOS_CLIENTE", new { numcte = 2101, distrib = 200002 }))).Single();
            // Unlike DISAPP_DATOS_VD, ERROR here is a boolean.
            Assert.False((bool)datos["ERROR"]);
            Assert.Equal(("DORA SOTO", 1200m, 5000221L), ((string)datos["DATOS_CLIENTE"]["NOMCTE"], (decimal)datos["DATOS_CLIENTE"]["SALCTE"], (long)datos["DATOS_CLIENTE"]["NUMCARD"]));
            Assert.Equal(new[] { 8002, 8001 }, datos["LISTA_COMPRAS"].Select(v => (int)v["NUMVALE"]));
            // An unknown client gives an empty array instead of a row with ERROR set.
            Assert.Empty(await Json(service.Post("DISAPP_GET_DATOS_CLIENTE", new { numcte = 2999, distrib = 200002 })));
        }

        [Fact]
        public async Task DisappGetFeccorGivesTheDateOfTheDistributorsStatement()
        {
            // Returns the "response" field of the first row as a string.
            async Task<string> FechaCorte(int idCorte, string param) => (string)(await Json(service.Post("DISAPP_GET_FECCOR", new { id_corte = idCorte, param })))[0]["response"];
            // A cut belonging to the distributor gives its date as dd/MM/yyyy. Another
            // distributor's cut gives an empty string, and a param containing a letter gives "NO".
            Assert.Equal("30/11/2024", await FechaCorte(12, "100001"));
            Assert.Equal("", await FechaCorte(21, "100001"));
            Assert.Equal("NO", await FechaCorte(12, "1x0001"));
        }

        [Fact]
        public async Task DisappGetLimiteValeGivesTheVoucherAmountBounds()
        {
            // This is a GET with no token, and it answers a single object rather than an array.
            var limites = await Json(service.Get("DISAPP_GET_LIMITE_VALE"));
            Assert.Equal((100m, 3000m, 50m), ((decimal)limites["minimo"], (decimal)limites["limite"], (decimal)limites["step"]));
        }

        [Fact]
        public async Task DisappValidaActualizacionAppAnswersOkOnlyForTheCurrentRelease()
        {
            // Only the build number varies. 240 is answered "OK" and 239 is answered "NO".
            async Task<string> Valida(string compilacion) =>
                (string)(await Json(service.Post("DISAPP_VALIDA_ACTUALIZACION_APP", new { plataforma = "ANDROID", version = "2.4.0", compilacion })))[0]["response"];
            Assert.Equal("OK", await Valida("240"));
            Assert.Equal("NO", await Valida("239"));
        }
    }
}

/*
 * Exercises the showroom and Buen Fin routes through the shared service fixture. Each test posts a
 * JSON body to a named route, reads the answer as a JSON token and checks it against the seeded
 * stores, styles and promotions. The tests only read, so they can run in any order. Most routes
 * take the store-and-style body that Store builds. Where a list is compared whole, the expected
 * order is the order in which the route answers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Seldara.Tests.ServiceFixture;

namespace Seldara.Tests
{
    /// <summary>
    /// The showroom app and Buen Fin routes, on tests/seed/30_aparador.sql: stores 3001 (zone 2) and
    /// 3002 (zone 1), styles 50001-50004, promotions of 50001 in 3001 past, in force and future.
    /// </summary>
    [Collection("service")]
    public class AparadorTests
    {
        /// <summary>
        /// Injected by xUnit as the fixture of the "service" collection. Test classes in one
        /// collection do not run in parallel with each other.
        /// </summary>
        private readonly ServiceFixture service;

        public AparadorTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// The body's field names come from the parameter names, because an anonymous type takes
        /// them as its property names. Renaming numalm or estilom changes the JSON the route
        /// receives.
        /// </summary>
        private Task<JToken> Store(string route, int numalm, int estilom) =>
            Json(service.Post(route, new { numalm, estilom }));

        [Fact]
        public async Task LoginAnswersTheUserForTheRightClaveAndNobodyForAWrongOne()
        {
            // Assert.Single also checks that a right clave yields a list of exactly one row.
            var user = Assert.Single(await Json(service.Post("APPARADOR_LOGIN", new { usuario = 7001, clave = "ap7001" })));
            Assert.Equal(7001, (int)user["USUARIO"]);
            Assert.Equal("ANA", (string)user["NOMBRE"]);
            Assert.Equal("LOPEZ", (string)user["APPATERNO"]);
            Assert.Equal("REYES", (string)user["APMATERNO"]);
            Assert.Equal("VENDEDORA", (string)user["PUESTO"]);
            Assert.Equal(3001, (int)user["NUMALM"]);

            // A wrong clave gives an empty list, not an error status or null.
            Assert.Empty(await Json(service.Post("APPARADOR_LOGIN", new { usuario = 7001, clave = "ap7002" })));
        }

        [Fact]
        public async Task AlmacenesListsTheStores()
        {
            var stores = await Json(service.Post("APARADOR_ALMACENES", new { }));
            // The exact order is checked, so index 1 below is store 3002.
            Assert.Equal(new[] { "3001", "3002" }, stores.Select(s => (string)s["NUMALM"]));
            var norte = stores[1];
            Assert.Equal("SELDARA NORTE", (string)norte["RAZONCOM"]);
            Assert.Equal("BLVD INDEPENDENCIA 2500", (string)norte["DIRECCOM"]);
            Assert.Equal("LAS QUINTAS", (string)norte["COLONCOM"]);
            Assert.Equal("27000", (string)norte["CPCOM"]);
            Assert.Equal("TORREON", (string)norte["CIUDACOM"]);
        }

        [Fact]
        public async Task VersionesListsEachPlatformNewestFirst()
        {
            var versions = await Json(service.Post("APARADOR_VERSIONES", new { }));
            // Joining platform and version checks two things at once: rows are grouped by
            // platform, and within ANDROID the 1.4.0 release comes before 1.3.2.
            Assert.Equal(new[] { "ANDROID 1.4.0", "ANDROID 1.3.2", "IOS 1.4.0" },
                versions.Select(v => (string)v["PLATAFORMA"] + " " + (string)v["VERSION"]));
            // versions[1] is the older ANDROID release. FECALTA comes back as a plain integer, not
            // as a date string.
            Assert.Equal(13, (int)versions[1]["NUMERO_CODIGO"]);
            Assert.Equal(0, (int)versions[1]["ESTATUS"]);
            Assert.Equal(7002, (int)versions[1]["USUALTA"]);
            Assert.Equal(20240815, (int)versions[1]["FECALTA"]);
        }

        [Fact]
        public async Task BuscarEstiloSeldaraFindsTheStyleOfABarcode()
        {
            // The 13-digit barcode is sent as a JSON number.
            var found = Assert.Single(await Json(service.Post("APARADOR_BUSCAR_ESTILOSELDARA", new { codigo = 7501000500223m })));
            Assert.Equal(50002, (long)found["ESTILO_SELDARA"]);

            // A barcode that matches no style gives an empty list.
            Assert.Empty(await Json(service.Post("APARADOR_BUSCAR_ESTILOSELDARA", new { codigo = 7501000599999m })));
        }

        [Fact]
        public async Task ExistenciasGivesEverySizeWithTheStockOfThatStore()
        {
            var centro = await Store("APARADOR_EXISTENCIAS_ESTMOD", 3001, 50001);
            // Each row renders as "TALLA:EXISTENCIA". A size with no stock still appears with 0,
            // and both stores list the same three sizes in the same order.
            Assert.Equal(new[] { "25:4", "26:2", "27:0" }, centro.Select(t => (string)t["TALLA"] + ":" + (int)t["EXISTENCIA"]));

            var norte = await Store("APARADOR_EXISTENCIAS_ESTMOD", 3002, 50001);
            Assert.Equal(new[] { "25:9", "26:0", "27:0" }, norte.Select(t => (string)t["TALLA"] + ":" + (int)t["EXISTENCIA"]));
        }

        [Fact]
        public async Task PromosEspecialesGivesTheStoresPromotionsInForce()
        {
            // The store has past, current and future promotions of style 50001, so Single shows
            // that only the one in force is returned.
            var promos = await Store("APARADOR_PROMOSESPECIALES", 3001, 50001);
            Assert.Equal("3 MESES SIN INTERESES", (string)Assert.Single(promos)["PROMOCION_ESPECIAL"]);

            // Store 3002 gets a different promotion for the same style, so the filter also works
            // by store.
            Assert.Equal("ENVIO GRATIS", (string)Assert.Single(await Store("APARADOR_PROMOSESPECIALES", 3002, 50001))["PROMOCION_ESPECIAL"]);
        }

        [Fact]
        public async Task BuenFinGivesTheStyleWithThePricesOfTheStoresZone()
        {
            // Prices arrive as strings with two decimals, such as "1299.50", so these checks
            // depend on that formatting as well as on the amounts.
            var centro = Assert.Single(await Store("PROMOCIONES_BUENFIN", 3001, 50001));
            Assert.Equal("FLEXI", (string)centro["MARCA"]);
            Assert.Equal("F-4021", (string)centro["ESTILO"]);
            Assert.Equal("NEGRO", (string)centro["COLOR"]);
            Assert.Equal("PIEL", (string)centro["ACABADO"]);
            Assert.Equal("25-27", (string)centro["REGLETA"]);
            Assert.Equal("50001", (string)centro["ESTILO_SELDARA"]);
            Assert.Equal("1299.50", (string)centro["PRECIO"]);
            Assert.Equal("999.00", (string)centro["PRECIO_CONTADO"]);
            Assert.Equal("1099.00", (string)centro["PRECIO_CREDITO"]);
            // APLICA_PRECIO_CREDITO is numeric even though the prices are text.
            Assert.Equal(1, (int)centro["APLICA_PRECIO_CREDITO"]);

            // Store 3002 is in zone 1 and gets a different cash price for the same style, which
            // shows that prices follow the store's zone.
            var norte = Assert.Single(await Store("PROMOCIONES_BUENFIN", 3002, 50001));
            Assert.Equal("1049.00", (string)norte["PRECIO_CONTADO"]);

            // Style 50003 has no Buen Fin row in zone 2, so the answer is empty rather than an
            // error.
            Assert.Empty(await Store("PROMOCIONES_BUENFIN", 3001, 50003));
        }

        [Fact]
        public async Task ChecaAparadorGivesTheStylesKeyOnlyWhereItsZoneHasItInTheBuenFin()
        {
            var key = Assert.Single(await Store("PROMOCIONES_BUENFIN_CHECAAPARADOR", 3001, 50002));
            Assert.Equal(2, (int)key["ZONA"]);
            Assert.Equal("ANDREA", (string)key["MARCA"]);
            Assert.Equal("A-2210", (string)key["ESTILO"]);
            Assert.Equal("CAFE", (string)key["COLOR"]);
            Assert.Equal("GAMUZA", (string)key["MATERIAL"]);

            // Store 3002's zone does not carry style 50002 in the Buen Fin, so no key comes back.
            Assert.Empty(await Store("PROMOCIONES_BUENFIN_CHECAAPARADOR", 3002, 50002));
        }

        [Fact]
        public async Task BuenFinPromoListsAllTheStylesPromotionsWithTheirDates()
        {
            var promos = await Store("PROMOCIONES_BUENFIN_PROMO", 3001, 50001);
            // All four promotions of the style in store 3001 come back, whether past, in force or
            // future, so this route does not filter by date. Two rows share the same TIPO and
            // PAGO.
            Assert.Equal(new[] { "DESCUENTO CONTADO", "BILLETERA CREDITO", "DESCUENTO CONTADO", "DESCUENTO CONTADO" },
                promos.Select(p => (string)p["TIPO"] + " " + (string)p["PAGO"]));

            var pasada = promos[0];
            Assert.Equal(new DateTime(2020, 11, 13), (DateTime)pasada["FECHA_INICIO"]);
            Assert.Equal(new DateTime(2020, 11, 16), (DateTime)pasada["FECHA_FIN"]);
            Assert.Equal(300m, (decimal)pasada["DESCUENTO"]);
            Assert.Equal(999.50m, (decimal)pasada["PRECIO_OFERTA"]);
            // The figures agree: 1299.50 minus 300 is 999.50, and 300 / 1299.50 × 100 = 23.086…,
            // which rounds to 23.09.
            Assert.Equal(23.09m, (decimal)pasada["PORCENTAJE"]);

            var billetera = promos[1];
            Assert.Equal(150m, (decimal)billetera["BILLETERA"]);
            // A wallet promotion carries its amount in BILLETERA instead, and its offer price is
            // 0.
            Assert.Equal(0m, (decimal)billetera["PRECIO_OFERTA"]);
            Assert.Equal(6, (long)billetera["QUINCENAS_VARIABLES"]);
            Assert.Equal(new DateTime(2030, 1, 15), (DateTime)billetera["FECHA_EMPIEZA_PAGAR"]);
            Assert.Equal(12, (long)billetera["QUINCENAS_COMPRE_HOY"]);

            // Store 3002 gets no rows, so the list is specific to the store.
            Assert.Empty(await Store("PROMOCIONES_BUENFIN_PROMO", 3002, 50001));
        }

        [Fact]
        public async Task BuenFinActualGivesTheLatestPromotionInForceAndNoneOutsideItsDates()
        {
            // The next test finds two promotions in force, yet this route answers a single one:
            // the discount of 200, with BILLETERA 0.
            var actual = Assert.Single(await Store("PROMOCIONES_BUENFIN_ACTUAL", 3001, 50001));
            Assert.Equal(1299.50m, (decimal)actual["PRECIO"]);
            Assert.Equal(200m, (decimal)actual["DESCUENTO"]);
            Assert.Equal(0m, (decimal)actual["BILLETERA"]);

            // Store 3002 has nothing in force for this style, so the answer is empty.
            Assert.Empty(await Store("PROMOCIONES_BUENFIN_ACTUAL", 3002, 50001));
        }

        [Fact]
        public async Task BuenFinAparadorActualGivesEveryPromotionInForceAndNoneOutsideItsDates()
        {
            // Both promotions in force are returned, wallet first. Each repeats the normal price
            // PRENOR and carries 0 in whichever of DESCUENTO or BILLETERA its type does not use.
            var actuales = await Store("PROMOCIONES_BUEN_FIN_APARADOR_ACTUAL", 3001, 50001);
            Assert.Equal(new[] { "BILLETERA CREDITO", "DESCUENTO CONTADO" }, actuales.Select(p => (string)p["TIPO"] + " " + (string)p["PAGO"]));
            Assert.All(actuales, p => Assert.Equal(1299.50m, (decimal)p["PRENOR"]));
            Assert.Equal(new[] { 0m, 200m }, actuales.Select(p => (decimal)p["DESCUENTO"]));
            Assert.Equal(new[] { 150m, 0m }, actuales.Select(p => (decimal)p["BILLETERA"]));
        }
    }
}

/*
 * Exercises the store-audit routes end to end: catalogue reads, creating and editing audits and
 * rubros, rating groups and ratings, filled-in audits and photo uploads. Call posts a body and
 * parses the answer. Rows flattens each row into a space-joined string of chosen fields and sorts
 * the results, so assertions do not depend on the route's row order. Writing tests use their own
 * seeded ids (audits 3 to 6, groups 4 and 5, ratings 6 and 7) or fresh names, so they do not
 * disturb one another. Read tests use Contains or Subset wherever other tests may add rows.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Seldara.Tests.ServiceFixture;

namespace Seldara.Tests
{
    /// <summary>
    /// The store-audit routes (AUDITORIA database) over the rows of tests/seed/01_auditoria.sql: audit 1
    /// and rating groups 1-2 are only read; each writing test changes rows of its own.
    /// </summary>
    [Collection("service")]
    public class AuditoriaTests
    {
        // A 2x2 JPEG (648 bytes), made once with System.Drawing under Mono.
        private const string Jpeg =
            "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDAAgGBgcGBQgHBwcJCQgKDBQNDAsLDBkSEw8UHRofHh0aHBwgJC4nICIsIxwcKDcpLDAxNDQ0Hyc5PTgyPC4zNDL/" +
            "2wBDAQkJCQwLDBgNDRgyIRwhMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjL/wAARCAACAAIDASIAAhEBAxEB/8QA" +
            "HwAAAQUBAQEBAQEAAAAAAAAAAAECAwQFBgcICQoL/8QAtRAAAgEDAwIEAwUFBAQAAAF9AQIDAAQRBRIhMUEGE1FhByJxFDKBkaEII0KxwRVS0fAkM2JyggkK" +
            "FhcYGRolJicoKSo0NTY3ODk6Q0RFRkdISUpTVFVWV1hZWmNkZWZnaGlqc3R1dnd4eXqDhIWGh4iJipKTlJWWl5iZmqKjpKWmp6ipqrKztLW2t7i5usLDxMXG" +
            "x8jJytLT1NXW19jZ2uHi4+Tl5ufo6erx8vP09fb3+Pn6/8QAHwEAAwEBAQEBAQEBAQAAAAAAAAECAwQFBgcICQoL/8QAtREAAgECBAQDBAcFBAQAAQJ3AAEC" +
            "AxEEBSExBhJBUQdhcRMiMoEIFEKRobHBCSMzUvAVYnLRChYkNOEl8RcYGRomJygpKjU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6goOE" +
            "hYaHiImKkpOUlZaXmJmaoqOkpaanqKmqsrO0tba3uLm6wsPExcbHyMnK0tPU1dbX2Nna4uPk5ebn6Onq8vP09fb3+Pn6/9oADAMBAAIRAxEAPwDwBmZ2LMxZ" +
            "mOSSckmiiilHZGlX45erP//Z";

        /// <summary>
        /// Injected by xUnit as the "service" collection fixture, shared with the other classes of
        /// that collection.
        /// </summary>
        private readonly ServiceFixture service;

        public AuditoriaTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// A null body becomes an empty object, so every route receives a JSON object even when it
        /// takes no parameters.
        /// </summary>
        private Task<JToken> Call(string route, object body = null) => Json(service.Post(route, body ?? new { }));

        /// <summary>
        /// Example: the fields ID_AUDITORIA, AUDITORIA, ID_CAT_REPORTE on a row {1, LIMPIEZA, 1}
        /// give "1 LIMPIEZA 1". A field the row lacks casts to null, and string.Join writes it as
        /// empty. The sort compares strings, so "10 …" would come before "2 …".
        /// </summary>
        private static List<string> Rows(IEnumerable<JToken> list, params string[] fields) =>
            list.Select(row => string.Join(" ", fields.Select(f => (string)row[f]))).OrderBy(s => s).ToList();

        /// <summary>"RUBRO: id rating, ..." for each rubro of DATOS_RUBROS_ALMACENES_AUDITORIA.</summary>
        private static List<string> RubrosWithRatings(JToken datos) =>
            datos["rubros"].Select(r => r["RUBRO"] + ": " + string.Join(", ", Rows(r["CALIFIS"], "ID_CAT_CALIFICACION", "CALIFICACION")))
                .OrderBy(s => s).ToList();

        /// <summary>
        /// This route answers an object, and its audet array holds the audits.
        /// </summary>
        private async Task<List<string>> Audits() =>
            Rows((await Call("SELECT_CATALOFO_AUDITORIA"))["audet"], "ID_AUDITORIA", "AUDITORIA", "ID_CAT_REPORTE");

        private async Task<List<string>> Groups() =>
            Rows(await Call("TOTAL_GRUPOS_AUDITORIA"), "ID_GRUPO_CALIFICACION", "GRUPO", "DESCRIPCION");

        private async Task<List<string>> RatingsOfGroup(int id) =>
            Rows(await Call("CALIFICACIONES_GRUPO_AUDITORIA", new { id }), "ID_CAT_CALIFICACION", "CALIFICACION", "ID_GRUPO");

        [Fact]
        public async Task LoginAuditoriaAnswersTheUserAndPermissionsOnlyForItsClave()
        {
            // LOGIN_AUDITORIA answers one object with a nested PERMISOS array. Wrapping the object
            // in an array lets Rows flatten it like a list.
            var user = await Call("LOGIN_AUDITORIA", new { usuario = 9001, clave = "clave9001" });
            Assert.Equal("9001 ANA AUDITORA AUDITOR AUDITORIA 1", Rows(new[] { user }, "USUARIO", "NOMBRE", "PUESTO", "DEPTO", "ZONA").Single());
            // Permissions are listed with their ESTATUS, so the inactive one (0) still appears.
            Assert.Equal(new[] { "1 10 1", "2 20 0" }, Rows(user["PERMISOS"], "ID_PERMISO", "ID_MODULO", "ESTATUS"));

            // A wrong clave answers JSON null, not an empty list or an error status.
            Assert.Equal(JTokenType.Null, (await Call("LOGIN_AUDITORIA", new { usuario = 9001, clave = "clave9002" })).Type);
        }

        [Fact]
        public async Task GerenteTiendaAuditoriaAnswersTheUser()
        {
            var user = await Call("GERENTE_TIENDA_AUDITORIA", new { usuario = 9002 });
            Assert.Equal("9002 GERARDO GERENTE GERENTE TIENDAS 2", Rows(new[] { user }, "USUARIO", "NOMBRE", "PUESTO", "DEPTO", "ZONA").Single());
        }

        [Fact]
        public async Task AlmacenAuditoriaListsTheActiveStoresOfActiveAudits()
        {
            // Other tests create audits with stores, so only audits 1 and 2 are looked at. Of
            // those, only audit 1's store is expected.
            var rows = (await Call("ALMACEN_AUDITORIA")).Where(r => (int)r["ID_AUDITORIA"] <= 2);
            Assert.Equal(new[] { "1 101 LIMPIEZA 1" }, Rows(rows, "ID_AUDITORIA", "NUMALM", "AUDITORIA", "ID_CAT_REPORTE"));
        }

        [Fact]
        public async Task SoloAlmacenesAuditoriaListsTheOpenStores()
        {
            Assert.Equal(new[] { "101 CENTRO", "102 NORTE" }, Rows(await Call("SOLO_ALMACENES_AUDITORIA"), "NUMALM", "SUCURSAL"));
        }

        [Fact]
        public async Task SoloRubrosAuditoriaListsEveryRubro()
        {
            var rubros = Rows(await Call("SOLO_RUBROS_AUDITORIA"), "ID_RUBRO", "RUBRO");
            // Write tests add rubros, so this only requires the three seeded rubros to be among
            // those listed.
            Assert.Subset(rubros.ToHashSet(), new HashSet<string> { "1 PISOS", "2 CAJAS", "3 BODEGA" });
        }

        [Fact]
        public async Task ReportesCatAuditoriaListsTheActiveReports()
        {
            Assert.Equal(new[] { "1 MENSUAL Reporte mensual", "2 SEMANAL Reporte semanal" },
                Rows(await Call("REPORTES_CAT_AUDITORIA"), "ID_CAT_REPORTE", "NOMBRE", "DESCRIPCION"));
        }

        [Fact]
        public async Task RubrosAuditoriaPairsTheActiveRubrosOfAnAuditWithTheirActiveRatings()
        {
            // BODEGA is off the audit, MALO is retired, X belongs to a retired group.
            Assert.Equal(new[] { "1 PISOS 1 SI", "1 PISOS 2 NO", "2 CAJAS 3 BUENO" },
                Rows(await Call("RUBROS_AUDITORIA", new { auditoria = 1 }), "ID_RUBRO", "RUBRO", "ID_CAT_CALIFICACION", "CALIFICACION"));
        }

        [Fact]
        public async Task TotalGruposAuditoriaListsTheActiveGroups()
        {
            // Other tests create, rename and retire groups, hence Contains. Group 3 is seeded
            // retired and must not appear.
            var groups = await Groups();
            Assert.Contains("1 SI/NO Cumple o no cumple", groups);
            Assert.Contains("2 ESCALA Del 1 al 5", groups);
            Assert.DoesNotContain(groups, g => g.StartsWith("3 "));
        }

        [Fact]
        public async Task CatCalificacionAuditoriaListsActiveRatingsOfActiveGroupsWithTheirGroup()
        {
            var ratings = Rows(await Call("CAT_CALIFICACION_AUDITORIA"), "ID_CAT_CALIFICACION", "CALIFICACION", "ID_GRUPO", "GRUPO", "DESCRIPCION");
            Assert.Contains("1 SI 1 SI/NO Cumple o no cumple", ratings);
            Assert.Contains("3 BUENO 2 ESCALA Del 1 al 5", ratings);
            // Rating 4 is the retired MALO, and rating 5 is excluded as well, so neither may show
            // up.
            Assert.DoesNotContain(ratings, r => r.StartsWith("4 ") || r.StartsWith("5 "));
        }

        [Fact]
        public async Task CalificacionesGrupoAuditoriaListsTheActiveRatingsOfAGroup()
        {
            // Group 1 is only read by the tests, so an exact list is safe here.
            Assert.Equal(new[] { "1 SI 1", "2 NO 1" }, await RatingsOfGroup(1));
        }

        [Fact]
        public async Task DatosCalificacionAuditoriaAnswersARating()
        {
            var rating = await Call("DATOS_CALIFICACION_AUDITORIA", new { id = 3 });
            Assert.Equal("BUENO", (string)rating["CALIFICACION"]);
            Assert.Equal(2, (int)rating["ID_GRUPO"]);
            // VALOR comes back as a decimal.
            Assert.Equal(3.5m, (decimal)rating["VALOR"]);
            // Without an id the route fails with status 500 rather than answering null.
            Assert.Equal(HttpStatusCode.InternalServerError, (await service.Post("DATOS_CALIFICACION_AUDITORIA", new { })).StatusCode);
        }

        [Fact]
        public async Task SelectCatalogoAuditoriaAnswersTheActiveAuditsAndReports()
        {
            // One call answers both lists, audet and reportes. Audit 2 is left out while audit 1
            // is present.
            var datos = await Call("SELECT_CATALOFO_AUDITORIA");
            var audits = Rows(datos["audet"], "ID_AUDITORIA", "AUDITORIA", "ID_CAT_REPORTE");
            Assert.Contains("1 LIMPIEZA 1", audits);
            Assert.DoesNotContain(audits, a => a.StartsWith("2 "));
            Assert.Equal(new[] { "1 MENSUAL Reporte mensual", "2 SEMANAL Reporte semanal" }, Rows(datos["reportes"], "ID_CAT_REPORTE", "NOMBRE", "DESCRIPCION"));
        }

        [Fact]
        public async Task DatosRubrosAlmacenesAuditoriaAnswersTheStoresAndRubrosOfAnAudit()
        {
            // The field named estatus carries the audit id (1 here). The creation test below
            // passes a new audit's id in the same field.
            var datos = await Call("DATOS_RUBROS_ALMACENES_AUDITORIA", new { estatus = 1 });
            Assert.Equal(new[] { "101 CENTRO" }, Rows(datos["almacenes"], "NUMALM", "SUCURSAL"));
            // BODEGA is off the audit and X in a retired group; this read keeps the retired rating MALO.
            Assert.Equal(new[] { "CAJAS: 3 BUENO, 4 MALO", "PISOS: 1 SI, 2 NO" }, RubrosWithRatings(datos));
            // An empty body makes the route fail with 500.
            Assert.Equal(HttpStatusCode.InternalServerError, (await service.Post("DATOS_RUBROS_ALMACENES_AUDITORIA", new { })).StatusCode);
        }

        [Fact]
        public async Task AuditoriaCatalogoCreatesAnAuditWithItsStoresRubrosAndRatingsOrNothing()
        {
            // The anonymous type's property names become the JSON field names: each store is
            // {NUMALM}, and each rubro nests its ratings under CALIFIS.
            var lista = new
            {
                AUDITORIA = "ALTA CATALOGO", USUARIO_ALTA = 9001, ID_CAT_REPORTE = 2,
                ALMACEN = new[] { new { NUMALM = 101 }, new { NUMALM = 102 } },
                RUBROS = new[]
                {
                    new { RUBRO = "ESCAPARATE", CALIFIS = new[] { new { ID_CAT_CALIFICACION = 1 }, new { ID_CAT_CALIFICACION = 2 } } },
                    new { RUBRO = "PROBADORES", CALIFIS = new[] { new { ID_CAT_CALIFICACION = 3 } } }
                }
            };
            // A successful write answers the bare JSON string "OK".
            Assert.Equal("OK", (string)await Call("AUDITORIA_CATALOGO", new { lista }));
            // The new id is not returned, so the audit is found by its unique name and report 2,
            // and the id is parsed from the first field of its Rows string.
            var created = (await Audits()).Single(a => a.EndsWith(" ALTA CATALOGO 2"));
            var datos = await Call("DATOS_RUBROS_ALMACENES_AUDITORIA", new { estatus = int.Parse(created.Split(' ')[0]) });
            Assert.Equal(new[] { "101 CENTRO", "102 NORTE" }, Rows(datos["almacenes"], "NUMALM", "SUCURSAL"));
            Assert.Equal(new[] { "ESCAPARATE: 1 SI, 2 NO", "PROBADORES: 3 BUENO" }, RubrosWithRatings(datos));

            // A rating without id undoes the audit and the rubro already written.
            var broken = new
            {
                AUDITORIA = "ALTA ROTA", USUARIO_ALTA = 9001, ID_CAT_REPORTE = 1,
                ALMACEN = new[] { new { NUMALM = 101 } },
                RUBROS = new[] { new { RUBRO = "RUBRO ROTO", CALIFIS = new[] { new { ID_CAT_CALIFICACION = 0 } } } }
            };
            // Rating id 0 makes the route answer "Error id_cat". The checks that follow show that
            // neither the audit nor its rubro remains.
            Assert.Equal("Error id_cat", (string)await Call("AUDITORIA_CATALOGO", new { lista = broken }));
            Assert.DoesNotContain(await Audits(), a => a.Contains("ALTA ROTA"));
            Assert.DoesNotContain(Rows(await Call("SOLO_RUBROS_AUDITORIA"), "RUBRO"), r => r == "RUBRO ROTO");
        }

        [Fact]
        public async Task SelectRubrosAlmacenesUpdateAuditoriaUpdatesAnAuditItsStoresRubrosAndRatings()
        {
            // Every store, rubro and rating carries ESTATUS and NUEVO. NUEVO true adds a row,
            // false changes an existing one, and ESTATUS 0 switches it off. A rubro with ID_RUBRO
            // 0 and NUEVO true is created.
            var valor = new
            {
                ID_AUDITORIA = 3, AUDITORIA = "EDITADA", ID_CAT_REPORTE = 2, USUARIO_MODIFICA = 9001,
                ALMACEN = new[] { new { NUMALM = 101, ESTATUS = 0, NUEVO = false }, new { NUMALM = 102, ESTATUS = 1, NUEVO = true } },
                RUBROS = new[]
                {
                    new { ID_RUBRO = 4, RUBRO = "ENTRADA", ESTATUS = 1, NUEVO = false, CALIFIS = new[]
                        { new { ID_CAT_CALIFICACION = 1, ESTATUS = 0, NUEVO = false }, new { ID_CAT_CALIFICACION = 2, ESTATUS = 1, NUEVO = true } } },
                    new { ID_RUBRO = 0, RUBRO = "SALIDA", ESTATUS = 1, NUEVO = true, CALIFIS = new[]
                        { new { ID_CAT_CALIFICACION = 3, ESTATUS = 1, NUEVO = true } } }
                }
            };
            Assert.Equal("OK", (string)await Call("SELECT_RUBROS_ALMACENES_UPDATE_AUDITORIA", new { valor }));

            Assert.Contains("3 EDITADA 2", await Audits());
            var datos = await Call("DATOS_RUBROS_ALMACENES_AUDITORIA", new { estatus = 3 });
            // Store 101 was switched off and 102 added, so only 102 remains. In ENTRADA, rating 1
            // was switched off and 2 added, and SALIDA is created with rating 3.
            Assert.Equal(new[] { "102 NORTE" }, Rows(datos["almacenes"], "NUMALM", "SUCURSAL"));
            Assert.Equal(new[] { "ENTRADA: 2 NO", "SALIDA: 3 BUENO" }, RubrosWithRatings(datos));
        }

        [Fact]
        public async Task InsertRubroAuditoriaAddsARubroOnceAndUpdatesIt()
        {
            // opcion 1 adds a rubro. In this body the ratings list is named CALIS, not CALIFIS.
            var rubro = new { ID_AUDITORIA = 4, RUBRO = "ILUMINACION", ID_USUARIO = 9001, CALIS = new[] { new { ID_CAT_CALIFICACION = 1 }, new { ID_CAT_CALIFICACION = 2 } } };
            Assert.Equal("OK", (string)await Call("INSERT_RUBRO_AUDITORIA", new { opcion = 1, rubro }));
            // A second identical add is refused, with a text answer instead of "OK".
            Assert.Equal("El rubro ya existe en la auditoría", (string)await Call("INSERT_RUBRO_AUDITORIA", new { opcion = 1, rubro }));
            var rows = await Call("RUBROS_AUDITORIA", new { auditoria = 4 });
            Assert.Equal(new[] { "ILUMINACION 1 SI", "ILUMINACION 2 NO" }, Rows(rows, "RUBRO", "ID_CAT_CALIFICACION", "CALIFICACION"));

            // The add does not return the rubro id, so it is read from the listing. rows[0] works
            // because both rows belong to the same rubro.
            var edit = new
            {
                ID_RUBRO = (int)rows[0]["ID_RUBRO"], RUBRO = "LUCES", ID_USUARIO = 9001,
                CALIS = new[] { new { ID_CAT_CALIFICACION = 1, ESTATUS = 0, NUEVO = false }, new { ID_CAT_CALIFICACION = 3, ESTATUS = 1, NUEVO = true } }
            };
            // opcion 3 edits the rubro: it renames it, switches rating 1 off and adds rating 3,
            // leaving ratings 2 and 3 under the new name.
            Assert.Equal("OK", (string)await Call("INSERT_RUBRO_AUDITORIA", new { opcion = 3, rubro = edit }));
            Assert.Equal(new[] { "LUCES 2 NO", "LUCES 3 BUENO" },
                Rows(await Call("RUBROS_AUDITORIA", new { auditoria = 4 }), "RUBRO", "ID_CAT_CALIFICACION", "CALIFICACION"));
        }

        [Fact]
        public async Task EliminarRubroTakesRubrosOffTheirAudit()
        {
            // ID_RUBROS is a list, so several rubros of one audit can be removed at once. Removing
            // 5 leaves audit 5 with only rubro 6.
            Assert.Equal("OK", (string)await Call("ELIMINAR_RUBRO", new { lista = new { ID_AUDITORIA = 5, ID_USUARIO = 9001, ID_RUBROS = new[] { 5 } } }));
            Assert.Equal(new[] { "6 TECHOS" }, Rows(await Call("RUBROS_AUDITORIA", new { auditoria = 5 }), "ID_RUBRO", "RUBRO"));

            // An id that matches no rubro answers "Error delete".
            Assert.Equal("Error delete", (string)await Call("ELIMINAR_RUBRO", new { lista = new { ID_AUDITORIA = 5, ID_USUARIO = 9001, ID_RUBROS = new[] { 999 } } }));
        }

        [Fact]
        public async Task EliminarAuditoriaRetiresAnAudit()
        {
            Assert.Contains("6 A BORRAR 1", await Audits());
            // idaudet names the audit. Once retired it leaves the catalogue listing.
            Assert.Equal("OK", (string)await Call("ELIMINAR_AUDITORIA", new { usuario = 9001, idaudet = 6 }));
            Assert.DoesNotContain("6 A BORRAR 1", await Audits());

            // An unknown audit id answers "Error update".
            Assert.Equal("Error update", (string)await Call("ELIMINAR_AUDITORIA", new { usuario = 9001, idaudet = 999 }));
        }

        [Fact]
        public async Task GrupoCalificacionesNuevoCreatesAGroupWhoseNameIsFree()
        {
            var lista = new { GRUPO = "GRUPO NUEVO", DESCRIPCION = "Creado", ID_USUARIO = 9001 };
            Assert.Equal("OK", (string)await Call("GRUPO_CALIFICACIONES_NUEVO", new { lista }));
            // Repeating the same group name answers "Grupo existente". Single then shows that the
            // group was written only once.
            Assert.Equal("Grupo existente", (string)await Call("GRUPO_CALIFICACIONES_NUEVO", new { lista }));
            Assert.Single(await Groups(), g => g.EndsWith(" GRUPO NUEVO Creado"));
        }

        [Fact]
        public async Task EditarGrupoAuditoriaRenamesAGroupButNotToATakenNameAndDescription()
        {
            var lista = new { ID_GRUPO_CALIFICACION = 4, GRUPO = "GRUPO EDITADO", DESCRIPCION = "Despues", ID_USUARIO = 9001 };
            Assert.Equal("OK", (string)await Call("EDITAR_GRUPO_AUDITORIA", new { lista }));
            Assert.Contains("4 GRUPO EDITADO Despues", await Groups());

            var taken = new { ID_GRUPO_CALIFICACION = 4, GRUPO = "SI/NO", DESCRIPCION = "Despues", ID_USUARIO = 9001 };
            // The name of group 1 is refused both with the same description and with another one.
            Assert.Equal("Grupo existente", (string)await Call("EDITAR_GRUPO_AUDITORIA", new { lista = taken }));
            Assert.Equal("Grupo existente", (string)await Call("EDITAR_GRUPO_AUDITORIA", new { lista = new { ID_GRUPO_CALIFICACION = 4, GRUPO = "SI/NO", DESCRIPCION = "Otra", ID_USUARIO = 9001 } }));
            // The refused edits left group 4 as the first edit made it.
            Assert.Contains("4 GRUPO EDITADO Despues", await Groups());
        }

        [Fact]
        public async Task RemoveGrupoAuditoriaRetiresAGroup()
        {
            Assert.Contains("5 A QUITAR Se quita", await Groups());
            // Group 5 is retired and so leaves the list of active groups.
            Assert.Equal("OK", (string)await Call("REMOVE_GRUPO_AUDITORIA", new { id = 5, usuario = 9001 }));
            Assert.DoesNotContain(await Groups(), g => g.StartsWith("5 "));
        }

        [Fact]
        public async Task NuevaCalificacionAuditoriaAddsARatingOnceToItsGroup()
        {
            var lista = new { CALIFICACION = "REGULAR", VALOR = 2.5m, ID_GRUPO = 2, ID_USUARIO = 9001 };
            Assert.Equal("OK", (string)await Call("NUEVA_CALIFICACION_AUDITORIA", new { lista }));
            // A second rating with the same name in group 2 answers "EXISTE".
            Assert.Equal("EXISTE", (string)await Call("NUEVA_CALIFICACION_AUDITORIA", new { lista }));

            // The new id is found through the group's list and then used to read the stored VALOR
            // back.
            var created = (await RatingsOfGroup(2)).Single(r => r.EndsWith(" REGULAR 2"));
            var rating = await Call("DATOS_CALIFICACION_AUDITORIA", new { id = int.Parse(created.Split(' ')[0]) });
            Assert.Equal(2.5m, (decimal)rating["VALOR"]);
        }

        [Fact]
        public async Task EditarCalificacionAuditoriaUpdatesARating()
        {
            // This body uses ID_GRUPO_CALIFICACION and USUARIO_ALTA, whereas the creation body
            // uses ID_GRUPO and ID_USUARIO.
            var lista = new { ID_CAT_CALIFICACION = 6, CALIFICACION = "EDITADA", ID_GRUPO_CALIFICACION = 2, USUARIO_ALTA = 9001, VALOR = 4.25m };
            Assert.Equal("OK", (string)await Call("EDITAR_CALIFICACION_AUDITORIA", new { lista }));
            var rating = await Call("DATOS_CALIFICACION_AUDITORIA", new { id = 6 });
            // The string cast renders the decimal 4.25 as "4.25".
            Assert.Equal("EDITADA 2 4.25", Rows(new[] { rating }, "CALIFICACION", "ID_GRUPO", "VALOR").Single());
        }

        [Fact]
        public async Task EliminarCalificacionAuditoriaRetiresARating()
        {
            Assert.Contains("7 A BORRAR 2", await RatingsOfGroup(2));
            // Rating 7 is retired and so drops out of group 2's active list.
            Assert.Equal("OK", (string)await Call("ELIMINAR_CALIFICACION_AUDITORIA", new { id = 7, usuario = 9001 }));
            Assert.DoesNotContain("7 A BORRAR 2", await RatingsOfGroup(2));
        }

        /// <summary>
        /// Builds one filled-in rubro of audit 1 in store 101, where only the rubro, rating, value
        /// and comment vary. VALOR is sent as a string, and COMENTARIO may be null.
        /// </summary>
        private static object Detalle(int rubro, int calificacion, string valor, string comentario) => new
        {
            ID_RUBRO = rubro, ID_AUDITORIA = 1, ID_CAT_CALIFICACION = calificacion, NUMALM = 101,
            VALOR = valor, COMENTARIO = comentario, USUARIO_ALTA = 9001, USUARIO_GERENTE = 9002
        };

        [Fact]
        public async Task PruebaListaStoresAFilledInAuditWithOneDetailPerRubro()
        {
            var lista = new[] { Detalle(1, 1, "10", "Limpio"), Detalle(2, 3, "3.5", null) };
            var first = await Call("PRUEBA_LISTA", new { lista });
            // Posting the same list twice must create two separate headers.
            var second = await Call("PRUEBA_LISTA", new { lista });

            // Header ids are positive and grow with each call.
            Assert.True((int)second["ID_AUDITORIA_ENC"] > (int)first["ID_AUDITORIA_ENC"] && (int)first["ID_AUDITORIA_ENC"] > 0);
            // The detail array keeps the input order, and each detail gets its own increasing id.
            var detalles = first["RUBROSDETALELS"];
            Assert.Equal(new[] { 1, 2 }, detalles.Select(d => (int)d["ID_RUBRO"]));
            Assert.True((int)detalles[1]["ID_AUDITORIA_DETALLE"] > (int)detalles[0]["ID_AUDITORIA_DETALLE"] && (int)detalles[0]["ID_AUDITORIA_DETALLE"] > 0);

            // A rubro without rating (id 0) is skipped and the rest of the audit is still stored.
            var skipped = await Call("PRUEBA_LISTA", new { lista = new[] { Detalle(1, 0, "0", null), Detalle(2, 3, "3.5", null) } });
            Assert.True((int)skipped["ID_AUDITORIA_ENC"] > (int)second["ID_AUDITORIA_ENC"]);
            // Rubro 1 with rating 0 was dropped, and only rubro 2 was stored under the new header.
            Assert.Equal(new[] { 2 }, skipped["RUBROSDETALELS"].Select(d => (int)d["ID_RUBRO"]));
        }

        [Fact]
        public async Task AuditoriaFotografiaStoresThePhotoOfADetailAsAJpegFile()
        {
            // A fresh header gives a folder name of its own, so the file from one run cannot be
            // mistaken for another's.
            var encabezado = await Call("PRUEBA_LISTA", new { lista = new[] { Detalle(1, 2, "0", "Sucio") } });
            int enc = (int)encabezado["ID_AUDITORIA_ENC"];
            // The code's Windows path is, under Mono on Linux, one file name in the host's working directory.
            var folder = Path.Combine(Directory.GetCurrentDirectory(), $@"C:\\imagenesAuditoria\\{enc}");
            // For header 12 the expected file is …\1\img-12-1-7.jpg, where 7 is the ident sent
            // below.
            var file = $@"{folder}\1\img-{enc}-1-7.jpg";
            // Clears any leftover file. File.Delete does nothing when the file is absent.
            File.Delete(file);

            // enc is the first detail object answered above, while id_enc is the header id.
            var answer = await Call("AUDITORIA_FOTOGRAFIA", new
            {
                lista = new { ID_RUBRO = 1, FOTOBYTE = Jpeg }, enc = encabezado["RUBROSDETALELS"][0],
                usuario = 9001, ident = 7, id_enc = enc
            });
            // Success is reported as "OK" in the FOTOBYTE field of the answer.
            Assert.Equal("OK", (string)answer["FOTOBYTE"]);
            // FF D8 is the JPEG start-of-image marker. This shows the file holds the decoded image
            // bytes, not the base64 text.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(file).Take(2));
            File.Delete(file);
            // Directory.Delete without recursion needs empty folders, so the inner folder is
            // removed before its parent.
            Directory.Delete($@"{folder}\1");
            Directory.Delete(folder);
        }

        [Fact]
        public async Task AuditoriaFotograciaListaWritesEveryPhotoAsAJpegFileInTheAuditsFolder()
        {
            // Each audit's folder (enc, then det); a second audit's upload leaves the first one's photos.
            string Folder(int enc) => Path.Combine(Directory.GetCurrentDirectory(), $@"C:\\inetpub\\wwwroot\\imagenesAuditoria\\{enc}\\1");
            // Three files are expected: img-0 and img-1 for header 1, and img-0 for header 2.
            // Numbering starts at 0 within each upload.
            var files = new[] { 0, 1 }.Select(i => $@"{Folder(1)}\\img-{i}.jpg").Append($@"{Folder(2)}\\img-0.jpg").ToList();
            // Deleting missing files does nothing, so this only clears what an earlier run left
            // behind.
            files.ForEach(File.Delete);

            var lista = new[] { new { FOTOBYTE = Jpeg }, new { FOTOBYTE = Jpeg } };
            var answer = await Call("AUDITORIA_FOTOGRACIA_LISTA", new { lista, det = 1, enc = 1, usuario = 9001, ident = 1 });
            // FOTOBYTE of the answer holds, as a string, the number of photos written.
            Assert.Equal("2", (string)answer["FOTOBYTE"]);
            Assert.Equal("1", (string)(await Call("AUDITORIA_FOTOGRACIA_LISTA", new { lista = lista.Take(1), det = 1, enc = 2, usuario = 9001, ident = 1 }))["FOTOBYTE"]);
            // Both uploads' files exist at the end, so the second upload into header 2 left header
            // 1's photos in place.
            Assert.All(files, f => Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(f).Take(2)));
            files.ForEach(File.Delete);
            // The folders are removed only after their files, since they must be empty.
            Directory.Delete(Folder(1));
            Directory.Delete(Folder(2));
        }
    }
}

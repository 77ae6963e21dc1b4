/*
 * Reads catalog data from stored procedures: articles with their photos, stock per store, size
 * lists, app configuration flags, a customer's coupon, and sale-event prices and promotions. Each
 * method follows the same order: create a BaseDatos, Conectar, CrearComando with a procedure name,
 * AsignarParametro for each input, EjecutarConsultaTabla, and then project every DataRow into a
 * model, putting a default in place of any DBNull column. The methods share no state, and each
 * call opens and closes its own connection in a finally block. Failures are handled differently
 * from method to method, so callers must check for null or for a placeholder result.
 */
using Seldara.Web.Api.Datos;
using Seldara.Web.Api.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Configuration;
using System.Web.UI;

namespace Seldara.Web.Vale.Repositorio
{
    public partial class Repo
    {
        /// <summary>
        /// Returns a single article identified by base and color, with its photo list attached, or
        /// null when anything inside the try fails. The article comes from the first row of the
        /// procedure's result. The photos come from a second run of the same command.
        /// </summary>
        public CLAPP_ART Clapp_getArticulo(string id, string Color)//Model para estructura de los registros en la base de datos
        {
            // This line runs before the try, so a null id or Color throws NullReferenceException
            // straight to the caller. It does not produce the null return that the catch gives.
            Console.WriteLine(id.ToString() + " " + Color.ToString());

            // A new BaseDatos is created on every call, and the finally block below is what
            // releases its connection.
            BaseDatos BD = new BaseDatos();
            try
            {
                BD.Conectar();
                BD.CrearComando("CLAPP_getArticuloBaseColor", tipoComando.storedProcedure);
                // The string is parsed with Convert.ToDecimal under the current culture. For
                // example, "1234" becomes 1234m. Text that is not numeric throws FormatException
                // inside the try, so the method returns null.
                BD.AsignarParametro("@base", Convert.ToDecimal(id));
                // Color must be integer text. For example, "7" becomes 7, but "7.5" throws
                // FormatException and the method returns null.
                BD.AsignarParametro("@color", Convert.ToInt32(Color));

                // FirstOrDefault keeps only the first row, so any extra rows for the same base and
                // color are ignored. Null text columns become empty strings, and non-null text is
                // trimmed. Null numbers become 0, null dates become DateTime.MinValue, and a null
                // Eliminado becomes "S" rather than empty.
                CLAPP_ART articulo = BD.EjecutarConsultaTabla().AsEnumerable().Select(item => new CLAPP_ART()
                {
                    Base = item["Base"] == DBNull.Value ? 0 : Convert.ToDecimal(item["Base"]),
                    Color = item["Color"] == DBNull.Value ? 0 : Convert.ToInt32(item["Color"]),
                    Acabado = item["Acabado"] == DBNull.Value ? string.Empty : Convert.ToString(item["Acabado"]).Trim(),
                    Clase = item["Clase"] == DBNull.Value ? string.Empty : Convert.ToString(item["Clase"]).Trim(),
                    Corrida = item["Corrida"] == DBNull.Value ? string.Empty : Convert.ToString(item["Corrida"]).Trim(),
                    Depto = item["Depto"] == DBNull.Value ? string.Empty : Convert.ToString(item["Depto"]).Trim(),
                    DesColor = item["DesColor"] == DBNull.Value ? string.Empty : Convert.ToString(item["DesColor"]).Trim(),
                    Descripl = item["Descripl"] == DBNull.Value ? string.Empty : Convert.ToString(item["Descripl"]).Trim(),
                    DesMarca = item["DesMarca"] == DBNull.Value ? string.Empty : Convert.ToString(item["DesMarca"]).Trim(),
                    Division = item["Division"] == DBNull.Value ? string.Empty : Convert.ToString(item["Division"]).Trim(),
                    Eliminado = item["Eliminado"] == DBNull.Value ? "S" : Convert.ToString(item["Eliminado"]).Trim(),
                    Estilo = item["Estilo"] == DBNull.Value ? string.Empty : Convert.ToString(item["Estilo"]).Trim(),
                    FechaAlt = item["FechaAlt"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(item["FechaAlt"]),
                    FechaModif = item["FECHA_MODIFICACION"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(item["FECHA_MODIFICACION"]),
                    Giro = item["Giro"] == DBNull.Value ? string.Empty : Convert.ToString(item["Giro"]).Trim(),
                    ImagenMin = item["imagen"] == DBNull.Value ? string.Empty : Convert.ToString(item["imagen"]).Trim(),
                    Linea = item["Linea"] == DBNull.Value ? string.Empty : Convert.ToString(item["Linea"]).Trim(),
                    Marca = item["Marca"] == DBNull.Value ? 0 : Convert.ToInt32(item["Marca"]),
                    Regleta = item["Regleta"] == DBNull.Value ? 0 : Convert.ToInt32(item["Regleta"]),
                    RutaMin = item["ruta"] == DBNull.Value ? string.Empty : Convert.ToString(item["ruta"]).Trim(),
                    SubLinea = item["SubLinea"] == DBNull.Value ? string.Empty : Convert.ToString(item["SubLinea"]).Trim(),
                    RootUrl = item["RootUrl"] == DBNull.Value ? string.Empty : Convert.ToString(item["RootUrl"]).Trim(),
                    Saved = false,
                }).FirstOrDefault();


                // The procedure is executed a second time with the same parameters, and every row
                // of that result becomes one photo. The photo list therefore has as many entries
                // as the procedure returns rows. Unlike the article fields, Imagen and Ruta are
                // not trimmed.
                List<CLAPP_ART_FOTO> fotos = BD.EjecutarConsultaTabla().AsEnumerable().Select(item => new CLAPP_ART_FOTO()
                {
                    Imagen = item["Imagen"] == DBNull.Value ? string.Empty : Convert.ToString(item["Imagen"]),
                    Ruta = item["Ruta"] == DBNull.Value ? string.Empty : Convert.ToString(item["Ruta"]),
                    Num_Foto = item["Num_Foto"] == DBNull.Value ? 0 : Convert.ToInt32(item["Num_Foto"]),
                    RootUrl = item["RootUrl"] == DBNull.Value ? string.Empty : Convert.ToString(item["RootUrl"]).Trim(),
                }).ToList();

                // When no article row came back, articulo is null, so this throws
                // NullReferenceException and the caller gets null, not an article with empty
                // photos.
                articulo.Fotos = fotos;
                return articulo;
            }
            catch (Exception e)
            {
                // Only the exception message is written to the console. The caller cannot tell a
                // failed query from a parse error, because both return null.
                Console.WriteLine(e.Message);
                return null;
            }
            finally
            {
                // This runs on every path, including after the return statements inside the try
                // and the catch.
                BD.Desconectar();
            }
        }

        /// <summary>
        /// Lists articles that match six hierarchy filters passed as strings to
        /// CLAPP_cargaArticulosFiltros. Each row is mapped field by field in the same way as in
        /// Clapp_getArticulo, except that no photos are loaded. Any change to the article columns
        /// has to be made in all three article mappings in this file.
        /// </summary>
        public List<CLAPP_ART> Clapp_getArticulosEstruc(string marca, string Giro, string division, string depto, string linea, string sublinea)
        {
            BaseDatos BD = new BaseDatos();
            try
            {

                BD.Conectar();
                BD.CrearComando("CLAPP_cargaArticulosFiltros", tipoComando.storedProcedure);
                BD.AsignarParametro("@marca", marca);
                BD.AsignarParametro("@giro", Giro);
                BD.AsignarParametro("@division", division);
                BD.AsignarParametro("@depto", depto);
                BD.AsignarParametro("@linea", linea);
                BD.AsignarParametro("@sublinea", sublinea);

                // ToList runs the projection while the connection is still open, so the finally
                // block disconnects only after every row has been mapped.
                return BD.EjecutarConsultaTabla().AsEnumerable().Select(item =>
                new CLAPP_ART()
                {
                    Base = item["Base"] == DBNull.Value ? 0 : Convert.ToDecimal(item["Base"]),
                    Color = item["Color"] == DBNull.Value ? 0 : Convert.ToInt32(item["Color"]),
                    Acabado = item["Acabado"] == DBNull.Value ? string.Empty : Convert.ToString(item["Acabado"]).Trim(),
                    Clase = item["Clase"] == DBNull.Value ? string.Empty : Convert.ToString(item["Clase"]).Trim(),
                    Corrida = item["Corrida"] == DBNull.Value ? string.Empty : Convert.ToString(item["Corrida"]).Trim(),
                    Depto = item["Depto"] == DBNull.Value ? string.Empty : Convert.ToString(item["Depto"]).Trim(),
                    DesColor = item["DesColor"] == DBNull.Value ? string.Empty : Convert.ToString(item["DesColor"]).Trim(),
                    Descripl = item["Descripl"] == DBNull.Value ? string.Empty : Convert.ToString(item["Descripl"]).Trim(),
                    DesMarca = item["DesMarca"] == DBNull.Value ? string.Empty : Convert.ToString(item["DesMarca"]).Trim(),
                    Division = item["Division"] == DBNull.Value ? string.Empty : Convert.ToString(item["Division"]).Trim(),
                    Eliminado = item["Eliminado"] == DBNull.Value ? "S" : Convert.ToString(item["Eliminado"]).Trim(),
                    Estilo = item["Estilo"] == DBNull.Value ? string.Empty : Convert.ToString(item["Estilo"]).Trim(),
                    FechaAlt = item["FechaAlt"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(item["FechaAlt"]),
                    FechaModif = item["FECHA_MODIFICACION"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(item["FECHA_MODIFICACION"]),
                    Giro = item["Giro"] == DBNull.Value ? string.Empty : Convert.ToString(item["Giro"]).Trim(),
                    ImagenMin = item["imagen"] == DBNull.Value ? string.Empty : Convert.ToString(item["imagen"]).Trim(),
                    Linea = item["Linea"] == DBNull.Value ? string.Empty : Convert.ToString(item["Linea"]).Trim(),
                    Marca = item["Marca"] == DBNull.Value ? 0 : Convert.ToInt32(item["Marca"]),
                    Regleta = item["Regleta"] == DBNull.Value ? 0 : Convert.ToInt32(item["Regleta"]),
                    RutaMin = item["ruta"] == DBNull.Value ? string.Empty : Convert.ToString(item["ruta"]).Trim(),
                    SubLinea = item["SubLinea"] == DBNull.Value ? string.Empty : Convert.ToString(item["SubLinea"]).Trim(),
                    RootUrl = item["RootUrl"] == DBNull.Value ? string.Empty : Convert.ToString(item["RootUrl"]).Trim(),
                    Saved = false,
                }).ToList();
            }
            catch (Exception e)
            {
                // On failure this method does not return null. It returns a one-item list whose
                // only article has Descripl set to the exception message and every other field
                // left at its default. A caller therefore sees a non-empty list even on error, and
                // has to inspect the content to recognize it.
                List<CLAPP_ART> _error = new List<CLAPP_ART>();
                CLAPP_ART articulo = new CLAPP_ART();
                articulo.Descripl = e.Message.ToString();
                _error.Add(articulo);
                return _error;
            }
            finally
            {
                BD.Desconectar();
            }
        }

        /// <summary>
        /// Uses the same filters, mapping and error handling as Clapp_getArticulosEstruc. Only the
        /// stored procedure name differs, so which rows come back and how many depends entirely on
        /// CLAPP_cargaArticulosFiltrostop10.
        /// </summary>
        public List<CLAPP_ART> Clapp_getArticulosEstruc10(string marca, string Giro, string division, string depto, string linea, string sublinea)
        {
            BaseDatos BD = new BaseDatos();
            try
            {

                BD.Conectar();
                BD.CrearComando("CLAPP_cargaArticulosFiltrostop10", tipoComando.storedProcedure);
                BD.AsignarParametro("@marca", marca);
                BD.AsignarParametro("@giro", Giro);
                BD.AsignarParametro("@division", division);
                BD.AsignarParametro("@depto", depto);
                BD.AsignarParametro("@linea", linea);
                BD.AsignarParametro("@sublinea", sublinea);

                return BD.EjecutarConsultaTabla().AsEnumerable().Select(item =>
                new CLAPP_ART()
                {
                    Base = item["Base"] == DBNull.Value ? 0 : Convert.ToDecimal(item["Base"]),
                    Color = item["Color"] == DBNull.Value ? 0 : Convert.ToInt32(item["Color"]),
                    Acabado = item["Acabado"] == DBNull.Value ? string.Empty : Convert.ToString(item["Acabado"]).Trim(),
                    Clase = item["Clase"] == DBNull.Value ? string.Empty : Convert.ToString(item["Clase"]).Trim(),
                    Corrida = item["Corrida"] == DBNull.Value ? string.Empty : Convert.ToString(item["Corrida"]).Trim(),
                    Depto = item["Depto"] == DBNull.Value ? string.Empty : Convert.ToString(item["Depto"]).Trim(),
                    DesColor = item["DesColor"] == DBNull.Value ? string.Empty : Convert.ToString(item["DesColor"]).Trim(),
                    Descripl = item["Descripl"] == DBNull.Value ? string.Empty : Convert.ToString(item["Descripl"]).Trim(),
                    DesMarca = item["DesMarca"] == DBNull.Value ? string.Empty : Convert.ToString(item["DesMarca"]).Trim(),
                    Division = item["Division"] == DBNull.Value ? string.Empty : Convert.ToString(item["Division"]).Trim(),
                    Eliminado = item["Eliminado"] == DBNull.Value ? "S" : Convert.ToString(item["Eliminado"]).Trim(),
                    Estilo = item["Estilo"] == DBNull.Value ? string.Empty : Convert.ToString(item["Estilo"]).Trim(),
                    FechaAlt = item["FechaAlt"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(item["FechaAlt"]),
                    FechaModif = item["FECHA_MODIFICACION"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(item["FECHA_MODIFICACION"]),
                    Giro = item["Giro"] == DBNull.Value ? string.Empty : Convert.ToString(item["Giro"]).Trim(),
                    ImagenMin = item["imagen"] == DBNull.Value ? string.Empty : Convert.ToString(item["imagen"]).Trim(),
                    Linea = item["Linea"] == DBNull.Value ? string.Empty : Convert.ToString(item["Linea"]).Trim(),
                    Marca = item["Marca"] == DBNull.Value ? 0 : Convert.ToInt32(item["Marca"]),
                    Regleta = item["Regleta"] == DBNull.Value ? 0 : Convert.ToInt32(item["Regleta"]),
                    RutaMin = item["ruta"] == DBNull.Value ? string.Empty : Convert.ToString(item["ruta"]).Trim(),
                    SubLinea = item["SubLinea"] == DBNull.Value ? string.Empty : Convert.ToString(item["SubLinea"]).Trim(),
                    RootUrl = item["RootUrl"] == DBNull.Value ? string.Empty : Convert.ToString(item["RootUrl"]).Trim(),
                    Saved = false,
                }).ToList();
            }
            catch (Exception e)
            {
                // Failures produce the same placeholder list as in Clapp_getArticulosEstruc: one
                // article whose Descripl holds the error message.
                List<CLAPP_ART> _error = new List<CLAPP_ART>();
                CLAPP_ART articulo = new CLAPP_ART();
                articulo.Descripl = e.Message.ToString();
                _error.Add(articulo);
                return _error;
            }
            finally
            {
                BD.Desconectar();
            }
        }

        /// <summary>
        /// Returns stock rows for one base, color and size, one row per store number NUMALM. A null
        /// store becomes 0 and a null quantity becomes 0. Unlike the article list methods, any
        /// failure here returns null instead of a placeholder list.
        /// </summary>
        public List<CLAPP_EXIST> CLAPP_Existencias(decimal Base, int color, int talla)//Model para mostrar Existencias de CLAPP_EXIST
        {

            BaseDatos BD = new BaseDatos();
            try
            {
                BD.Conectar();
                BD.CrearComando("CLAPP_getExistencias", tipoComando.storedProcedure);
                BD.AsignarParametro("@base", Base);
                BD.AsignarParametro("@color", color);
                BD.AsignarParametro("@talla", talla);
                // An empty result gives an empty list, not null. Only an exception leads to the
                // null return.
                return BD.EjecutarConsultaTabla().AsEnumerable().Select(item =>
                new CLAPP_EXIST()
                {
                    NUMALM = (item["NUMALM"] != DBNull.Value) ? Convert.ToInt16(item["NUMALM"]) : 0,
                    EXISTENCIA = item["EXISTENCIA"] == DBNull.Value ? 0 : Convert.ToInt32(item["EXISTENCIA"]),

                }).ToList();
            }
            catch (Exception x)
            {
                return null;
            }
            finally
            {
                BD.Desconectar();
            }
        }

        /// <summary>
        /// Loads the sizes that belong to a regleta, which is the value that Clapp_getArticulo
        /// places in each article's Regleta field. A null TALLA becomes 0. DESCRIPL is not trimmed,
        /// unlike the article text fields.
        /// </summary>
        public List<CLAPP_TALLAS> CLAPP_TALLAS(int id)//Model para mostrar Numero de Tallas CLAPP_TALLAS
        {

            BaseDatos BD = new BaseDatos();
            try
            {
                BD.Conectar();
                BD.CrearComando("CLAPP_getTallas", tipoComando.storedProcedure);
                BD.AsignarParametro("@regleta", id);
                // The incoming id is sent as @regleta. Each returned row becomes one size entry in
                // the order the procedure returns them.
                return BD.EjecutarConsultaTabla().AsEnumerable().Select(item =>
                new CLAPP_TALLAS()
                {
                    TALLA = (item["TALLA"] != DBNull.Value) ? Convert.ToInt16(item["TALLA"]) : 0,
                    DESCRIPL = item["DESCRIPL"] == DBNull.Value ? string.Empty : Convert.ToString(item["DESCRIPL"]),

                }).ToList();
            }
            catch (Exception x)
            {
                // Any failure returns null, so callers must handle null separately from an empty
                // list.
                return null;
            }
            finally
            {
                BD.Desconectar();
            }
        }

        /// <summary>
        /// Reads the app's feature flags from CLAPP_getConfig. The result is null when the
        /// procedure returns no rows or when it fails.
        /// </summary>
        public CLAPP_CONFIG CLAPP_CONFIG()//Model para mostrar CLAPP_CONFIG
        {

            BaseDatos BD = new BaseDatos();

            try
            {
                BD.Conectar();
                BD.CrearComando("CLAPP_getConfig", tipoComando.storedProcedure);
                // A null column counts as false, and a non-null value goes through
                // Convert.ToBoolean, so a numeric 0 gives false and any other number gives true.
                // SingleOrDefault throws when more than one row comes back, and that exception is
                // caught, so two rows also give null.
                return BD.EjecutarConsultaTabla().AsEnumerable().Select(item =>
                new CLAPP_CONFIG()
                {
                    PermitirBuscarExistenciasBaseColor = (item["PermitirBuscarExistenciasBaseColor"] != DBNull.Value && Convert.ToBoolean(item["PermitirBuscarExistenciasBaseColor"])),
                    VisibleNip = (item["VisibleNip"] != DBNull.Value && Convert.ToBoolean(item["VisibleNip"])),
                    VisibleToken = (item["VisibleToken"] != DBNull.Value && Convert.ToBoolean(item["VisibleToken"])),
                    VisibleCambioNip = (item["VisibleCambioNip"] != DBNull.Value && Convert.ToBoolean(item["VisibleCambioNip"])),
                }).SingleOrDefault();
            }
            catch (Exception x)
            {
                return null;
            }
            finally
            {
                BD.Desconectar();
            }
        }

        /// <summary>
        /// Fetches a customer's coupon by customer number. No row, an error, and more than one row
        /// all end in null, because SingleOrDefault throws on duplicates and the catch turns that
        /// into null.
        /// </summary>
        public CLAPP_CUPON clapp_cupones(decimal numcte)//Model para mostrar Cupones
        {

            BaseDatos BD = new BaseDatos();
            try
            {
                BD.Conectar();
                BD.CrearComando("CLAPP_GETCUPONS", tipoComando.storedProcedure);
                BD.AsignarParametro("@NUMCTE", numcte);
                // Null CUPON, NUMCTE and STATUS values become 0, and null dates become
                // DateTime.MinValue. A coupon with no deadline therefore has a FECHA_LIMITE that
                // compares earlier than every real date.
                return BD.EjecutarConsultaTabla().AsEnumerable().Select(item =>
                new CLAPP_CUPON()
                {
                    CUPON = item["CUPON"] == DBNull.Value ? 0 : Convert.ToDecimal(item["CUPON"]),
                    FECHA_CREACION = item["FECHA_CREACION"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(item["FECHA_CREACION"]),
                    FECHA_LIMITE = item["FECHA_LIMITE"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(item["FECHA_LIMITE"]),
                    NUMCTE = item["NUMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NUMCTE"]),
                    STATUS = item["STATUS"] == DBNull.Value ? 0 : Convert.ToInt32(item["STATUS"]),

                }).SingleOrDefault();
            }
            catch (Exception x)
            {
                return null;
            }
            finally
            {
                BD.Desconectar();
            }
        }

        /// <summary>
        /// Sale-event prices for one store and style. ESTILO_SELDARA is a long, so styles wider
        /// than int fit.
        /// </summary>
        public List<BUEN_FIN_ARTICULO> BUEN_FIN_ARTICULO(int NUMALM, long ESTILO_SELDARA)//Model para BUEN_FIN_ARTICULO
        {
            // Each call opens its own connection, and the finally block closes it whether the
            // query succeeds or fails.
            BaseDatos BD = new BaseDatos();
            try
            {
                BD.Conectar();
                BD.CrearComando("BUEN_FIN_ARTICULO", tipoComando.storedProcedure);
                BD.AsignarParametro("@NUMALM", NUMALM);
                BD.AsignarParametro("@ESTILO_SELDARA", ESTILO_SELDARA);

                // Every column is turned into text with Convert.ToString, so numeric price columns
                // are formatted with the current culture, and a null price becomes "" rather than
                // 0. MARCA is read from MR_DESCRIP and COLOR from DESC_COLOR, not from columns
                // named after the properties. Only APLICA_PRECIO_CREDITO stays numeric, with 0
                // standing in for null.
                return BD.EjecutarConsultaTabla().AsEnumerable().Select(item =>
                new BUEN_FIN_ARTICULO()
                {
                    MARCA = (item["MR_DESCRIP"] == DBNull.Value) ? "" : Convert.ToString(item["MR_DESCRIP"]),
                    ESTILO = (item["ESTILO"] == DBNull.Value) ? "" : Convert.ToString(item["ESTILO"]),
                    COLOR = (item["DESC_COLOR"] == DBNull.Value) ? "" : Convert.ToString(item["DESC_COLOR"]),
                    ACABADO = (item["ACABADO"] == DBNull.Value) ? "" : Convert.ToString(item["ACABADO"]),
                    REGLETA = (item["REGLETA"] == DBNull.Value) ? "" : Convert.ToString(item["REGLETA"]),
                    ESTILO_SELDARA = (item["ESTILO_SELDARA"] == DBNull.Value) ? "" : Convert.ToString(item["ESTILO_SELDARA"]),
                    PRECIO = (item["PRECIO"] == DBNull.Value) ? "" : Convert.ToString(item["PRECIO"]),
                    PRECIO_CONTADO = (item["PRECIO_CONTADO"] == DBNull.Value) ? "" : Convert.ToString(item["PRECIO_CONTADO"]),
                    PRECIO_CREDITO = (item["PRECIO_CREDITO"] == DBNull.Value) ? "" : Convert.ToString(item["PRECIO_CREDITO"]),
                    APLICA_PRECIO_CREDITO = (item["APLICA_PRECIO_CREDITO"] == DBNull.Value) ? 0 : Convert.ToInt32(item["APLICA_PRECIO_CREDITO"])
                }).ToList();

            }
            catch (Exception e)
            {
                // The error is logged to the console and null is returned, so an empty list always
                // means the query ran and matched nothing.
                Console.WriteLine("ERROR: " + e.Message);
                return null;
            }
            finally
            {
                BD.Desconectar();
            }
        }

        /// <summary>
        /// Lists the promotions for one store and style from the BUEN_FIN_PROMOCIONES procedure,
        /// taking the same arguments as BUEN_FIN_ARTICULO. Errors are logged and return null, in
        /// the same way.
        /// </summary>
        public List<BUEN_FIN_PROMOCIONES> BUEN_FIN_PROMOCIONES(int NUMALM, long ESTILO_SELDARA)//Model para BUEN_FIN_PROMOCIONES
        {
            BaseDatos BD = new BaseDatos();
            try
            {
                BD.Conectar();
                BD.CrearComando("BUEN_FIN_PROMOCIONES", tipoComando.storedProcedure);
                BD.AsignarParametro("@NUMALM", NUMALM);
                BD.AsignarParametro("@ESTILO_SELDARA", ESTILO_SELDARA);

                // TIPO is null when the column is null. Every other column is first passed through
                // ValorDefault together with a typed fallback: null for Pago, 0L for the counts
                // and folio, 0m for the amounts, and new DateTime(), which equals
                // DateTime.MinValue, for the dates. The result is then converted to the property's
                // type.
                return BD.EjecutarConsultaTabla().AsEnumerable().Select(item =>
                new BUEN_FIN_PROMOCIONES()
                {
                    TIPO = item["Tipo"] != DBNull.Value ? item["Tipo"].ToString() : null,
                    PAGO = Convert.ToString(ValorDefault(item["Pago"], null)),
                    FOLIO = (Convert.ToInt64(ValorDefault(item["Folio"], 0L))),
                    FECHA_INICIO = Convert.ToDateTime(ValorDefault(item["FechaInicio"], new DateTime())),
                    FECHA_FIN = Convert.ToDateTime(ValorDefault(item["FechaFin"], new DateTime())),
                    DESCUENTO = (Convert.ToDecimal(ValorDefault(item["Descuento"], 0m))),
                    BILLETERA = (Convert.ToDecimal(ValorDefault(item["Billetera"], 0m))),
                    PRECIO_OFERTA = (Convert.ToDecimal(ValorDefault(item["PrecioOferta"], 0m))),
                    QUINCENAS_VARIABLES = (Convert.ToInt64(ValorDefault(item["QuincenasVariables"], 0L))),
                    PORCENTAJE = (Convert.ToDecimal(ValorDefault(item["Porcentaje"], 0m))),
                    FECHA_EMPIEZA_PAGAR = Convert.ToDateTime(ValorDefault(item["FechaEmpiezaPagar"], new DateTime())),
                    QUINCENAS_COMPRE_HOY = (Convert.ToInt64(ValorDefault(item["QuincenasCompreHoy"], 0L))),

                }).ToList();
            }
            catch (Exception e)
            {
                // An exception raised while converting any column of any row lands here as well,
                // so one bad row makes the whole call return null.
                Console.WriteLine("ERROR: " + e.Message);
                return null;
            }
            finally
            {
                BD.Desconectar();
            }
        }
    }
}

/*
 * Reads and writes distributor records through stored procedures and plain SQL, turning each
 * returned DataTable row into a model object. DBNull becomes 0, an empty string, false or
 * DateTime.MinValue. Each method creates its own BaseDatos, connects, builds and runs one command,
 * and disconnects in a finally block, rethrowing any exception. Most methods take a composite
 * string: its first six digits are a zone-prefixed distributor number, and the rest is a second
 * key. The leading digit is stripped to give a local number before the procedure call. Some reads
 * then log an applog event on the same open connection.
 */
using Seldara.Web.Api.Datos;
using Seldara.Web.Api.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace Seldara.Web.Vale.Repositorio
{
    public partial class Repo
    {
        #region VALE COMPENSA

         /// <summary>
         /// Returns one customer's sales for one distributor. param needs at least seven
         /// characters: six digits of zone-prefixed distributor number, then the customer number,
         /// parsed as a decimal. Example: "1000421234" gives numdis 100042, zona 1, numdisLocal 42
         /// and numcte 1234.
         /// </summary>
         public List<VTASDIS> vtascliente(string param)
        {
            BaseDatos _bd = new BaseDatos();
            try
            {
                // The connection is opened before param is parsed, so a too-short or non-numeric
                // param throws inside the try and Desconectar still runs in the finally.
                _bd.Conectar();
                int numdisLocal = 0;
                // Substring(0, 6) throws ArgumentOutOfRangeException when param has fewer than six
                // characters. An empty remainder makes the decimal conversion below throw
                // FormatException.
                int numdis = Convert.ToInt32(param.Substring(0, 6));
                decimal numcte = Convert.ToDecimal(param.Substring(6));
                int zona = Convert.ToInt32(param.Substring(0, 1));
                // The first digit is the zone and the next five form the local number. Zones 1, 2,
                // 3 and 5 subtract zona × 100000, so 300517 becomes 517. Any other leading digit,
                // such as 4, leaves numdisLocal at 0, and the procedure is then called with
                // distributor 0.
                switch (zona)
                {
                    case 1:
                        numdisLocal = numdis - 100000;
                        break;
                    case 2:
                        numdisLocal = numdis - 200000;
                        break;
                    case 3:
                        numdisLocal = numdis - 300000;
                        break;
                    case 5:
                        numdisLocal = numdis - 500000;
                        break;
                }
                _bd.CrearComando("ventasporclientedistribuidor", tipoComando.storedProcedure);
                _bd.AsignarParametro("@NUMDIS", numdisLocal);
                _bd.AsignarParametro("@NUMCTE", numcte);
                _bd.AsignarParametro("@zona", zona);
                // The FECHA column feeds FECHAVTA and Movimiento feeds MOVIMIENTO. A null date
                // becomes DateTime.MinValue, so callers cannot tell a missing date from a real one
                // by null checks.
                var dt = _bd.EjecutarConsultaTabla();
                var compras = dt.AsEnumerable().Select(item => new VTASDIS()
                {
                    NUMCTE = item["NUMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NUMCTE"]),
                    NOMCTE = item["NOMCTE"] == DBNull.Value ? "" : Convert.ToString(item["NOMCTE"]),
                    NUMVALE = item["NUMVALE"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMVALE"]),
                    EMISORA = item["EMISORA"] == DBNull.Value ? "" : Convert.ToString(item["EMISORA"]),
                    FECHAVTA = item["FECHA"] != DBNull.Value ? Convert.ToDateTime(item["FECHA"]) : new DateTime(),
                    MOVIMIENTO = item["Movimiento"] == DBNull.Value ? "" : Convert.ToString(item["Movimiento"]),
                    IMPORTE = item["IMPORTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["IMPORTE"]),
                    ALMACEN = item["ALMACEN"] == DBNull.Value ? "" : Convert.ToString(item["ALMACEN"]),
                    CONTRAVALE = item["CONTRAVALE"] == DBNull.Value ? "" : Convert.ToString(item["CONTRAVALE"])
                }).ToList();
                // The log entry is written only when at least one sale came back. It records the
                // full zone-prefixed numdis, not numdisLocal. If the log call fails, its exception
                // propagates and the sales already read are not returned.
                if (compras.Count > 0)
                {
                    _bd.CrearComando("applog", tipoComando.storedProcedure);
                    _bd.AsignarParametro("@numdis", numdis);
                    _bd.AsignarParametro("@Evento", "ENTRADA A COMPRAS CLIENTE");
                    _bd.EjecutarComando();
                }
                return compras;
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace; the finally still disconnects
                // first.
                throw;
            }
            finally
            {
                _bd.Desconectar();
            }
        }
            /// <summary>
            /// Devuelve todos los tabuladores de vale compensa
            /// </summary>
            /// <returns>Lista de Tabuladores</returns>
            public List<TABCOR> tabulador()
            {
                // The query takes no parameters and has no ORDER BY, so every row of
                // TabuladorFacComDist comes back in whatever order the server returns. A null
                // range bound, factor or day reads as 0, and a null AplicaCargos reads as false.
                BaseDatos bd = new BaseDatos();
                try
                {
                    string sql = "select * from  Credito.dbo.TabuladorFacComDist";
                    bd.Conectar();
                    bd.CrearComando(sql, tipoComando.query);
                    var tx = bd.EjecutarConsultaTabla();
                    var tabuladores = tx.AsEnumerable().Select(item => new TABCOR()
                    {
                        id = item["id"] == DBNull.Value ? 0 : Convert.ToInt32(item["id"]),
                        rangoFinal = item["rangoFinal"] == DBNull.Value ? 0 : Convert.ToDecimal(item["rangoFinal"]),
                        rangoInicial = item["rangoInicial"] == DBNull.Value ? 0 : Convert.ToDecimal(item["rangoInicial"]),
                        diasTolerancia = item["diasTolerancia"] == DBNull.Value ? 0 : Convert.ToInt32(item["diasTolerancia"]),
                        factor = item["factor"] == DBNull.Value ? 0 : Convert.ToDecimal(item["factor"]),
                        AplicaCargos = item["AplicaCargos"] == DBNull.Value ? false : Convert.ToBoolean(item["AplicaCargos"]),
                        dia = item["dia"] == DBNull.Value ? 0 : Convert.ToInt32(item["dia"]),
                    }).ToList();
                    return tabuladores;
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    bd.Desconectar();
                }
            }
            /// <summary>
            ///Devuelve los últimos dos cortes de compras
            /// </summary>
            public List<CRTES> cortes()
            {
                BaseDatos _bd = new BaseDatos();
                try
                {
                    string query = "";
                    _bd.Conectar();
                    #region Selección de la sucursal para los cortes
                    // The class's zonag value picks the database whose CLZD1FOR table is read.
                    // Zone 1 and any unlisted value read Credito, 2 reads Creditodgo, 3 reads
                    // Creditosal and 5 reads CreditoCHI. Apart from the database name, the SQL is
                    // identical in every branch.
                    switch (zonag)
                    {
                        case 1:
                            // TOP(2) with a descending CLZFECCOR order keeps the two latest dates
                            // where CLZCOREJE is 'S' and NUMFOR is 1. ROW_NUMBER over the same
                            // order numbers them, so IDCOR 1 is the latest and 2 the one before.
                            // Fewer matching rows give a shorter list.
                            query = "select top(2) ROW_NUMBER() OVER (ORDER BY CLZFECCOR desc) as IDCOR,CLZFECCOR from Credito.dbo.CLZD1FOR where CLZCOREJE='S' and NUMFOR=1 order by CLZFECCOR desc";
                            break;
                        case 2:
                            query = "select top(2) ROW_NUMBER() OVER (ORDER BY CLZFECCOR desc) as IDCOR,CLZFECCOR from Creditodgo.dbo.CLZD1FOR where CLZCOREJE='S' and NUMFOR=1 order by CLZFECCOR desc";
                            break;
                        case 3:
                            query = "select top(2) ROW_NUMBER() OVER (ORDER BY CLZFECCOR desc) as IDCOR,CLZFECCOR from Creditosal.dbo.CLZD1FOR where CLZCOREJE='S' and NUMFOR=1 order by CLZFECCOR desc";
                            break;
                        case 5:
                            query = "select top(2) ROW_NUMBER() OVER (ORDER BY CLZFECCOR desc) as IDCOR,CLZFECCOR from CreditoCHI.dbo.CLZD1FOR where CLZCOREJE='S' and NUMFOR=1 order by CLZFECCOR desc";
                            break;
                        default:
                            query = "select top(2) ROW_NUMBER() OVER (ORDER BY CLZFECCOR desc) as IDCOR,CLZFECCOR from Credito.dbo.CLZD1FOR where CLZCOREJE='S' and NUMFOR=1 order by CLZFECCOR desc";
                            break;
                    }
                    #endregion
                    #region Consulta de cortes
                    _bd.CrearComando(query, tipoComando.query);
                    var tx = _bd.EjecutarConsultaTabla();
                    // Rows map one to one, so the list keeps the newest-first order of the query.
                    var ultimosCortes = tx.AsEnumerable().Select(item => new CRTES()
                    {
                        FECHACORTE = item["CLZFECCOR"] != DBNull.Value ? Convert.ToDateTime(item["CLZFECCOR"]) : new DateTime(),
                        IDCORTE = item["IDCOR"] == DBNull.Value ? 0 : Convert.ToInt32(item["IDCOR"])
                    }).ToList();
                    #endregion
                    return ultimosCortes;
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    _bd.Desconectar();
                }
            }
            /// <summary>
            /// Obtiene el detalle de compras de acuerdo al corte seleccionado de vale compensa
            /// </summary>
            /// <param name="param">Numero de Distribuidor</param>
            /// <returns>Lista de detalles del corte por distribuidor</returns>
                public List<DETCOR> detallecorte(string param)
            {
                BaseDatos _bd = new BaseDatos();
                try
                {
                    _bd.Conectar();
                    int zona = Convert.ToInt32(param.Substring(0, 1));
                    int numdisLocal = 0;
                    int numdis = Convert.ToInt32(param.Substring(0, 6));
                    int idcorte = Convert.ToInt32(param.Substring(6));
                    switch (zona)
                    {
                        case 1:
                            numdisLocal = numdis - 100000;
                            break;
                        case 2:
                            numdisLocal = numdis - 200000;
                            break;
                        case 3:
                            numdisLocal = numdis - 300000;
                            break;
                        case 5:
                            numdisLocal = numdis - 500000;
                            break;
                    }
                    _bd.CrearComando("cortespordistribuidor", tipoComando.storedProcedure);
                    _bd.AsignarParametro("@numdis", numdisLocal);
                    _bd.AsignarParametro("@idcorte", idcorte);
                    _bd.AsignarParametro("@zona", zona);
                    // The procedure's TACKSACUM column is stored in the TACKS property. The
                    // FECHACORTE and FPDIS dates fall back to DateTime.MinValue when null.
                    var dt = _bd.EjecutarConsultaTabla();
                    var detalles = dt.AsEnumerable().Select(item => new DETCOR()
                    {
                        AMDIS = item["AMDIS"] == DBNull.Value ? 0 : Convert.ToDecimal(item["AMDIS"]),
                        NUMCTE = item["NUMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NUMCTE"]),
                        NOMCTE = item["NOMCTE"] == DBNull.Value ? "" : Convert.ToString(item["NOMCTE"]),
                        AMCTE = item["AMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["AMCTE"]),
                        SALCTE = item["SALCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["SALCTE"]),
                        FECHACORTE = item["FECHACORTE"] != DBNull.Value ? Convert.ToDateTime(item["FECHACORTE"]) : new DateTime(),
                        NSCTE = item["NSCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NSCTE"]),
                        NCOCTE = item["NCOCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NCOCTE"]),
                        TACKS = item["TACKSACUM"] == DBNull.Value ? 0 : Convert.ToDecimal(item["TACKSACUM"]),
                        FPDIS = item["FPDIS"] != DBNull.Value ? Convert.ToDateTime(item["FPDIS"]) : new DateTime(),
                    }).ToList();
                    // The "ENTRADA A CORTE" event is logged only when rows came back. It carries
                    // the zone-prefixed numdis on the still-open connection.
                    if (detalles.Count > 0)
                    {
                        _bd.CrearComando("applog", tipoComando.storedProcedure);
                        _bd.AsignarParametro("@numdis", numdis);
                        _bd.AsignarParametro("@Evento", "ENTRADA A CORTE");
                        _bd.EjecutarComando();
                    }
                    return detalles;
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    _bd.Desconectar();
                }
            }
            /// <summary>
            /// Obtiene los pagos hechos en el corte seleccionado
            /// </summary>
            /// <param name="param">Distribuidor</param>
            /// <returns>Detalle de pagos</returns>
                public List<DETPAG> detallepagos(string param)
            {
                BaseDatos _bd = new BaseDatos();
                try
                {
                    _bd.Conectar();
                    int zona = Convert.ToInt32(param.Substring(0, 1));
                    int numdisLocal = 0;
                    int numdis = Convert.ToInt32(param.Substring(0, 6));
                    int idcorte = Convert.ToInt32(param.Substring(6));
                    switch (zona)
                    {
                        case 1:
                            numdisLocal = numdis - 100000;
                            break;
                        case 2:
                            numdisLocal = numdis - 200000;
                            break;
                        case 3:
                            numdisLocal = numdis - 300000;
                            break;
                        case 5:
                            numdisLocal = numdis - 500000;
                            break;
                    }
                    _bd.CrearComando("pagospordistribuidor", tipoComando.storedProcedure);
                    _bd.AsignarParametro("@numdis", numdisLocal);
                    _bd.AsignarParametro("@idcorte", idcorte);
                    _bd.AsignarParametro("@zona", zona);
                    var dt = _bd.EjecutarConsultaTabla();
                    // Only the payment date and amount are kept per row; a null amount reads as 0.
                    var pagos = dt.AsEnumerable().Select(item => new DETPAG()
                    {
                        PAGOFECHA = item["PAGOFECHA"] != DBNull.Value ? Convert.ToDateTime(item["PAGOFECHA"]) : new DateTime(),
                        PAGOMONTO = item["PAGOMONTO"] == DBNull.Value ? 0 : Convert.ToDecimal(item["PAGOMONTO"])
                    }).ToList();
                    return pagos;
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    _bd.Desconectar();
                }

            }

/// <summary>
/// param holds the six-digit zone-prefixed distributor number, then a number that selects which
/// procedure variant to run. No extra parameter carries that number; it only changes the procedure
/// name.
/// </summary>
public List<CXCDIST> comprasxcortardis(string param)
{
    BaseDatos _bd = new BaseDatos();
    try
    {
        _bd.Conectar();
        int numdisLocal = 0;
        int numdis = Convert.ToInt32(param.Substring(0, 6));
        int zona = Convert.ToInt32(param.Substring(0, 1));
        int ide = Convert.ToInt32(param.Substring(6));
        switch (zona)
        {
            case 1:
                numdisLocal = numdis - 100000;
                break;
            case 2:
                numdisLocal = numdis - 200000;
                break;
            case 3:
                numdisLocal = numdis - 300000;
                break;
            case 5:
                numdisLocal = numdis - 500000;
                break;
        }
        // The variant number is converted to int before it is appended, so leading zeros drop.
        // "10000703" gives numdisLocal 7 and calls comprasporcortardist3. A remainder that does
        // not parse as an int throws before any command is built.
        _bd.CrearComando("comprasporcortardist" + ide, tipoComando.storedProcedure);
        _bd.AsignarParametro("@numdis", numdisLocal);
        _bd.AsignarParametro("@zona", zona);
        var dt = _bd.EjecutarConsultaTabla();
        // FECCOR and FECVTA become DateTime.MinValue when null, and NUMALM becomes 0.
        var compras = dt.AsEnumerable().Select(item => new CXCDIST()
        {
            NUMVALE = item["NUMVALE"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMVALE"]),
            NOMCTE = item["NOMCTE"] == DBNull.Value ? "" : Convert.ToString(item["NOMCTE"]),
            IMPVTA = item["IMPVTA"] == DBNull.Value ? 0 : Convert.ToDecimal(item["IMPVTA"]),
            FECCOR = item["FECCOR"] != DBNull.Value ? Convert.ToDateTime(item["FECCOR"]) : new DateTime(),
            FECVTA = item["FECVTA"] != DBNull.Value ? Convert.ToDateTime(item["FECVTA"]) : new DateTime(),
            ALMACEN = item["ALMACEN"] == DBNull.Value ? "" : Convert.ToString(item["ALMACEN"]),
            NUMALM = item["NUMALM"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMALM"])
        }).ToList();
        // The "ENTRADA A COMPRAS POR CORTAR" event is logged only for a non-empty result, using
        // the full numdis.
        if (compras.Count > 0)
        {
            _bd.CrearComando("applog", tipoComando.storedProcedure);
            _bd.AsignarParametro("@numdis", numdis);
            _bd.AsignarParametro("@Evento", "ENTRADA A COMPRAS POR CORTAR");
            _bd.EjecutarComando();
        }
        return compras;
    }
    catch (Exception)
    {
        throw;
    }
    finally
    {
        _bd.Desconectar();
    }
}
/// <summary>
/// Obtiene la lista de tacks del distribuidor
/// </summary>
/// <param name="param">distribuidor</param>
/// <returns>Lista de Tacks</returns>

        public List<DETTAC> detalletacks(string param)
{
    BaseDatos _bd = new BaseDatos();
    try
    {
        _bd.Conectar();
        int zona = Convert.ToInt32(param.Substring(0, 1));
        int numdisLocal = 0;
        int numdis = Convert.ToInt32(param.Substring(0, 6));
        switch (zona)
        {
            case 1:
                numdisLocal = numdis - 100000;
                break;
            case 2:
                numdisLocal = numdis - 200000;
                break;
            case 3:
                numdisLocal = numdis - 300000;
                break;
            case 5:
                numdisLocal = numdis - 500000;
                break;
        }
        _bd.CrearComando("detalletacks", tipoComando.storedProcedure);
        _bd.AsignarParametro("@numdis", numdisLocal);
        _bd.AsignarParametro("@zona", zona);
        var dt = _bd.EjecutarConsultaTabla();
        // The procedure's DESCRIPCION column fills CLASDESCP, and CLASE keeps the class code as
        // text.
        var tacks = dt.AsEnumerable().Select(item => new DETTAC()
        {
            TACKS = item["TACKS"] == DBNull.Value ? 0 : Convert.ToDecimal(item["TACKS"]),
            FECMOV = item["FECMOV"] != DBNull.Value ? Convert.ToDateTime(item["FECMOV"]) : new DateTime(),
            MONTOMOV = item["MONTOMOV"] == DBNull.Value ? 0 : Convert.ToDecimal(item["MONTOMOV"]),
            CLASE = item["CLASE"] == DBNull.Value ? "" : Convert.ToString(item["CLASE"]),
            CLASDESCP = item["DESCRIPCION"] == DBNull.Value ? "" : Convert.ToString(item["DESCRIPCION"])
        }).ToList();
        if (tacks.Count >= 0)
        {
            _bd.CrearComando("applog", tipoComando.storedProcedure);
            _bd.AsignarParametro("@numdis", numdis);
            _bd.AsignarParametro("@Evento", "ENTRADA A VALE COMPENSA");
            _bd.EjecutarComando();
        }
        return tacks;
    }
    catch (Exception)
    {
        throw;
    }
    finally
    {
        _bd.Desconectar();
    }
}

#endregion
#region VALE TOTAL
/// <summary>
/// Lista los articulos disponibles en vale Total
/// </summary>

        public List<ARTSVAL> articulos()
{
    BaseDatos _bd = new BaseDatos();
    try
    {
        _bd.Conectar();
        _bd.CrearComando("articulosvalec", tipoComando.storedProcedure);
        var dt = _bd.EjecutarConsultaTabla();
        var articulosDisponibles = dt.AsEnumerable().Select(item => new ARTSVAL()
        {
            ARTID = item["ARTICULO"] == DBNull.Value ? 0 : Convert.ToInt32(item["ARTICULO"]),
            ARTDESC = item["DESCRIPCION"] == DBNull.Value ? "" : Convert.ToString(item["DESCRIPCION"]),
            ARTMON = item["MONTO"] == DBNull.Value ? 0 : Convert.ToDecimal(item["MONTO"]),
            ARTPIC = item["FOTO"] == DBNull.Value ? "" : Convert.ToString(item["FOTO"]),
            ARTCLAS = item["CLASIF_ART"] == DBNull.Value ? 0 : Convert.ToInt32(item["CLASIF_ART"]),
        }).ToList();
        return articulosDisponibles;
    }
    catch (Exception)
    {
        throw;
    }
    finally
    {
        _bd.Desconectar();
    }
}
/// <summary>
/// Lista los articulos disponibles en vale total conociendo su id
/// </summary>
/// <param name="id">Clave del artículo en cuestion</param>
        public List<ARTVAL> articulo(int id)
{
    BaseDatos _bd = new BaseDatos();
    try
    {
        _bd.Conectar();
        _bd.CrearComando("articulovalecdetalle", tipoComando.storedProcedure);
        _bd.AsignarParametro("@articulo", id);
        var dt = _bd.EjecutarConsultaTabla();
        var detalleArticulo = dt.AsEnumerable().Select(item => new ARTVAL()
        {
            ARTID = item["ARTICULO"] == DBNull.Value ? 0 : Convert.ToInt32(item["ARTICULO"]),
            ARTDESC = item["DESCRIPCION"] == DBNull.Value ? "" : Convert.ToString(item["DESCRIPCION"]),
            ARTMON = item["MONTO"] == DBNull.Value ? 0 : Convert.ToDecimal(item["MONTO"]),
            ARTPIC = item["FOTO"] == DBNull.Value ? "" : Convert.ToString(item["FOTO"]),
        }).ToList();
        return detalleArticulo;
    }
    catch (Exception)
    {
        throw;
    }
    finally
    {
        _bd.Desconectar();
    }
}
/// <summary>
/// Muestra la información del distribuidor para actualización
/// </summary>
/// <param name="id">Número de distribuidor</param>

        public List<WEBDIS> WEBDIS(int id)
{
    BaseDatos _bd = new BaseDatos();
    try
    {
        _bd.Conectar();
        _bd.CrearComando("webdisinfo", tipoComando.storedProcedure);
        _bd.AsignarParametro("@numdis", id);
        var dt = _bd.EjecutarConsultaTabla();
        var datosDistribuidor = dt.AsEnumerable().Select(item => new WEBDIS()
        {
            NUMDIS = item["NUMDIS"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMDIS"]),
            CONDIS = item["CONDIS"] == DBNull.Value ? "" : Convert.ToString(item["CONDIS"]),
            CELDIS = item["CELDIS"] == DBNull.Value ? "" : Convert.ToString(item["CELDIS"]),
            TELDIS = item["TELDIS"] == DBNull.Value ? "" : Convert.ToString(item["TELDIS"]),
            FECNACDIS = item["FECNACDIS"] != DBNull.Value ? Convert.ToDateTime(item["FECNACDIS"]): new DateTime(),
            DIRDIS = item["DIRDIS"] == DBNull.Value ? "" : Convert.ToString(item["DIRDIS"]),
            EMAILDIS = item["EMAILDIS"] == DBNull.Value ? "" : Convert.ToString(item["EMAILDIS"]),
            ACEPTO_TYC = item["ACEPTO_TYC"] == DBNull.Value ? 0 : Convert.ToInt32(item["ACEPTO_TYC"]),
            NOMDIS = item["NOMDIS"] == DBNull.Value ? "" : Convert.ToString(item["NOMDIS"]),
            ZONA = item["ZONA"] == DBNull.Value ? 0 : Convert.ToInt32(item["ZONA"]),
            BONIF = item["BONIF"] == DBNull.Value ? "" : Convert.ToString(item["BONIF"]),
            USRDIS = item["USRDIS"] == DBNull.Value ? 0 : Convert.ToInt32(item["USRDIS"]),
        }).ToList();
        return datosDistribuidor;
    }
    catch (Exception)
    {
        throw;
    }
    finally
    {
        _bd.Desconectar();
    }
}
        /// <summary>
        /// Hace la redención del vale total
        /// </summary>
        /// <param name="id">ZonaNumDist+ClaveArticulo</param>
        public void redencion(string id)
{
    BaseDatos _bd = new BaseDatos();
    int numdisLocal = 0;
    // Parsing happens before the try, so a short or non-numeric id throws before any connection is
    // opened. In that case the finally block is not entered.
    int numdis = Convert.ToInt32(id.Substring(0, 6));
    int numart = Convert.ToInt32(id.Substring(6));
    int zona = Convert.ToInt32(id.Substring(0, 1));
    switch (zona)
    {
        case 1:
            numdisLocal = numdis - 100000;
            break;
        case 2:
            numdisLocal = numdis - 200000;
            break;
        case 3:
            numdisLocal = numdis - 300000;
            break;
        case 5:
            numdisLocal = numdis - 500000;
            break;
    }
    try
    {
        _bd.Conectar();
        _bd.CrearComando("redencion", tipoComando.storedProcedure);
        _bd.AsignarParametro("@numdis", numdisLocal);
        _bd.AsignarParametro("@numart", numart);
        _bd.AsignarParametro("@zona", zona);
        // No result is read back; the call reports success only by not throwing. Any effect of the
        // redemption lives in the redencion procedure.
        _bd.EjecutarComando();
        return;
    }
    catch (Exception ex)
    {
        throw ex;
    }
    finally
    {
        _bd.Desconectar();
    }
}
/// <summary>
/// Actualiza los datos del distribuidor
/// </summary>
/// <param name="numdis">Numer del socio distribuidor</param>
/// <param name="teldis">Teléfono fijo</param>
/// <param name="celdis">Teléfono móvil</param>
/// <param name="emaildis">Correo electronico</param>

        public void actualizardatos(int numdis, string teldis, string celdis, string emaildis)
{
    BaseDatos _bd = new BaseDatos();
    try
    {
        _bd.Conectar();
        _bd.CrearComando("actualizarperfilwebdis", tipoComando.storedProcedure);
        _bd.AsignarParametro("@numdis", numdis);
        _bd.AsignarParametro("@teldis", teldis);
        _bd.AsignarParametro("@celdis", celdis);
        _bd.AsignarParametro("@emaildis", emaildis);
        _bd.EjecutarComando();
        return;
    }
    catch (Exception ex)
    {
        throw ex;
    }
    finally
    {
        _bd.Desconectar();
    }
}

#endregion
}
}

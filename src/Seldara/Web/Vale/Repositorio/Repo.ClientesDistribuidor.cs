/*
 * Reads client, distributor and balance data for an app from SQL Server databases that are split
 * by zone. The data methods share one pattern on a BaseDatos helper: open with Conectar, then
 * drive it through CrearComando, AsignarParametro and EjecutarConsultaTabla or EjecutarComando,
 * and close with Desconectar in a finally block. The zone is the leading digit of the distributor
 * number, and the zone queries use the remainder left after removing the zone base, such as
 * 100000. DISAPP_OBTENER_DATOS_VD chains three queries and reports its outcome through numeric
 * error codes. DISAPP_OBTENER_DATOS_CLIENTE calls stored procedures and logs visits,
 * tabuladorPorZona returns a zone's rate table, and LOGIN_AUDITORIAS loads a user with its
 * permissions.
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
        /// <summary>
        /// Returns a one-item list whose ERROR field tells the outcome: 0 means the client name,
        /// card, distributor count and balances are filled in; 1 means something threw; 2 means the
        /// client query returned no row; 3 means the name is empty or the card number is not
        /// positive; 4 means the balance query returned no row. Queries run in the order client,
        /// distributors, balances, and each later step runs only if the earlier one passed.
        /// </summary>
        public List<DISAPP_DATOS_VD> DISAPP_OBTENER_DATOS_VD(decimal NUMCTE, int NUMDIS)
        {
            List<DISAPP_DATOS_VD> resultado = new List<DISAPP_DATOS_VD>();
            // dTO collects the client part and the balance part. It is returned only when both are
            // found; otherwise a fresh error object takes its place.
            DISAPP_DATOS_VD dTO = new DISAPP_DATOS_VD();
            // The zone is the first decimal digit of NUMDIS, so 312045 gives zone 3. This line
            // runs before the try, so an exception here reaches the caller instead of becoming
            // ERROR 1.
            int iZona = Convert.ToInt32(NUMDIS.ToString().Substring(0, 1));
            // n_dis stays 0 unless one of the zone cases below sets it.
            int n_dis = 0;
            BaseDatos bd = new BaseDatos();
            try
            {
                string query = "";
                string queryDistribuidores = "";
                string querySaldos = "";
                // Each zone case points the same three query shapes at that zone's databases: zone
                // 1 uses CREDITO and SUPER, 2 uses CREDITODGO, 3 uses CREDITOSAL and 5 uses
                // CREDITOCHI. No case exists for other leading digits.
                switch (iZona)
                {
                    case 1:
                        // Removes the zone base to get the distributor number stored in the zone
                        // tables, so 100457 becomes 457. This value is later bound to @NUM_DIS in
                        // the balance query.
                        n_dis = NUMDIS - 100000;
                        // Builds the full name by trimming the first name and both surnames and
                        // joining them with single spaces. It also returns the card number that
                        // the checks below rely on.
                        query = @" SELECT (LTRIM(RTRIM(C.NOMCTE))+' '+LTRIM(RTRIM(C.APPCTE)) +' '+ LTRIM(RTRIM(C.APMCTE))) AS NOMCTE,C.NUM_TARJETA " + Environment.NewLine +
                                       @"  FROM SUPER.DBO.CLZCLIEN C WITH(NOLOCK) " + Environment.NewLine +
                                       @"  WHERE C.NUMCTE = @NUMCTE";


                        // Finds the latest cut date among CLZD1FOR rows with NUMFOR = 1 and
                        // CLZCOREJE = 's', then lists the distributors that carry this client on
                        // that date. If no such cut exists, @FECCOR stays NULL, the equality
                        // matches nothing and the distributor count ends as 0.
                        queryDistribuidores = @" DECLARE @FECCOR DATETIME " + Environment.NewLine +
                                           @" SELECT @FECCOR = MAX(CLZFECCOR) " + Environment.NewLine +
                                           @" FROM CREDITO.DBO.CLZD1FOR WITH(NOLOCK) " + Environment.NewLine +
                                           @" WHERE NUMFOR = 1 AND CLZCOREJE = 's' " + Environment.NewLine +
                                           @"  " + Environment.NewLine +
                                           @" SELECT NUMDIS " + Environment.NewLine +
                                           @" FROM CREDITO.DBO.DETCORCR WITH(NOLOCK) " + Environment.NewLine +
                                           @" WHERE NUMCTE = @NUMCTE AND FECCOR = @FECCOR";



                        // Zone 1 computes available credit locally as the credit limit minus both
                        // balances, so LIMCRE 10000 with SALDO 3000 and SALDO_SUPER 500 gives
                        // 6500. SALDOVD sums the digital voucher balances with ESTATUS 0 that have
                        // not yet expired. SUM over no rows is NULL, which the mapping below turns
                        // into 0.
                        querySaldos = @" SELECT ( D.LIMCRE - (DS.SALDO + DS.SALDO_SUPER)) AS DISPONIBLE, " + Environment.NewLine +
                                            @"  ( " + Environment.NewLine +
                                            @"      SELECT SUM(SALDO) " + Environment.NewLine +
                                            @"     FROM SUPER.DBO.VALE_DIGITAL WITH(NOLOCK) " + Environment.NewLine +
                                            @"     WHERE ZONA = 1 AND NUMDIS = @NUM_DIS AND ESTATUS = 0 AND FECVEN >= GETDATE()) SALDOVD " + Environment.NewLine +
                                            @" FROM SUPER.DBO.DISTRIB AS DS WITH(NOLOCK) " + Environment.NewLine +
                                            @" INNER JOIN CREDITO.DBO.CLZDIST AS D WITH(NOLOCK) ON D.NUMDIS = DS.NUM_DIS AND D.ZONA = DS.ZONA " + Environment.NewLine +
                                            @" WHERE DS.NUM_DIS = @NUM_DIS AND DS.ZONA = 1";


                        break;
                    case 2:
                        n_dis = NUMDIS - 200000;

                        query = @" SELECT (LTRIM(RTRIM(C.NOMCTE))+' '+LTRIM(RTRIM(C.APPCTE)) +' '+ LTRIM(RTRIM(C.APMCTE))) AS NOMCTE,C.NUM_TARJETA " + Environment.NewLine +
                                        @" FROM CREDITODGO.DBO.CLZCLIENDGO C WITH(NOLOCK) " + Environment.NewLine +
                                        @" WHERE C.NUMCTE = @NUMCTE";

                        queryDistribuidores = @" DECLARE @FECCOR DATETIME " + Environment.NewLine +
                                            @" SELECT @FECCOR = MAX(CLZFECCOR) " + Environment.NewLine +
                                            @" FROM CREDITODGO.DBO.CLZD1FOR WITH(NOLOCK) " + Environment.NewLine +
                                            @" WHERE NUMFOR = 1 AND CLZCOREJE = 's' " + Environment.NewLine +
                                            @" " + Environment.NewLine +
                                            @" SELECT NUMDIS " + Environment.NewLine +
                                            @" FROM CREDITODGO.DBO.DETCORCR WITH(NOLOCK) " + Environment.NewLine +
                                            @" WHERE NUMCTE =  @NUMCTE AND FECCOR = @FECCOR";




                        // In zone 2 the available amount comes from fnc_SaldoDis on the linked
                        // server, called with the distributor number and the zone. The voucher
                        // balance is still read from the local SUPER database, filtered by ZONA =
                        // 2.
                        querySaldos = @" DECLARE @SALDOS DECIMAL(22,2) " + Environment.NewLine +
                                       @" EXEC @SALDOS = SERVCREDITODGO.SUPER_DGO.DBO.fnc_SaldoDis @NUM_DIS ,2 " + Environment.NewLine +
                                       @" SELECT @SALDOS AS DISPONIBLE, " + Environment.NewLine +
                                       @" (  " + Environment.NewLine +
                                            @"     SELECT SUM(SALDO) " + Environment.NewLine +
                                            @"     FROM SUPER.DBO.VALE_DIGITAL WITH(NOLOCK) " + Environment.NewLine +
                                            @"     WHERE ZONA = 2 AND NUMDIS = @NUM_DIS AND ESTATUS = 0 AND FECVEN >= GETDATE() " + Environment.NewLine +
                                            @" ) SALDOVD";



                        break;
                    case 3:
                        n_dis = NUMDIS - 300000;

                        query = @" SELECT (LTRIM(RTRIM(C.NOMCTE))+' '+LTRIM(RTRIM(C.APPCTE)) +' '+ LTRIM(RTRIM(C.APMCTE))) AS NOMCTE,C.NUM_TARJETA " + Environment.NewLine +
                                       @" FROM CREDITOSAL.DBO.CLZCLIENSAL C WITH(NOLOCK) " + Environment.NewLine +
                                       @" WHERE C.NUMCTE = @NUMCTE";
                        queryDistribuidores = @" DECLARE @FECCOR DATETIME " + Environment.NewLine +
                                           @" SELECT @FECCOR = MAX(CLZFECCOR) " + Environment.NewLine +
                                           @" FROM CREDITOSAL.DBO.CLZD1FOR WITH(NOLOCK) " + Environment.NewLine +
                                           @" WHERE NUMFOR = 1 AND CLZCOREJE = 's' " + Environment.NewLine +
                                           @"  " + Environment.NewLine +
                                           @" SELECT NUMDIS " + Environment.NewLine +
                                           @" FROM CREDITOSAL.DBO.DETCORCR WITH(NOLOCK) " + Environment.NewLine +
                                           @" WHERE NUMCTE = @NUMCTE AND FECCOR = @FECCOR";

                        // Same shape as zone 2, using zone 3's linked server and ZONA = 3 in both
                        // places.
                        querySaldos = @" DECLARE @SALDOS DECIMAL(22,2) " + Environment.NewLine +
                                        @" EXEC @SALDOS = SERVCREDITOSAL.SUPER_SALTILLO.DBO.fnc_SaldoDis  @NUM_DIS ,3 " + Environment.NewLine +
                                        @" SELECT @SALDOS AS DISPONIBLE, " + Environment.NewLine +
                                        @" (  " + Environment.NewLine +
                                            @"     SELECT SUM(SALDO) " + Environment.NewLine +
                                            @"     FROM SUPER.DBO.VALE_DIGITAL WITH(NOLOCK) " + Environment.NewLine +
                                            @"     WHERE ZONA = 3 AND NUMDIS =  @NUM_DIS AND ESTATUS = 0 AND FECVEN >= GETDATE() " + Environment.NewLine +
                                            @" ) SALDOVD";
                        break;
                    case 5:
                        n_dis = NUMDIS - 500000;

                        query = @" SELECT (LTRIM(RTRIM(C.NOMCTE))+' '+LTRIM(RTRIM(C.APPCTE)) +' '+ LTRIM(RTRIM(C.APMCTE))) AS NOMCTE,C.NUM_TARJETA " + Environment.NewLine +
                                        @" FROM CREDITOCHI.DBO.CLZCLIENCHI C WITH(NOLOCK) " + Environment.NewLine +
                                        @" WHERE C.NUMCTE = @NUMCTE";
                        queryDistribuidores = @" DECLARE @FECCOR DATETIME " + Environment.NewLine +
                                            @" SELECT @FECCOR = MAX(CLZFECCOR) " + Environment.NewLine +
                                            @" FROM CREDITOCHI.DBO.CLZD1FOR WITH(NOLOCK) " + Environment.NewLine +
                                            @" WHERE NUMFOR = 1 AND CLZCOREJE = 's' " + Environment.NewLine +
                                            @"  " + Environment.NewLine +
                                            @" SELECT NUMDIS " + Environment.NewLine +
                                            @" FROM CREDITOCHI.DBO.DETCORCR WITH(NOLOCK) " + Environment.NewLine +
                                            @" WHERE NUMCTE = @NUMCTE AND FECCOR = @FECCOR";
                        // Zone 5 follows the same pattern, passing 5 to the remote function and
                        // filtering vouchers by ZONA = 5.
                        querySaldos = @" DECLARE @SALDOS DECIMAL(22,2) " + Environment.NewLine +
                                            @" EXEC @SALDOS = SERVCREDITOCHI.SUPER_CHIHUAHUA.DBO.fnc_SaldoDis @NUM_DIS ,5 " + Environment.NewLine +
                                            @" SELECT @SALDOS AS DISPONIBLE, " + Environment.NewLine +
                                            @" (  " + Environment.NewLine +
                                            @"     SELECT SUM(SALDO) " + Environment.NewLine +
                                            @"     FROM SUPER.DBO.VALE_DIGITAL WITH(NOLOCK) " + Environment.NewLine +
                                            @"     WHERE ZONA = 5 AND NUMDIS = @NUM_DIS AND ESTATUS = 0 AND FECVEN >= GETDATE() " + Environment.NewLine +
                                            @" ) SALDOVD";
                        break;
                    default:

                        break;
                }
                // One connection serves all three commands, and the finally block closes it on
                // every path.
                bd.Conectar();
                bd.CrearComando(query, tipoComando.query);
                bd.AsignarParametro("@NUMCTE", NUMCTE);
                // Only the first row is used; FirstOrDefault gives null when the client is absent,
                // which leads to ERROR 2. A NULL name becomes empty and a NULL card becomes 0, so
                // either one falls into the ERROR 3 branch.
                dTO.CLZCLIEN = (from DataRow item in bd.EjecutarConsultaTabla().AsEnumerable()
                                select new DETCLIDIS()
                                {
                                    NOMCTE = (item["NOMCTE"] == DBNull.Value ? string.Empty : Convert.ToString(item["NOMCTE"])),
                                    NUMCARD = (item["NUM_TARJETA"] == DBNull.Value ? 0 : Convert.ToInt64(item["NUM_TARJETA"]))
                                }).FirstOrDefault();

                // A client with a non-empty name and a positive card number is required before any
                // distributor or balance data is read.
                if (dTO.CLZCLIEN != null)
                {
                    if (dTO.CLZCLIEN.NOMCTE != string.Empty && dTO.CLZCLIEN.NUMCARD > 0)
                    {
                        // @NUMCTE is assigned again, this time for the distributor command.
                        bd.CrearComando(queryDistribuidores, tipoComando.query);
                        bd.AsignarParametro("@NUMCTE", NUMCTE);
                        List<DETCLIDIS> distribuidores = (from DataRow item in bd.EjecutarConsultaTabla().AsEnumerable()
                                               select new DETCLIDIS()
                                               {
                                                   NumeroDistribs = (item["NUMDIS"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMDIS"]))
                                               }).ToList();

                        // Counts distinct distributor numbers, so repeated rows for one
                        // distributor count once: NUMDIS values 120, 120 and 345 give 2. NULL
                        // values map to 0 and count as one distinct value.
                        if (distribuidores.Count() > 0)
                        {
                            dTO.CLZCLIEN.NumeroDistribs = distribuidores.Select(x => x.NumeroDistribs).Distinct().Count();
                        }
                        else
                        {
                            dTO.CLZCLIEN.NumeroDistribs = 0;
                        }

                        bd.CrearComando(querySaldos, tipoComando.query);
                        // The balance query takes the zone-stripped number n_dis, not the full
                        // NUMDIS the caller passed.
                        bd.AsignarParametro("@NUM_DIS", n_dis);
                        // Only the first balance row matters. Both NULL columns become 0, so a row
                        // with missing amounts still counts as success.
                        dTO.DISTRIB = (from DataRow item in bd.EjecutarConsultaTabla().AsEnumerable()
                                       select new MCDIS()
                                       {
                                           SALDISPDIS = (item["DISPONIBLE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["DISPONIBLE"])),
                                           SALDOVD = (item["SALDOVD"] == DBNull.Value ? 0 : Convert.ToDecimal(item["SALDOVD"]))
                                       }).FirstOrDefault();

                        if (dTO.DISTRIB != null)
                        {
                            dTO.ERROR = 0;
                            // On success the list holds dTO itself, carrying both CLZCLIEN and
                            // DISTRIB.
                            resultado = new List<DISAPP_DATOS_VD> { dTO };
                        }
                        else
                        {
                            // ERROR 4 is returned without the client data already read into dTO.
                            DISAPP_DATOS_VD vD = new DISAPP_DATOS_VD { ERROR = 4, MENSAJE_ERROR = "No se encontró información de la cuenta." };
                            resultado = new List<DISAPP_DATOS_VD> { vD };
                        }



                    }
                    else
                    {
                        DISAPP_DATOS_VD vD = new DISAPP_DATOS_VD { ERROR = 3, MENSAJE_ERROR = "No tiene tarjeta asociada." };
                        resultado = new List<DISAPP_DATOS_VD> { vD };
                    }
                }
                else
                {
                    DISAPP_DATOS_VD vD = new DISAPP_DATOS_VD { ERROR = 2, MENSAJE_ERROR = "No se encontró el cliente." };
                    resultado = new List<DISAPP_DATOS_VD> { vD };
                }
            }
            catch (Exception)
            {
                // Any exception inside the try, from connecting through mapping, becomes ERROR 1,
                // and the partly filled dTO is dropped.
                DISAPP_DATOS_VD dISAPP_DATOS_VD = new DISAPP_DATOS_VD { ERROR = 1, MENSAJE_ERROR = "Ocurrió un error, intanta nuevamente." };
                resultado = new List<DISAPP_DATOS_VD> { dISAPP_DATOS_VD };
            }
            finally
            {
                bd.Desconectar();
            }
            return resultado;
        }

        /// <summary>
        /// Returns every row of the zone's TabuladorFacComDist table, each holding a range, a day,
        /// a factor, tolerance days and whether charges apply; this method does no filtering or
        /// ordering. Unlike the other methods here, it rethrows errors to the caller once the
        /// connection is closed.
        /// </summary>
        public List<TABCOR> tabuladorPorZona(int NUMDIS)
        {
            BaseDatos bd = new BaseDatos();
            List<TABCOR> tABCOR = new List<TABCOR>();
            try
            {
                // Only the zone is needed here, not the stripped number: 512000 reads from
                // CREDITOCHI.
                int iZona = Convert.ToInt32(NUMDIS.ToString().Substring(0, 1));
                string query = "";
                switch (iZona)
                {
                    case 1:
                        query = @" SELECT ID,RANGOINICIAL,RANGOFINAL,DIA,FACTOR,DIASTOLERANCIA,APLICACARGOS " + Environment.NewLine +
                         @" FROM CREDITO.DBO.TabuladorFacComDist WITH(NOLOCK)";
                        break;
                    case 2:
                        query = @" SELECT ID,RANGOINICIAL,RANGOFINAL,DIA,FACTOR,DIASTOLERANCIA,APLICACARGOS " + Environment.NewLine +
                                     @" FROM CREDITODGO.DBO.TabuladorFacComDist WITH(NOLOCK)";
                        break;
                    case 3:
                        query = @" SELECT ID,RANGOINICIAL,RANGOFINAL,DIA,FACTOR,DIASTOLERANCIA,APLICACARGOS " + Environment.NewLine +
                                      @" FROM CREDITOSAL.DBO.TabuladorFacComDist WITH(NOLOCK)";
                        break;
                    case 5:
                        query = @" SELECT ID,RANGOINICIAL,RANGOFINAL,DIA,FACTOR,DIASTOLERANCIA,APLICACARGOS " + Environment.NewLine +
                                    @" FROM CREDITOCHI.DBO.TabuladorFacComDist WITH(NOLOCK)";
                        break;
                    default:

                        break;
                }
                bd.Conectar();
                bd.CrearComando(query, tipoComando.query);
                // The query returns upper-case column names, while the code asks for names such as
                // rangoInicial. DataRow lookup by name falls back to a case-insensitive match, so
                // these still resolve. NULLs map to 0 or false.
                return (from DataRow item in bd.EjecutarConsultaTabla().AsEnumerable()
                        select new TABCOR()
                        {
                            id = (item["id"] == DBNull.Value ? 0 : Convert.ToInt32(item["id"])),
                            rangoInicial = (item["rangoInicial"] == DBNull.Value ? 0 : Convert.ToDecimal(item["rangoInicial"])),
                            rangoFinal = (item["rangoFinal"] == DBNull.Value ? 0 : Convert.ToDecimal(item["rangoFinal"])),
                            dia = (item["dia"] == DBNull.Value ? 0 : Convert.ToInt32(item["dia"])),
                            factor = (item["factor"] == DBNull.Value ? 0 : Convert.ToDecimal(item["factor"])),
                            diasTolerancia = (item["diasTolerancia"] == DBNull.Value ? 0 : Convert.ToInt32(item["diasTolerancia"])),
                            AplicaCargos = (item["AplicaCargos"] == DBNull.Value ? false : Convert.ToBoolean(item["AplicaCargos"]))
                        }).ToList();
            }
            catch (Exception ex)
            {
                // throw without an argument keeps the original stack trace, and the finally block
                // still runs Desconectar.
                throw;
            }
            finally
            {
                bd.Desconectar();
            }
        }



        /// <summary>
        /// Returns an empty list when the procedure finds no client for this distributor, and a
        /// one-item list with ERROR true if anything throws. Otherwise it returns one item holding
        /// the client's details and purchase history. Two applog calls record entry to the detail
        /// view and, when purchases exist, entry to the purchase view.
        /// </summary>
        public List<DISAPP_DATOS_CLIENTE> DISAPP_OBTENER_DATOS_CLIENTE(decimal numcte, int distrib)
        {
            BaseDatos bd = new BaseDatos();
            List<DISAPP_DATOS_CLIENTE> DISAPP_DATOS_CLIENTE = new List<DISAPP_DATOS_CLIENTE>();
            DISAPP_DATOS_CLIENTE DATOS_CLIENTE = new DISAPP_DATOS_CLIENTE();

            // The leading digit is scaled back up to a base, so 212345 gives zone 2, base 200000
            // and n_dis 12345. The stored procedures receive n_dis and the zone as separate
            // parameters. This runs before the try, so a failure here reaches the caller.
            int iZona = Convert.ToInt32(distrib.ToString().Substring(0, 1));
            int baseZona = 100000 * iZona;
            int n_dis = distrib - baseZona;

            try
            {

                bd.Conectar();
                bd.CrearComando("seldaraweb.dbo.detalleclienteDos", tipoComando.storedProcedure);
                bd.AsignarParametro("@NUMDIS", n_dis);
                bd.AsignarParametro("@NUMCTE", numcte);
                bd.AsignarParametro("@zona", iZona);
                // detalleclienteDos supplies name, address, phone, balance, minimum payment, card,
                // status and place names; only the first row is kept below.
                var Datos = (from DataRow item in bd.EjecutarConsultaTabla().AsEnumerable()
                             select new DETCLIDIS()
                             {
                                 NUMCTE = (item["NUMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NUMCTE"])),
                                 NOMCTE = (item["NOMCTE"] == DBNull.Value ? "" : Convert.ToString(item["NOMCTE"])),
                                 DIRCTE = (item["DIRCTE"] == DBNull.Value ? "" : Convert.ToString(item["DIRCTE"])),
                                 TELCTE = (item["TELCTE"] == DBNull.Value ? "" : Convert.ToString(item["TELCTE"])),
                                 SALCTE = (item["SALCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["SALCTE"])),
                                 ABOMIN = (item["ABOMIN"] == DBNull.Value ? 0 : Convert.ToDecimal(item["ABOMIN"])),
                                 NUMCARD = (item["NUM_TARJETA"] == DBNull.Value ? 0 : Convert.ToInt64(item["NUM_TARJETA"])),
                                 STATUS = (item["STATUS"] == DBNull.Value ? 0 : Convert.ToInt32(item["STATUS"])),
                                 CIUCTE = (item["nombreciu"] == DBNull.Value ? "" : Convert.ToString(item["nombreciu"])),
                                 COLCTE = (item["NOMBRECOL"] == DBNull.Value ? "" : Convert.ToString(item["NOMBRECOL"])),
                                 EDOCTE = (item["NOMBREEDO"] == DBNull.Value ? "" : Convert.ToString(item["NOMBREEDO"]))
                             }).ToList();
                if (Datos.Count > 0)
                {
                    DATOS_CLIENTE.DATOS_CLIENTE = Datos[0];
                    // The visit log receives the full distributor number distrib, not n_dis, and
                    // runs before purchases are read.
                    bd.CrearComando("applog", tipoComando.storedProcedure);
                    bd.AsignarParametro("@numdis", distrib);
                    bd.AsignarParametro("@Evento", "ENTRADA A DETALLE CLIENTE");
                    bd.EjecutarComando();


                    bd.CrearComando("ventasporclientedistribuidor", tipoComando.storedProcedure);
                    bd.AsignarParametro("@NUMDIS", n_dis);
                    bd.AsignarParametro("@NUMCTE", numcte);
                    bd.AsignarParametro("@zona", iZona);
                    // Each purchase row becomes a VTASDIS; a NULL date becomes DateTime.MinValue
                    // through default(DateTime).
                    var compras = (from DataRow item in bd.EjecutarConsultaTabla().AsEnumerable()
                             select new VTASDIS()
                             {
                                 NUMCTE = (item["NUMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NUMCTE"])),
                                 NOMCTE = (item["NOMCTE"] == DBNull.Value ? "" : Convert.ToString(item["NOMCTE"])),
                                 NUMVALE = (item["NUMVALE"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMVALE"])),
                                 FECHAVTA = (item["FECHA"] == DBNull.Value ? default(DateTime) : Convert.ToDateTime(item["FECHA"])),
                                 EMISORA = (item["EMISORA"] == DBNull.Value ? "" : Convert.ToString(item["EMISORA"])),
                                 MOVIMIENTO = (item["Movimiento"] == DBNull.Value ? "" : Convert.ToString(item["Movimiento"])),
                                 IMPORTE = (item["IMPORTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["IMPORTE"])),
                                 ALMACEN = (item["ALMACEN"] == DBNull.Value ? "" : Convert.ToString(item["ALMACEN"])),
                                 CONTRAVALE = (item["CONTRAVALE"] == DBNull.Value ? "" : Convert.ToString(item["CONTRAVALE"]))
                             }).ToList();

                    // The second log entry is written only when at least one purchase exists.
                    if (compras.Count > 0)
                    {
                        bd.CrearComando("applog", tipoComando.storedProcedure);
                        bd.AsignarParametro("@numdis", distrib);
                        bd.AsignarParametro("@Evento", "ENTRADA A COMPRAS CLIENTE");
                        bd.EjecutarComando();

                    }
                    DATOS_CLIENTE.LISTA_COMPRAS = compras ?? new List<VTASDIS>();
                    // ERROR false marks success. The not-found path below returns an empty list
                    // with no item at all, so an empty list is the not-found signal.
                    DATOS_CLIENTE.ERROR = false;
                    DISAPP_DATOS_CLIENTE.Add(DATOS_CLIENTE);
                    return DISAPP_DATOS_CLIENTE;
                }
                else
                {
                    return DISAPP_DATOS_CLIENTE;

                }
            }
            catch (Exception ex)
            {
                // The error item has only ERROR set, with no client data or purchases.
                DISAPP_DATOS_CLIENTE.Add(new DISAPP_DATOS_CLIENTE { ERROR = true });
                return DISAPP_DATOS_CLIENTE;
            }
            finally
            {
                bd.Desconectar();
            }
        }

        /// <summary>
        /// Replaces DBNull.Value with the given default and returns any other value unchanged,
        /// including a C# null, which is not DBNull.
        /// </summary>
        public static object ValorDefault(object Parametro, object Default)
        {
            if (Parametro == DBNull.Value)
                Parametro = Default;

            return Parametro;
        }

        /// <summary>
        /// Looks up a user by number and key in AUDITORIA.DBO.USUARIOS, then loads that user's
        /// permission rows by joining USUARIOS_PERMISOS under the same two conditions, and attaches
        /// them to the user. A null return covers every failure, including no matching user.
        /// </summary>
        public USUARIOS LOGIN_AUDITORIAS(int USUARIO, string CLAVE)
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                string query = @"select " +
                    "USUARIO, " +
                    "CLAVE, " +
                    "NOMBRE, " +
                    "PUESTO, " +
                    "DEPTO, " +
                    "ZONA " +
                    "FROM AUDITORIA.DBO.USUARIOS " +
                    "WHERE USUARIO = @USUARIO AND CLAVE= @CLAVE";

                // The join repeats the key check, so permissions come back only for the same
                // number and key pair that matched the first query.
                string queryPermisos = @"select " +
                    "ID_PERMISO, " +
                    "ID_MODULO, " +
                    "P.ESTATUS " +
                    "FROM AUDITORIA.DBO.USUARIOS u join AUDITORIA.DBO.USUARIOS_PERMISOS P ON U.USUARIO = P.USUARIO " +
                    "where u.USUARIO = @USUARIO AND u.CLAVE = @CLAVE";

                bd.Conectar();
                bd.CrearComando(query, tipoComando.query);
                bd.AsignarParametro("@USUARIO", USUARIO);
                bd.AsignarParametro("@CLAVE", CLAVE);
                // USUARIO and ZONA are parsed from the column's string form, and only the first
                // matching row is used.
                USUARIOS result = (from DataRow item in bd.EjecutarConsultaTabla().AsEnumerable()
                                   select new USUARIOS()
                                   {
                                       USUARIO = item["USUARIO"] == DBNull.Value ? 0 : Convert.ToInt32(item["USUARIO"].ToString()),
                                       CLAVE = item["CLAVE"] == DBNull.Value ? string.Empty : item["CLAVE"].ToString(),
                                       NOMBRE = item["NOMBRE"] == DBNull.Value ? string.Empty : item["NOMBRE"].ToString(),
                                       PUESTO = item["PUESTO"] == DBNull.Value ? string.Empty : item["PUESTO"].ToString(),
                                       DEPTO = item["DEPTO"] == DBNull.Value ? string.Empty : item["DEPTO"].ToString(),
                                       ZONA = item["ZONA"] == DBNull.Value ? 0 : Convert.ToInt32(item["ZONA"].ToString())
                                   }).FirstOrDefault();

                bd.CrearComando(queryPermisos, tipoComando.query);
                bd.AsignarParametro("@USUARIO", USUARIO);
                bd.AsignarParametro("@CLAVE", CLAVE);
                List<PERMISOS_USUARIOS> permisos = (from DataRow item in bd.EjecutarConsultaTabla().AsEnumerable()
                                                   select new PERMISOS_USUARIOS()
                                                   {
                                                       ID_MODULO = item["ID_MODULO"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_MODULO"].ToString()),
                                                       ID_PERMISO = item["ID_PERMISO"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_PERMISO"].ToString()),
                                                       ESTATUS = item["ESTATUS"] == DBNull.Value ? 0 : Convert.ToInt32(item["ESTATUS"].ToString())
                                                   }).ToList();
                // The permission list is attached even when it is empty.
                result.PERMISOS = permisos;
                return result;
            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                bd.Desconectar();
            }
        }
    }
}

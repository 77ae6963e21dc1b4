/*
 * Reads a distributor's account summary, minimum payment, app settings, client lists, client
 * details and purchases from the database, and records access events. Each public method opens its
 * own BaseDatos connection, builds one command (inline SQL in micuenta, stored procedures
 * elsewhere) and maps the returned table's rows into model objects, replacing DBNull with zero,
 * empty text, false or a default date. Distributor numbers carry their zone as the leading digit.
 * Several methods strip that digit to a local number, subtracting the zone times 100000, before
 * querying, but log the full number. Most methods then reuse the still-open connection to run
 * applog with an event label, but only when rows came back. Every method disconnects in finally,
 * on success and on failure.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json.Linq;
using Seldara.Web.Api.Models;
using Seldara.Web.Api.Datos;

namespace Seldara.Web.Vale.Repositorio
{
    public partial class Repo
    {

        private Int32 zonag;

        /// <summary>
        /// Returns the account summary for the distributor whose zone is the leading digit of
        /// numdis. The list holds at most one element, because each query selects top(1).
        /// </summary>
        public List<MCDIS> micuenta(Int32 numdis)
        {

            BaseDatos BD = new BaseDatos();
            List<MCDIS> distri = new List<MCDIS>();
            // The zone is read from the decimal text of numdis. A negative number yields "-",
            // which matches no case.
            string digitoZona = Convert.ToString(numdis).Substring(0, 1);
            string query = "";
            try
            {
                BD.Conectar();
                switch (digitoZona)
                {
                    case "1":
                        // For 123456 the zone is "1" and the local number is 23456, which is used
                        // both in the outer filter and in the vale-digital subquery. disponible is
                        // the credit limit minus the sum of SALDO and SALDO_SUPER. The left join
                        // to ENCCORCR can give several cut rows, and ordering by FECCOR desc keeps
                        // the most recent one. SALDOVD sums only vale-digital balances with
                        // estatus 0 whose FECVEN has not passed.
                        query = " select top(1) d.NUMDIS,d.LIMCRE,d.limcre-(ds.SALDO+SALDO_SUPER)as disponible, " + Environment.NewLine +
                                " CEILING(ISNULL(e.ABOMIN, 0))ABOMIN,FECCOR, " + Environment.NewLine +
                                " ( " + Environment.NewLine +
                                "     select sum(saldo) " + Environment.NewLine +
                                "     from Super.dbo.VALE_DIGITAL with(nolock) " + Environment.NewLine +
                                "     where NUMDIS = " + (numdis - 100000) + " and zona = 1 and FECVEN >= GETDATE() and estatus = 0) as SALDOVD " + Environment.NewLine +
                                " from Credito.dbo.CLZDIST d with(nolock) " + Environment.NewLine +
                                " join SUPER.dbo.distrib ds with(nolock) on ds.NUM_DIS = d.NUMDIS AND DS.ZONA = D.ZONA " + Environment.NewLine +
                                " left join Credito.dbo.ENCCORCR e with(nolock) on NUM_DIS = e.NUMDIS " + Environment.NewLine +
                                " where d.numdis = " + (numdis - 100000) + " and d.ZONA = 1 order by FECCOR desc";

                        break;
                    case "2":
                        // Same shape as zone 1, but CLZDIST and ENCCORCR come from the zone 2
                        // credit database and distrib comes through a four-part linked-server
                        // name. The SALDOVD subquery still reads Super.dbo.VALE_DIGITAL, filtered
                        // by zona = 2. For 205123 the local number is 5123.
                        query = " select top(1) d.NUMDIS,d.LIMCRE,d.limcre-(ds.SALDO+SALDO_SUPER)as disponible, " + Environment.NewLine +
                                " CEILING(ISNULL(e.ABOMIN, 0))ABOMIN,FECCOR, " + Environment.NewLine +
                                " ( " + Environment.NewLine +
                                "     select sum(saldo) " + Environment.NewLine +
                                "     from Super.dbo.VALE_DIGITAL with(nolock) " + Environment.NewLine +
                                "     where NUMDIS = " + (numdis - 200000) + " and zona = 2 and FECVEN >= GETDATE() and estatus = 0) as SALDOVD " + Environment.NewLine +
                                " from Creditodgo.dbo.CLZDIST d with(nolock) " + Environment.NewLine +
                                " join SERVCREDITODGO.SUPER_DGO.dbo.distrib ds with(nolock) on ds.NUM_DIS = d.NUMDIS AND DS.ZONA = D.ZONA " + Environment.NewLine +
                                " left join Creditodgo.dbo.ENCCORCR e with(nolock) on NUM_DIS = e.NUMDIS " + Environment.NewLine +
                                " where d.numdis = " + (numdis - 200000) + " and d.ZONA = 2 order by FECCOR desc";

                        break;
                    case "3":
                        // Zone 3 uses its own credit database and linked-server distrib table, and
                        // subtracts 300000 to get the local number.
                        query = "select top(1) d.NUMDIS,d.LIMCRE,d.limcre-(ds.SALDO+SALDO_SUPER)as disponible, " + Environment.NewLine +
                              " CEILING(ISNULL(e.ABOMIN, 0))ABOMIN,FECCOR, " + Environment.NewLine +
                              " ( " + Environment.NewLine +
                              "     select sum(saldo) " + Environment.NewLine +
                              "     from Super.dbo.VALE_DIGITAL with(nolock) " + Environment.NewLine +
                              "     where NUMDIS = " + (numdis - 300000) + " and zona = 3 and FECVEN >= GETDATE() and estatus = 0) as SALDOVD " + Environment.NewLine +
                              " from Creditosal.dbo.CLZDIST d with(nolock) " + Environment.NewLine +
                              " join SERVCREDITOSAL.SUPER_SALTILLO.dbo.distrib ds with(nolock) on ds.NUM_DIS = d.NUMDIS AND DS.ZONA = D.ZONA " + Environment.NewLine +
                              " LEFT join Creditosal.dbo.ENCCORCR e with(nolock) on NUM_DIS = e.NUMDIS " + Environment.NewLine +
                              " where d.numdis = " + (numdis - 300000) + " and d.ZONA = 3 order by FECCOR desc";

                        break;
                    case "5":
                        // Zone 5 uses its own credit database and linked-server distrib table, and
                        // subtracts 500000 to get the local number.
                        query ="select top(1) d.NUMDIS,d.LIMCRE,d.limcre-(ds.SALDO+SALDO_SUPER)as disponible, " + Environment.NewLine +
                              " CEILING(ISNULL(e.ABOMIN, 0))ABOMIN,FECCOR, " + Environment.NewLine +
                              " ( " + Environment.NewLine +
                              "     select sum(saldo) " + Environment.NewLine +
                              "     from Super.dbo.VALE_DIGITAL with(nolock) " + Environment.NewLine +
                              "     where NUMDIS = " + (numdis - 500000) + " and zona = 5 and FECVEN >= GETDATE() and estatus = 0) as SALDOVD " + Environment.NewLine +
                              " from Creditochi.dbo.CLZDIST d with(nolock) " + Environment.NewLine +
                              " join SERVCREDITOCHI.SUPER_CHIHUAHUA.dbo.distrib ds with(nolock) on ds.NUM_DIS = d.NUMDIS AND DS.ZONA = D.ZONA " + Environment.NewLine +
                              " LEFT join Creditochi.dbo.ENCCORCR e with(nolock) on NUM_DIS = e.NUMDIS " + Environment.NewLine +
                              " where d.numdis = " + (numdis - 500000) + " and d.ZONA = 5 order by FECCOR desc";

                        break;
                }


                // For a leading digit other than 1, 2, 3 or 5, no case assigns query, and it
                // reaches the command as initialised.
                BD.CrearComando(query, tipoComando.query);

                // SUM over no matching vale rows yields NULL, so SALDOVD becomes 0 here. A missing
                // FECCOR (no ENCCORCR row) becomes DateTime.MinValue, and a missing ABOMIN is
                // already turned into 0 by ISNULL in the SQL.
                distri = BD.EjecutarConsultaTabla().AsEnumerable().Select(item => new MCDIS
                {
                    NUMDIS = item["NUMDIS"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMDIS"]),
                    LIMITEDIS = item["LIMCRE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["LIMCRE"]),
                    SALDISPDIS = item["disponible"] == DBNull.Value ? 0 : Convert.ToDecimal(item["disponible"]),
                    FECCOR = (item["FECCOR"] != DBNull.Value ? Convert.ToDateTime(item["FECCOR"]) : new DateTime()),
                    ABOMIN = item["ABOMIN"] == DBNull.Value ? 0 : Convert.ToDecimal(item["ABOMIN"]),
                    SALDOVD = item["SALDOVD"] == DBNull.Value ? 0 : Convert.ToDecimal(item["SALDOVD"]),
                }).ToList();


                // The log entry is written only when the account was found. It uses the same open
                // connection and the full numdis, not the local number.
                if (distri.Count > 0)
                {

                    BD.CrearComando("applog", tipoComando.storedProcedure);
                    BD.AsignarParametro("@numdis", numdis);
                    BD.AsignarParametro("@Evento", "ENTRADA A MI CUENTA");
                    BD.EjecutarComando();

                }

                return distri;
            }
            catch (Exception)
            {
                // The bare throw rethrows the original exception with its stack. The finally block
                // still runs before it leaves.
                throw;
            }
            finally
            {
                // Runs on every path, including the early return and the rethrow, so the
                // connection opened by Conectar is always closed.
                BD.Desconectar();
            }
        }


        /// <summary>
        /// Takes an Int64 but applies the same zone-digit rule as micuenta. It passes the local
        /// number and the zone separately to DISAPP_GETABONOMINIMO.
        /// </summary>
        public List<DISABOMIN> getAbonoMinimo(Int64 numdis)
        {
            BaseDatos BD = new BaseDatos();
            List<DISABOMIN> distri = new List<DISABOMIN>();
            // For 305500, zona is 3 and numeroLocal becomes 5500. zona is sent as @ZONA even when
            // it matches no case below.
            int zona = Convert.ToInt32(Convert.ToString(numdis).Substring(0, 1));
            Int64 numeroLocal = 0;
            // For a leading digit other than 1, 2, 3 or 5, numeroLocal stays 0 and is sent as is.
            switch (zona)
            {
                case 1:
                    numeroLocal = numdis - 100000;
                    break;
                case 2:
                    numeroLocal = numdis - 200000;
                    break;
                case 3:
                    numeroLocal = numdis - 300000;
                    break;
                case 5:
                    numeroLocal = numdis - 500000;
                    break;
            }

            try
            {
                BD.Conectar();

                BD.CrearComando("DISAPP_GETABONOMINIMO", tipoComando.storedProcedure);
                BD.AsignarParametro("@NUMDIS", numeroLocal);
                BD.AsignarParametro("@ZONA", zona);
                // Unlike micuenta, a missing FECCOR stays null here instead of becoming a default
                // date. The other amounts fall back to 0.
                distri = BD.EjecutarConsultaTabla().AsEnumerable().Select(item => new DISABOMIN
                {
                    NUMDIS = item["NUMDIS"] == DBNull.Value ? 0 : Convert.ToInt64(item["NUMDIS"]),
                    FECCOR = item["FECCOR"] != DBNull.Value ? Convert.ToDateTime(item["FECCOR"]) : (DateTime?)null,
                    ABOMIN = item["ABOMIN"] == DBNull.Value ? 0 : Convert.ToDecimal(item["ABOMIN"]),
                    BLINDAJE = item["BLINDAJE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["BLINDAJE"]),
                    CARCTE = item["CARCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["CARCTE"]),
                    SALVENCIDO = item["SALVENCIDO"] == DBNull.Value ? 0 : Convert.ToDecimal(item["SALVENCIDO"]),
                }).ToList();
                // The log gets the full numdis, not numeroLocal.
                if (distri.Count > 0)
                {

                    BD.CrearComando("applog", tipoComando.storedProcedure);
                    BD.AsignarParametro("@numdis", numdis);
                    BD.AsignarParametro("@Evento", "GET ABONO MINIMO");
                    BD.EjecutarComando();

                }
                return distri;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                BD.Desconectar();
            }

        }


        /// <summary>
        /// Returns the payment-reference visibility flags for the distributor's zone. It writes no
        /// log entry.
        /// </summary>
        public List<DISAPP_COONFIGURACION> getDISAPP_CONFIGURACION(Int64 numdis)
        {
            BaseDatos BD = new BaseDatos();
            List<DISAPP_COONFIGURACION> distri = new List<DISAPP_COONFIGURACION>();

            try
            {

                BD.Conectar();

                BD.CrearComando("DISAPP_CONFIGURACION", tipoComando.storedProcedure);
                // Only the leading digit of numdis is sent, so every distributor in a zone gets
                // the same settings.
                BD.AsignarParametro("@ZONA", Convert.ToInt32(Convert.ToString(numdis).Substring(0, 1)));
                // A NULL flag is treated as false, because the && short-circuits before the
                // conversion.
                distri = BD.EjecutarConsultaTabla().AsEnumerable().Select(item => new DISAPP_COONFIGURACION
                {
                    VISIBLE_REF_BANCOMER = (item["VISIBLE_REF_BANCOMER"] != DBNull.Value && Convert.ToBoolean(item["VISIBLE_REF_BANCOMER"])),
                    VISIBLE_REF_OXXO = (item["VISIBLE_REF_OXXO"] != DBNull.Value && Convert.ToBoolean(item["VISIBLE_REF_OXXO"])),
                }).ToList();
             

                return distri;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                BD.Desconectar();
            }
        }

        /// <summary>
        /// Sends numdis unchanged to listadoclientes, with no zone stripping, and returns one entry
        /// per client row.
        /// </summary>
        public List<CLIDIST> cliedistri(Int32 numdis)
        {

            BaseDatos BD = new BaseDatos();
            List<CLIDIST> distri = new List<CLIDIST>();

            try
            {
                BD.Conectar();
                BD.CrearComando("listadoclientes", tipoComando.storedProcedure);
                BD.AsignarParametro("@numdis", numdis);
                // A NULL client number maps to 0 and a NULL name maps to an empty string.
                distri = BD.EjecutarConsultaTabla().AsEnumerable().Select(item => new CLIDIST
                {
                    NUMCTE = item["NUMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NUMCTE"]),
                    NOMCTE = item["NOMCTE"] == DBNull.Value ? "" : Convert.ToString(item["NOMCTE"])
                }).ToList();


                // The entry event is logged only when the distributor has at least one client.
                if (distri.Count > 0)
                {

                    BD.CrearComando("applog", tipoComando.storedProcedure);
                    BD.AsignarParametro("@numdis", numdis);
                    BD.AsignarParametro("@Evento", "ENTRADA A CLIENTES");
                    BD.EjecutarComando();

                }

                return distri;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                BD.Desconectar();
            }
        }


		/// <summary>
		/// Looks up a single client by card. numdis is the six-digit distributor code followed by
		/// the card number. It returns null when no row matches, because of FirstOrDefault.
		/// </summary>
		public CLIDIST cliedistriCard(string numdis)
		{

			BaseDatos BD = new BaseDatos();
			CLIDIST client;

			try
			{
				BD.Conectar();
				BD.CrearComando("buscarclientesTarjeta", tipoComando.storedProcedure);
				// For "1001235555", @zona is 1 and @tarjeta is 5555. The string needs at least
				// seven characters, or the substring or decimal parsing throws.
				BD.AsignarParametro("@zona", Convert.ToInt32(numdis.Substring(0, 1)));
				BD.AsignarParametro("@tarjeta", Convert.ToDecimal(numdis.Substring(6)));
				client = BD.EjecutarConsultaTabla().AsEnumerable().Select(item => new CLIDIST
				{
					NUMCTE = item["NUMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NUMCTE"]),
					NOMCTE = item["NOMCTE"] == DBNull.Value ? "" : Convert.ToString(item["NOMCTE"])
				}).FirstOrDefault();


				// client is null when FirstOrDefault found no row, so the search is logged only
				// when it succeeded.
				if (client != null)
				{

					BD.CrearComando("applog", tipoComando.storedProcedure);
					// The log gets the six-digit code as a string, and the event text carries the
					// card digits, here "BUSQUEDA CLIENTE POR TARJETA 5555".
					BD.AsignarParametro("@numdis", numdis.Substring(0, 6));
					BD.AsignarParametro("@Evento", "BUSQUEDA CLIENTE POR TARJETA " + numdis.Substring(6));
					BD.EjecutarComando();

				}

				return client;
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				BD.Desconectar();
			}
		}

		/// <summary>
		/// Choosing this overload calls the vale-digital client list procedure instead of
		/// listadoclientes. numdis is passed unchanged and a different event label is logged.
		/// </summary>
		public List<CLIDIST> cliedistri(Int32 numdis, bool Val)
        {

            BaseDatos BD = new BaseDatos();
            List<CLIDIST> distri = new List<CLIDIST>();

            try
            {
                BD.Conectar();
                BD.CrearComando("ListadoCientesValeDigital", tipoComando.storedProcedure);
                BD.AsignarParametro("@numdis", numdis);
                distri = BD.EjecutarConsultaTabla().AsEnumerable().Select(item => new CLIDIST
                {
                    NUMCTE = item["NUMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NUMCTE"]),
                    NOMCTE = item["NOMCTE"] == DBNull.Value ? "" : Convert.ToString(item["NOMCTE"])
                }).ToList();


                if (distri.Count > 0)
                {

                    BD.CrearComando("applog", tipoComando.storedProcedure);
                    BD.AsignarParametro("@numdis", numdis);
                    BD.AsignarParametro("@Evento", "ENTRADA A CLIENTES VALE DIGITAL");
                    BD.EjecutarComando();

                }

                return distri;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                BD.Desconectar();
            }
        }

        /// <summary>
        /// numdis packs the six-digit distributor code followed by a suffix. For example, 1001232
        /// gives codigoDistribuidor 100123, zone 1, local 123 and mod 2. Fewer than seven digits make the
        /// substring or conversion below throw.
        /// </summary>
        public List<VTASDIS> VTADIS(Int32 numdis)
        {

            BaseDatos BD = new BaseDatos();
            List<VTASDIS> distri = new List<VTASDIS>();

            try
            {
                BD.Conectar();
                string nums = numdis.ToString();
                int numeroLocal = 0;
                // The zone digit is also the first character of codigoDistribuidor. mod takes
                // every character after the sixth, so it can span more than one digit.
                int codigoDistribuidor = Convert.ToInt32(nums.Substring(0, 6));
                var zona = Convert.ToInt32(nums.Substring(0, 1));
                int mod = Convert.ToInt32(nums.Substring(6));

                // numeroLocal is the local distributor number. For a leading digit
                // other than 1, 2, 3 or 5, it stays 0.
                switch (zona)
                {
                    case 1:
                        numeroLocal = codigoDistribuidor - 100000;
                        break;
                    case 2:
                        numeroLocal = codigoDistribuidor - 200000;
                        break;
                    case 3:
                        numeroLocal = codigoDistribuidor - 300000;
                        break;
                    case 5:
                        numeroLocal = codigoDistribuidor - 500000;
                        break;
                }

                // mod is appended to the procedure name, so 1001232 calls ventaspodistribuidor2.
                // Each suffix names a different procedure, and only the local number and zone are
                // passed as parameters.
                BD.CrearComando("seldaraweb.dbo.ventaspodistribuidor" + mod, tipoComando.storedProcedure);
                BD.AsignarParametro("@numdis", numeroLocal);
                BD.AsignarParametro("@zona", zona);
                // Dates default to DateTime.MinValue and text columns to an empty string when
                // NULL.
                distri = BD.EjecutarConsultaTabla().AsEnumerable().Select(item => new VTASDIS
                {
                    NUMCTE = item["NUMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NUMCTE"]),
                    NOMCTE = item["NOMCTE"] == DBNull.Value ? "" : Convert.ToString(item["NOMCTE"]),
                    NUMVALE = item["NUMVALE"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMVALE"]),
                    FECHAVTA = (item["FECHA"] != DBNull.Value ? Convert.ToDateTime(item["FECHA"]) : new DateTime()),
                    MOVIMIENTO = item["Movimiento"] == DBNull.Value ? "" : Convert.ToString(item["Movimiento"]),
                    IMPORTE = item["IMPORTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["IMPORTE"]),
                    EMISORA = item["EMISORA"] == DBNull.Value ? "" : Convert.ToString(item["EMISORA"]),
                    ALMACEN = item["ALMACEN"] == DBNull.Value ? "" : Convert.ToString(item["ALMACEN"]),
                    CONTRAVALE = item["CONTRAVALE"] == DBNull.Value ? "" : Convert.ToString(item["CONTRAVALE"]),
                    INICIO = (item["INICIO"] != DBNull.Value ? Convert.ToDateTime(item["INICIO"]) : new DateTime()),
                    FIN = (item["FIN"] != DBNull.Value ? Convert.ToDateTime(item["FIN"]) : new DateTime()),
                }).ToList();


                if (distri.Count > 0)
                {

                    BD.CrearComando("applog", tipoComando.storedProcedure);
                    // The log uses the six-digit code rather than numdis with its suffix or the
                    // local number.
                    BD.AsignarParametro("@numdis", codigoDistribuidor);
                    BD.AsignarParametro("@Evento", "ENTRADA A COMPRAS");
                    BD.EjecutarComando();

                }


                return distri;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                BD.Desconectar();
            }
        }

        /// <summary>
        /// param is the six-digit distributor code followed by the client number. For example,
        /// "2051230042" gives codigoDistribuidor 205123, zona 2, numeroLocal 5123 and NUMCTE 42. At least seven
        /// characters are needed, or the parsing throws.
        /// </summary>
        public List<DETCLIDIS> DetalleCliente(string param)
        {

            BaseDatos BD = new BaseDatos();
            List<DETCLIDIS> distri = new List<DETCLIDIS>();

            try
            {
                BD.Conectar();
                // The client number is parsed as decimal, so leading zeros in the suffix drop
                // away: "0042" becomes 42.
                int codigoDistribuidor = Convert.ToInt32(param.Substring(0, 6));
                decimal numeroCliente = Convert.ToDecimal(param.Substring(6));
                int zona = Convert.ToInt32(param.Substring(0, 1));
                // Unlike the switches above, the local number is found for any leading digit by
                // subtracting zona times 100000. A leading 4 on 412345 gives 12345.
                int inicioZona = 100000 * zona;
                int numeroLocal = codigoDistribuidor - inicioZona;
                // The procedure receives the local number, the client number and the zone as
                // separate parameters.
                BD.CrearComando("seldaraweb.dbo.detallecliente", tipoComando.storedProcedure);
                BD.AsignarParametro("@NUMDIS", numeroLocal);
                BD.AsignarParametro("@NUMCTE", numeroCliente);
                BD.AsignarParametro("@zona", zona);
                // NUM_TARJETA is read as Int64 and STATUS as Int32, each defaulting to 0 when
                // NULL. The city, neighbourhood and state names come from the nombreciu, NOMBRECOL
                // and NOMBREEDO columns.
                distri = BD.EjecutarConsultaTabla().AsEnumerable().Select(item => new DETCLIDIS
                {
                    NUMCTE = item["NUMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NUMCTE"]),
                    NOMCTE = item["NOMCTE"] == DBNull.Value ? "" : Convert.ToString(item["NOMCTE"]),
                    DIRCTE = item["DIRCTE"] == DBNull.Value ? "" : Convert.ToString(item["DIRCTE"]),
                    TELCTE = item["TELCTE"] == DBNull.Value ? "" : Convert.ToString(item["TELCTE"]),
                    SALCTE = item["SALCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["SALCTE"]),
                    ABOMIN = item["ABOMIN"] == DBNull.Value ? 0 : Convert.ToDecimal(item["ABOMIN"]),
                    NUMCARD = item["NUM_TARJETA"] == DBNull.Value ? 0 : Convert.ToInt64(item["NUM_TARJETA"]),
					STATUS =  item["STATUS"] == DBNull.Value ? 0 : Convert.ToInt32(item["STATUS"]),
                    CIUCTE = item["nombreciu"] == DBNull.Value ? "" : Convert.ToString(item["nombreciu"]),
                    COLCTE = item["NOMBRECOL"] == DBNull.Value ? "" : Convert.ToString(item["NOMBRECOL"]),
                    EDOCTE = item["NOMBREEDO"] == DBNull.Value ? "" : Convert.ToString(item["NOMBREEDO"]),
				}).ToList();



                // The log gets the six-digit code with its zone digit, not numeroLocal.
                if (distri.Count > 0)
                {

                    BD.CrearComando("applog", tipoComando.storedProcedure);
                    BD.AsignarParametro("@numdis", codigoDistribuidor);
                    BD.AsignarParametro("@Evento", "ENTRADA A DETALLE CLIENTE");
                    BD.EjecutarComando();

                }

                return distri;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                BD.Desconectar();
            }
        }


        /// <summary>
        /// Parses param exactly as the other DetalleCliente, but calls detalleclienteVal. It maps
        /// the distributor count and total balance columns instead of SALCTE and ABOMIN, which stay
        /// at their defaults.
        /// </summary>
        public List<DETCLIDIS> DetalleCliente(string param, bool Val)
        {

            BaseDatos BD = new BaseDatos();
            List<DETCLIDIS> distri = new List<DETCLIDIS>();

            try
            {
                BD.Conectar();
                int codigoDistribuidor = Convert.ToInt32(param.Substring(0, 6));
                decimal numeroCliente = Convert.ToDecimal(param.Substring(6));
                int zona = Convert.ToInt32(param.Substring(0, 1));
                int inicioZona = 100000 * zona;
                int numeroLocal = codigoDistribuidor - inicioZona;
                BD.CrearComando("seldaraweb.dbo.detalleclienteVal", tipoComando.storedProcedure);
                BD.AsignarParametro("@NUMDIS", numeroLocal);
                BD.AsignarParametro("@NUMCTE", numeroCliente);
                BD.AsignarParametro("@zona", zona);
                // numeroDistribs and SaldoTotal must be present in the procedure's result, or the
                // column lookup throws. NULL values become 0.
                distri = BD.EjecutarConsultaTabla().AsEnumerable().Select(item => new DETCLIDIS
                {
                    NUMCTE = item["NUMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NUMCTE"]),
                    NOMCTE = item["NOMCTE"] == DBNull.Value ? "" : Convert.ToString(item["NOMCTE"]),
                    DIRCTE = item["DIRCTE"] == DBNull.Value ? "" : Convert.ToString(item["DIRCTE"]),
                    TELCTE = item["TELCTE"] == DBNull.Value ? "" : Convert.ToString(item["TELCTE"]),
                    NUMCARD = item["NUM_TARJETA"] == DBNull.Value ? 0 : Convert.ToInt64(item["NUM_TARJETA"]),
                    STATUS = item["STATUS"] == DBNull.Value ? 0 : Convert.ToInt32(item["STATUS"]),
                    CIUCTE = item["nombreciu"] == DBNull.Value ? "" : Convert.ToString(item["nombreciu"]),
                    COLCTE = item["NOMBRECOL"] == DBNull.Value ? "" : Convert.ToString(item["NOMBRECOL"]),
                    EDOCTE = item["NOMBREEDO"] == DBNull.Value ? "" : Convert.ToString(item["NOMBREEDO"]),
                    NumeroDistribs = item["numeroDistribs"] == DBNull.Value ? 0 : Convert.ToInt32(item["numeroDistribs"]),
                    SaldoTotalDistribs = item["SaldoTotal"] == DBNull.Value ? 0 : Convert.ToDecimal(item["SaldoTotal"])
                }).ToList();



                if (distri.Count > 0)
                {

                    // Logs the six-digit code with the vale-digital detail event, only when the
                    // client was found.
                    BD.CrearComando("applog", tipoComando.storedProcedure);
                    BD.AsignarParametro("@numdis", codigoDistribuidor);
                    BD.AsignarParametro("@Evento", "ENTRADA A DETALLE CLIENTE VALE DIGITAL");
                    BD.EjecutarComando();

                }

                return distri;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                BD.Desconectar();
            }
        }


    }
}

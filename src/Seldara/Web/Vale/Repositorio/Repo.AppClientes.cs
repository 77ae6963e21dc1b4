/*
 * Turns stored-procedure results for the customer app into model objects, with one public method
 * per procedure. Every method creates its own BaseDatos and calls Conectar, then CrearComando for
 * a stored procedure, then AsignarParametro, then executes the command, and calls Desconectar in a
 * finally block, so no connection or state is shared between calls. Row values are read by column
 * name, and each DBNull becomes a default: an empty string, 0, false or DateTime.MinValue. Failure
 * handling differs by method: some rethrow, some return null or 0, and Clapp_REG returns an object
 * carrying the message, so check the specific method before relying on its result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using Seldara.Web.Api.Models;
using Seldara.Web.Api.Datos;
using Newtonsoft.Json;

namespace Seldara.Web.Vale.Repositorio
{
    public partial class Repo
    {
        /// <summary>
        /// Runs contadormsg for one numdis and returns one NTFLST per returned row, each holding
        /// only NUEVOS, with a NULL count read as 0. No rows give an empty list, not null. If the
        /// column arrives as a decimal, Convert.ToInt32 rounds half to even, so 2.5 gives 2 and 3.5
        /// gives 4.
        /// </summary>
        public List<NTFLST> contadormsg(int numdis)
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                bd.Conectar();

                bd.CrearComando("contadormsg", tipoComando.storedProcedure);

                bd.AsignarParametro("@numdis", numdis);

                var tabla = bd.EjecutarConsultaTabla();

                // Select is deferred, so the per-row conversions run only when ToList enumerates
                // below. That enumeration sits inside the try, so a missing column or a failed
                // conversion reaches this method's catch, and Desconectar still runs.
                var Lista = tabla
                .AsEnumerable()
                .Select(item => new NTFLST
                {
                    NUEVOS = ((item["NUEVOS"] == DBNull.Value) ? 0 : Convert.ToInt32(item["NUEVOS"]))
                });

                return Lista.ToList();

            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, and the finally block disconnects
                // before the exception leaves the method.
                throw;
            }
            finally
            {
                // Runs on success, on a return from catch and on a rethrow, so every path through
                // the method disconnects once.
                bd.Desconectar();
            }
        }
        /// <summary>
        /// Lists the rows from CARGADIFUSIONES for a numdis and lets errors propagate as
        /// contadormsg does. FECHA is carried as text. If that column is a date type,
        /// Convert.ToString formats it with the current culture, so callers receive whatever text
        /// that culture produces.
        /// </summary>
        public List<DIF> DIFUSIONES(int numdis)
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                bd.Conectar();

                bd.CrearComando("CARGADIFUSIONES", tipoComando.storedProcedure);

                bd.AsignarParametro("@numdis", numdis);

                var tabla = bd.EjecutarConsultaTabla();

                // Same deferred mapping as contadormsg: any NULL in FECHA, CLASE or MENSAJE
                // becomes an empty string, and the conversions execute inside ToList within the
                // try.
                var Lista = tabla
                .AsEnumerable()
                .Select(item => new DIF
                {
                    FECHA = ((item["FECHA"] == DBNull.Value) ? "" : Convert.ToString(item["FECHA"])),
                    CLASE = ((item["CLASE"] == DBNull.Value) ? "" : Convert.ToString(item["CLASE"])),
                    MENSAJE = ((item["MENSAJE"] == DBNull.Value) ? "" : Convert.ToString(item["MENSAJE"])),
                }) ;

                return Lista.ToList();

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
        /// Looks up the account for an email through loginClapp and returns the mapped rows. Unlike
        /// Clapp_Cliente, it reads neither NUMCTE nor ZONA, so those properties keep their defaults
        /// here. A match yields rows, no match yields an empty list, and any exception yields null.
        /// </summary>
        public List<CLAPP_USUARIO> loginClie(string email)
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                bd.Conectar();

                bd.CrearComando("loginClapp", tipoComando.storedProcedure);

                bd.AsignarParametro("@email", email);

                var tabla = bd.EjecutarConsultaTabla();

                // The CUPON column lands in CUPONREG. ATYCCLIE goes through Convert.ToBoolean, so
                // a numeric 1 gives true and 0 gives false, and a string value must read True or
                // False in any case.
                var Lists = tabla
                .AsEnumerable()
                .Select(item => new CLAPP_USUARIO
                {
                    NUM_TARJETA = (item["NUM_TARJETA"] == DBNull.Value) ? "" : Convert.ToString(item["NUM_TARJETA"]),
                    PSWCLIE = (item["PSWCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["PSWCLIE"]),
                    APMCLIE = (item["APMCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["APMCLIE"]),
                    APPCLIE = (item["APPCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["APPCLIE"]),
                    ATYCCLIE = (item["ATYCCLIE"] == DBNull.Value) ? false : Convert.ToBoolean(item["ATYCCLIE"]),
                    CELCLIE = (item["CELCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["CELCLIE"]),
                    CPCLIE = (item["CPCLIE"] == DBNull.Value) ? 0 : Convert.ToInt32(item["CPCLIE"]),
                    DIRCLIE = (item["DIRCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["DIRCLIE"]),
                    EDAD = (item["EDAD"] == DBNull.Value) ? 0 : Convert.ToInt32(item["EDAD"]),
                    EMAILCLIE = (item["EMAILCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["EMAILCLIE"]),
                    FECNACCLIE = (item["FECNACCLIE"] == DBNull.Value) ? DateTime.MinValue : Convert.ToDateTime(item["FECNACCLIE"]),
                    NOMCLIE = (item["NOMCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["NOMCLIE"]),
                    SEXO = (item["SEXO"] == DBNull.Value) ? "" : Convert.ToString(item["SEXO"]),
                    TOKEN_FB = (item["TOKEN_FB"] == DBNull.Value) ? "" : Convert.ToString(item["TOKEN_FB"]),
                    CUPONREG= (item["CUPON"] == DBNull.Value) ? 0 : Convert.ToDecimal(item["CUPON"])
                });

                return Lists.ToList();
            }
            catch (Exception)
            {
                // Null here covers every failure, from connecting through mapping, so callers must
                // treat null differently from an empty list.
                return null;
            }
            finally
            {
                bd.Desconectar();
            }
        }

        /// <summary>
        /// Has the same email lookup shape as loginClie, but calls clappClieInfo and additionally
        /// maps NUMCTE and ZONA. It returns null on any failure and an empty list when nothing
        /// matches.
        /// </summary>
        public List<CLAPP_USUARIO> Clapp_Cliente(string email)
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                bd.Conectar();

                bd.CrearComando("clappClieInfo", tipoComando.storedProcedure);

                bd.AsignarParametro("@email", email);

                var tabla = bd.EjecutarConsultaTabla();

                // Every column named here must exist in the result set. The DataRow indexer throws
                // on an unknown name, and the catch turns that into null for the whole call.
                var Lists = tabla
                .AsEnumerable()
                .Select(item => new CLAPP_USUARIO
                {
                    NUMCTE = (item["NUMCTE"] == DBNull.Value) ? 0 : Convert.ToDecimal(item["NUMCTE"]),
                    NUM_TARJETA = (item["NUM_TARJETA"] == DBNull.Value) ? "" : Convert.ToString(item["NUM_TARJETA"]),
                    PSWCLIE = (item["PSWCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["PSWCLIE"]),
                    APMCLIE = (item["APMCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["APMCLIE"]),
                    APPCLIE = (item["APPCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["APPCLIE"]),
                    ATYCCLIE = (item["ATYCCLIE"] == DBNull.Value) ? false : Convert.ToBoolean(item["ATYCCLIE"]),
                    CELCLIE = (item["CELCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["CELCLIE"]),
                    CPCLIE = (item["CPCLIE"] == DBNull.Value) ? 0 : Convert.ToInt32(item["CPCLIE"]),
                    DIRCLIE = (item["DIRCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["DIRCLIE"]),
                    EDAD = (item["EDAD"] == DBNull.Value) ? 0 : Convert.ToInt32(item["EDAD"]),
                    EMAILCLIE = (item["EMAILCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["EMAILCLIE"]),
                    FECNACCLIE = (item["FECNACCLIE"] == DBNull.Value) ? DateTime.MinValue : Convert.ToDateTime(item["FECNACCLIE"]),
                    NOMCLIE = (item["NOMCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["NOMCLIE"]),
                    SEXO = (item["SEXO"] == DBNull.Value) ? "" : Convert.ToString(item["SEXO"]),
                    TOKEN_FB = (item["TOKEN_FB"] == DBNull.Value) ? "" : Convert.ToString(item["TOKEN_FB"]),
                    CUPONREG = (item["CUPON"] == DBNull.Value) ? 0 : Convert.ToDecimal(item["CUPON"]),
                    ZONA = (item["ZONA"] == DBNull.Value) ? 0 : Convert.ToInt32(item["ZONA"])
                });

                return Lists.ToList();
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                bd.Desconectar();
            }
        }

        /// <summary>
        /// Returns null when the card has no row; a failed step, or SingleOrDefault on more than
        /// one row, throws to the caller.
        /// </summary>
        public CLAPP_SALDOS Clapp_Saldos(decimal id)
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                bd.Conectar();

                bd.CrearComando("CLAPP_saldostarjeta", tipoComando.storedProcedure);

                // The card number is sent through the explicit decimal-to-SqlDecimal conversion,
                // as the other customer and card lookups in this class do.
                bd.AsignarParametro("@num_tarjeta", (SqlDecimal)id);

                var tabla = bd.EjecutarConsultaTabla();

                // The certificado_regalo and nota_credito columns feed CERT and NOTCR. A NULL NIP
                // becomes String.Empty, the same value as the "" literal used elsewhere.
                var Lists = tabla
                .AsEnumerable()
                .Select(item => new CLAPP_SALDOS
                {
                    NUM_TARJETA = (item["NUM_TARJETA"] == DBNull.Value) ? "" : Convert.ToString(item["NUM_TARJETA"]),
                    BILLETERA = (item["BILLETERA"] == DBNull.Value) ? 0 : Convert.ToDecimal(item["BILLETERA"]),
                    CERT = (item["certificado_regalo"] == DBNull.Value) ? 0 : Convert.ToDecimal(item["certificado_regalo"]),
                    NOTCR = (item["nota_credito"] == DBNull.Value) ? 0 : Convert.ToDecimal(item["nota_credito"]),
                    NUMCTE = (item["NUMCTE"] == DBNull.Value) ? 0 : Convert.ToDecimal(item["NUMCTE"]),
                    NIP = (item["NIP"] == DBNull.Value) ? String.Empty : Convert.ToString(item["NIP"])
                });

                // More than one row for the card throws inside SingleOrDefault; zero rows give null.
                return Lists.SingleOrDefault();
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                bd.Desconectar();
            }
        }

        /// <summary>
        /// Returns the Voldemort rows from CLAPP_Vales for a customer number, and any exception
        /// gives null. NULL dates become DateTime.MinValue, so a NULL FECVEN reads as the earliest
        /// possible date in any later comparison.
        /// </summary>
        public List<Voldemort> Clapp_Vales(decimal id)
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                bd.Conectar();

                bd.CrearComando("CLAPP_Vales", tipoComando.storedProcedure);

                // The argument named id is bound to @numcte, so it must be a customer number here,
                // not a card number.
                bd.AsignarParametro("@numcte", (SqlDecimal)id);

                var tabla = bd.EjecutarConsultaTabla();

                // The result column SALDO is mapped to DISPONIBLE, and the remaining columns keep
                // their own names.
                var Lists = tabla
                .AsEnumerable()
                .Select(item => new Voldemort
                {
                    FECHA = (item["FECHA"] == DBNull.Value) ? DateTime.MinValue : Convert.ToDateTime(item["FECHA"]),
                    FECVEN = (item["FECVEN"] == DBNull.Value) ? DateTime.MinValue : Convert.ToDateTime(item["FECVEN"]),
                    ESTATUS = (item["ESTATUS"] == DBNull.Value) ? 0 : Convert.ToInt32(item["ESTATUS"]),
                    MONTO = (item["MONTO"] == DBNull.Value) ? 0 : Convert.ToDecimal(item["MONTO"]),
                    NUMCTE = (item["NUMCTE"] == DBNull.Value) ? 0 : Convert.ToDecimal(item["NUMCTE"]),
                    NUMDIS = (item["NUMDIS"] == DBNull.Value) ? 0 : Convert.ToInt32(item["NUMDIS"]),
                    NUMVALE = (item["NUMVALE"] == DBNull.Value) ? 0 : Convert.ToInt32(item["NUMVALE"]),
                    ZONA = (item["ZONA"] == DBNull.Value) ? 0 : Convert.ToInt32(item["ZONA"]),
                    DISPONIBLE = (item["SALDO"] == DBNull.Value) ? 0 : Convert.ToDecimal(item["SALDO"])
                });

                return Lists.ToList();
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

        /// <summary>
        /// Reads purchase lines for a customer from CLAPP_Compras_Actualizacion. DESC_COLOR maps to
        /// DESCOLOR and FechaCorte maps to FECHACORTE. On failure, the exception message is written
        /// to standard output and the method returns null.
        /// </summary>
        public List<CLAPP_COMPRAS> Clapp_Compras(decimal id)
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                bd.Conectar();

                bd.CrearComando("CLAPP_Compras_Actualizacion", tipoComando.storedProcedure);

                bd.AsignarParametro("@numcte", (SqlDecimal)id);
                // Every call sends zone 1, and this method takes no zone argument, so a caller
                // cannot ask for another zone.
                bd.AsignarParametro("@zona", 1);

                var tabla = bd.EjecutarConsultaTabla();

                var Lists = tabla
                .AsEnumerable()
                .Select(item => new CLAPP_COMPRAS
                {
                    ALMACEN = (item["ALMACEN"] == DBNull.Value) ? "" : Convert.ToString(item["ALMACEN"]),
                    SGTO = (item["SGTO"] == DBNull.Value) ? "" : Convert.ToString(item["SGTO"]),
                    BARCODE = (item["BARCODE"] == DBNull.Value) ? "" : Convert.ToString(item["BARCODE"]),
                    CODIGO = (item["CODIGO"] == DBNull.Value) ? 0 : Convert.ToDecimal(item["CODIGO"]),
                    DESCRIPCION = (item["DESCRIPCION"] == DBNull.Value) ? "" : Convert.ToString(item["DESCRIPCION"]),
                    FECVTA = (item["FECVTA"] == DBNull.Value) ? DateTime.MinValue : Convert.ToDateTime(item["FECVTA"]),
                    IMPORTE = (item["IMPORTE"] == DBNull.Value) ? 0 : Convert.ToDecimal(item["IMPORTE"]),
                    CANTIDAD = (item["CANTIDAD"] == DBNull.Value) ? 0 : Convert.ToInt32(item["CANTIDAD"]),
                    ARTIMPORTE = (item["ARTIMPORTE"] == DBNull.Value) ? 0 : Convert.ToDecimal(item["ARTIMPORTE"]),
                    BLINDAJE = (item["BLINDAJE"] == DBNull.Value) ? 0 : Convert.ToDecimal(item["BLINDAJE"]),
                    NUMCAJ = (item["NUMCAJ"] == DBNull.Value) ? 0 : Convert.ToInt32(item["NUMCAJ"]),
                    NUMVALE = (item["NUMVALE"] == DBNull.Value) ? 0 : Convert.ToInt32(item["NUMVALE"]),
                    NUM_DIS = (item["NUM_DIS"] == DBNull.Value) ? 0 : Convert.ToInt32(item["NUM_DIS"]),
                    DESCOLOR = (item["DESC_COLOR"] == DBNull.Value) ? "" : Convert.ToString(item["DESC_COLOR"]),
                    DESMARCA = (item["DESMARCA"] == DBNull.Value) ? "" : Convert.ToString(item["DESMARCA"]),
                    ESTILO = (item["ESTILO"] == DBNull.Value) ? "" : Convert.ToString(item["ESTILO"]),
                    FECHACORTE = (item["FechaCorte"] == DBNull.Value) ? DateTime.MinValue : Convert.ToDateTime(item["FechaCorte"])
                });

                return Lists.ToList();
            }
            catch (Exception ex)
            {
                // Only the message is written, not the stack trace or any inner exception, and the
                // caller sees just null.
                Console.WriteLine("ERROR: " + ex.Message);
                return null;
            }
            finally
            {
                bd.Desconectar();
            }
        }

        /// <summary>
        /// Returns payment rows with DESTIP, IMPORTE and BARCODE for a customer, logging the error
        /// and returning null on any failure.
        /// </summary>
        public List<CLAPP_COMPRAS_D_PAGOS> Clapp_Compras_d_pagos(decimal id)
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                bd.Conectar();

                bd.CrearComando("CLAPP_Compras_d_pagos", tipoComando.storedProcedure);

                // The parameter is spelled @num_cte here rather than @numcte, and it has to match
                // this procedure's own declaration.
                bd.AsignarParametro("@num_cte", (SqlDecimal)id);

                var tabla = bd.EjecutarConsultaTabla();

                var Lists = tabla
                .AsEnumerable()
                .Select(item => new CLAPP_COMPRAS_D_PAGOS
                {
                    DESTIP = (item["DESTIP"] == DBNull.Value) ? "" : Convert.ToString(item["DESTIP"]),
                    IMPORTE = (item["IMPORTE"] == DBNull.Value) ? 0 : Convert.ToDecimal(item["IMPORTE"]),
                    BARCODE = (item["BARCODE"] == DBNull.Value) ? "" : Convert.ToString(item["BARCODE"])
                });

                return Lists.ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.Message);
                return null;
            }
            finally
            {
                bd.Desconectar();
            }
        }

        /// <summary>
        /// Maps each row of a customer's notifications to a Notificacion from the lowercase titulo
        /// and cuerpo columns. On failure it logs the message to standard output and returns null.
        /// </summary>
        public List<Notificacion> get_Notificaciones_usuario(decimal numcte)
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                bd.Conectar();

                bd.CrearComando("CLAPP_getNotificaciones_usuario", tipoComando.storedProcedure);

                bd.AsignarParametro("@numcte", (SqlDecimal)numcte);

                var tabla = bd.EjecutarConsultaTabla();

                var Lists = tabla
                .AsEnumerable()
                .Select(item => new Notificacion
                {
                    Titulo = (item["titulo"] == DBNull.Value) ? "" : Convert.ToString(item["titulo"]),
                    Cuerpo = (item["cuerpo"] == DBNull.Value) ? "" : Convert.ToString(item["cuerpo"])
                });

                return Lists.ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.Message);
                return null;
            }
            finally
            {
                bd.Desconectar();
            }
        }
        /// <summary>
        /// Runs CLAPP_Notificaciones_vistas for a customer and returns nothing. Any exception ends
        /// in a plain return, so the caller gets no signal of success or failure, and finally still
        /// disconnects.
        /// </summary>
        public void UpdateNotificacionesVistas(decimal numcte)
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                bd.Conectar();

                bd.CrearComando("CLAPP_Notificaciones_vistas", tipoComando.storedProcedure);

                bd.AsignarParametro("@numcte", (SqlDecimal)numcte);

                // The scalar result is discarded, so only the procedure's own effect matters here.
                bd.EjecutarEscalar();
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                bd.Desconectar();
            }
        }
        /// <summary>
        /// Returns the int that EjecutarEscalar yields for CLAPP_NotificacionesNoVistas. On any
        /// exception it returns 0, the same value a customer with nothing pending would get, so a
        /// caller cannot tell those two cases apart.
        /// </summary>
        public int VerficiarNotificacionesNoVistas(decimal numcte)
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                bd.Conectar();

                bd.CrearComando("CLAPP_NotificacionesNoVistas", tipoComando.storedProcedure);

                bd.AsignarParametro("@numcte", (SqlDecimal)numcte);

                // The return value is computed first, then the finally block disconnects, and only
                // then does the method return it.
                return bd.EjecutarEscalar();
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                bd.Desconectar();
            }
        }

        /// <summary>
        /// Resolves a card number to the holder's NOMCTE, stored in SECRETNAME, plus NUMCTE and
        /// ZONA, through CLAPP_NOMBRECARD. NUM_TARJETA comes from the argument rather than the
        /// result. decimal.ToString keeps the value's scale, so 1234m gives "1234" but 1234.0m
        /// gives "1234.0".
        /// </summary>
        public CLAPP_USUARIO Clapp_CARDNAME(decimal id)
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                bd.Conectar();

                bd.CrearComando("CLAPP_NOMBRECARD", tipoComando.storedProcedure);

                bd.AsignarParametro("@num_tarjeta", (SqlDecimal)id);

                var tabla = bd.EjecutarConsultaTabla();

                var Lists = tabla
                .AsEnumerable()
                .Select(item => new CLAPP_USUARIO
                {
                    NUM_TARJETA = id.ToString(),
                    SECRETNAME = item["NOMCTE"] == DBNull.Value ? "" : Convert.ToString(item["NOMCTE"]),
                    NUMCTE = item["NUMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NUMCTE"]),
                    ZONA = item["ZONA"] == DBNull.Value ? 0 : Convert.ToInt32(item["ZONA"])
                });

                // Zero rows give null. More than one row makes SingleOrDefault throw, and the
                // catch also turns that into null, so null means no card, a duplicate row or any
                // other failure.
                return Lists.SingleOrDefault();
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

        /// <summary>
        /// Registers an app user through CLAPP_regClappUser with a customer number, card number,
        /// email and zone, and maps the single returned row, including the procedure's own ERROR
        /// and DESCERROR values. The zone is read from a lowercase zona column. DataRow lookup
        /// ignores case when only one column matches, so it resolves the same way ZONA does
        /// elsewhere.
        /// </summary>
        public CLAPP_USUARIO Clapp_REG(decimal numcte, decimal id, String email,int zona)
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                bd.Conectar();

                bd.CrearComando("CLAPP_regClappUser", tipoComando.storedProcedure);

                // Both numeric keys go through the explicit SqlDecimal conversion, while email and
                // zona are passed as they are.
                bd.AsignarParametro("@numcte",(SqlDecimal) numcte);
                bd.AsignarParametro("@num_tarjeta", (SqlDecimal)id);
                bd.AsignarParametro("@email", email);
                bd.AsignarParametro("@zona", zona);

                var tabla = bd.EjecutarConsultaTabla();

                var Lists = tabla
                .AsEnumerable()
                .Select(item => new CLAPP_USUARIO
                {
                    NUMCTE = item["NUMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NUMCTE"]),
                    NUM_TARJETA = (item["NUM_TARJETA"] == DBNull.Value) ? "" : Convert.ToString(item["NUM_TARJETA"]),
                    PSWCLIE = (item["PSWCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["PSWCLIE"]),
                    APMCLIE = (item["APMCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["APMCLIE"]),
                    APPCLIE = (item["APPCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["APPCLIE"]),
                    ATYCCLIE = (item["ATYCCLIE"] == DBNull.Value) ? false : Convert.ToBoolean(item["ATYCCLIE"]),
                    CELCLIE = (item["CELCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["CELCLIE"]),
                    CPCLIE = (item["CPCLIE"] == DBNull.Value) ? 0 : Convert.ToInt32(item["CPCLIE"]),
                    DIRCLIE = (item["DIRCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["DIRCLIE"]),
                    EDAD = (item["EDAD"] == DBNull.Value) ? 0 : Convert.ToInt32(item["EDAD"]),
                    EMAILCLIE = (item["EMAILCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["EMAILCLIE"]),
                    FECNACCLIE = (item["FECNACCLIE"] == DBNull.Value) ? DateTime.MinValue : Convert.ToDateTime(item["FECNACCLIE"]),
                    NOMCLIE = (item["NOMCLIE"] == DBNull.Value) ? "" : Convert.ToString(item["NOMCLIE"]),
                    SEXO = (item["SEXO"] == DBNull.Value) ? "" : Convert.ToString(item["SEXO"]),
                    TOKEN_FB = (item["TOKEN_FB"] == DBNull.Value) ? "" : Convert.ToString(item["TOKEN_FB"]),
                    ERROR = (item["ERROR"] == DBNull.Value) ? 0 : Convert.ToInt32(item["ERROR"]),
                    DESCERROR = (item["DESCERROR"] == DBNull.Value) ? "" : Convert.ToString(item["DESCERROR"]),
                    ZONA = (item["zona"] == DBNull.Value) ? 0 : Convert.ToInt32(item["zona"]),
                    SECRETNAME = (item["SECRETNAME"] == DBNull.Value) ? "" : Convert.ToString(item["SECRETNAME"]),
                    CUPONREG = (item["CUPON"] == DBNull.Value) ? 0 : Convert.ToDecimal(item["CUPON"])
                });

                // No row gives null, and more than one row throws into the catch below.
                return Lists.SingleOrDefault();
            }
            catch (Exception ex)
            {
                // Any exception still yields an object, not null. Only DESCERROR is set, to the
                // exception message, and every other property keeps its default, so callers read
                // DESCERROR for both procedure-reported and runtime errors.
                return new CLAPP_USUARIO
                {
                    DESCERROR = ex.Message
                };
            }
            finally
            {
                bd.Desconectar();
            }
        }

        public List<CLAPP_CAMP> Clapp_Campos(string id)
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                bd.Conectar();

                bd.CrearComando("CLAPP_getDistinctEstrucApp", tipoComando.storedProcedure);

                bd.AsignarParametro("@campo", id);

                var tabla = bd.EjecutarConsultaTabla();

                var Lists = tabla
                .AsEnumerable()
                .Select(item => new CLAPP_CAMP
                {
                    Campo = (item["Campo"] == DBNull.Value) ? string.Empty : Convert.ToString(item["campo"])
                });

                return Lists.ToList();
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

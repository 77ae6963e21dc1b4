/*
 * Reads and edits the rows of AUDITORIA's GRUPOS_CAT_CALIFICACIONES (groups) and CAT_CALIFICACION
 * (entries that belong to a group), and also serves lookups for app videos, DISAPP limits,
 * APARADOR data, CLAPP NIPs and CLAPP tokens. Each method creates its own BaseDatos, opens it,
 * builds one command at a time (SQL text or a stored procedure name), binds parameters, runs it
 * and closes the connection in finally, so no connection state is shared between calls. Methods
 * that return models map each DataRow and turn DBNull into 0, an empty string or a default date or
 * time, and they rethrow exceptions. Methods that return string report "OK", a short error tag or
 * the exception text instead, and only updateGrupos wraps its steps in a transaction.
 */
using Seldara.Web.Api.Datos;
using Seldara.Web.Api.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Seldara.Web.Vale.Repositorio
{
    public partial class Repo
    {
        /// <summary>
        /// Lists only the active groups (ESTATUS = 1), so groups soft-deleted by removeGrupos drop
        /// out of this list while their rows stay in the table.
        /// </summary>
        public List<TOTAL_GRUPOS_AUDITORIA> totalGrupos()
        {
            BaseDatos objConn = new BaseDatos(); // New database object.
            try
            {
                objConn.Conectar(); // Database is opened.
                string strQuery = "SELECT ID_GRUPO_CALIFICACION, GRUPO, DESCRIPCION FROM AUDITORIA.DBO.GRUPOS_CAT_CALIFICACIONES WHERE ESTATUS = 1";
                objConn.CrearComando(strQuery, tipoComando.query); // Creating the command and type of command.
                // ToList() runs the projection inside the try, before finally disconnects. Each
                // value goes through ToString() before Convert.ToInt32, and the DBNull test has to
                // come first because DBNull's text is empty and would make the parse throw
                // FormatException.
                return objConn.EjecutarConsultaTabla().AsEnumerable().Select(item => new TOTAL_GRUPOS_AUDITORIA
                {
                    ID_GRUPO_CALIFICACION = item["ID_GRUPO_CALIFICACION"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_GRUPO_CALIFICACION"].ToString()),
                    GRUPO = item["GRUPO"] == DBNull.Value ? String.Empty : item["GRUPO"].ToString(),
                    DESCRIPCION = item["DESCRIPCION"] == DBNull.Value ? String.Empty : item["DESCRIPCION"].ToString()
                }).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs after the list is built or after the rethrow, so the connection is closed
                // on every exit path.
                objConn.Desconectar(); // Database is closed.
            }
        }

        /// <summary>
        /// Returns the active entries of one group. Only cc.ESTATUS is filtered and the join just
        /// requires the group row to exist, so entries of a group soft-deleted by removeGrupos are
        /// still returned when that group id is asked for. An unknown id yields an empty list, not
        /// null.
        /// </summary>
        public List<CALIFICACION_POR_RUBROS_AUDITORIA> calificacionPorGrupo(int id)
        {
            BaseDatos objConn = new BaseDatos(); // New database object.
            try
            {
                objConn.Conectar(); // Database is opened.
                string strQuery = "select ID_CAT_CALIFICACION,CALIFICACION, cc.ID_GRUPO_CALIFICACION from AUDITORIA.dbo.CAT_CALIFICACION cc " +
                    "inner join AUDITORIA.dbo.GRUPOS_CAT_CALIFICACIONES gcc " +
                    "on gcc.ID_GRUPO_CALIFICACION = cc.ID_GRUPO_CALIFICACION " +
                    "where cc.ID_GRUPO_CALIFICACION = @ID_GRUPO_CALIFICACION" +
                    " and cc.ESTATUS = 1";
                objConn.CrearComando(strQuery, tipoComando.query); // Creating the command and type of command.
                // The id is bound as a parameter rather than concatenated into the SQL text.
                objConn.AsignarParametro("@ID_GRUPO_CALIFICACION", id);

                return objConn.EjecutarConsultaTabla().AsEnumerable().Select(item => new CALIFICACION_POR_RUBROS_AUDITORIA
                {
                    ID_CAT_CALIFICACION = item["ID_CAT_CALIFICACION"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_CAT_CALIFICACION"].ToString()),
                    ID_GRUPO = item["ID_GRUPO_CALIFICACION"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_GRUPO_CALIFICACION"].ToString()),
                    CALIFICACION = item["CALIFICACION"] == DBNull.Value ? String.Empty : item["CALIFICACION"].ToString()
                }).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                objConn.Desconectar(); // Database is closed.
            }
        }

        /// <summary>
        /// Changes a group's name and description inside one transaction and refuses a name already
        /// held by an active group. It returns "OK", "Error" or "Error 2" when the UPDATE reports
        /// 0, "Grupo existente" when the edit is refused, or the exception text.
        /// </summary>
        public string updateGrupos(GRUPO_EDIT_CALIFICACION gec)
        {
            BaseDatos objConn = new BaseDatos(); // New database object.
            try
            {
                objConn.Conectar(); // Database is opened.
                // The transaction is opened before the name check so the check and the update
                // share it. Each non-exception branch below confirms or cancels it before
                // returning.
                objConn.ComenzarTransaccion();

                // Looks for any active group that already uses the requested name, and that
                // includes the group being edited.
                string strQuery = "SELECT ID_GRUPO_CALIFICACION FROM AUDITORIA.DBO.GRUPOS_CAT_CALIFICACIONES WHERE GRUPO = @GRUPO AND ESTATUS = 1";
                objConn.CrearComando(strQuery, tipoComando.query); // Creating the command and type of command.
                objConn.AsignarParametro("@GRUPO", gec.GRUPO);

                // A result of 0 means no active group uses this name, so the rename is free, and
                // name and description are written together.
                if(objConn.EjecutarEscalar() == 0)
                {
                    string strQuery2 = "UPDATE AUDITORIA.DBO.GRUPOS_CAT_CALIFICACIONES SET GRUPO = @GRUPO, DESCRIPCION = @DESCRIPCION, " +
                        "USUARIO_MODIFICA = @USUARIO_MODIFICA, FECHA_MODIFICA = GETDATE() where ID_GRUPO_CALIFICACION = @ID_GRUPO_CALIFICACION";
                    objConn.CrearComando(strQuery2, tipoComando.query); // Creating the command and type of command.
                    objConn.AsignarParametro("@GRUPO", gec.GRUPO);
                    objConn.AsignarParametro("@DESCRIPCION", gec.DESCRIPCION);
                    objConn.AsignarParametro("@USUARIO_MODIFICA", gec.ID_USUARIO);
                    objConn.AsignarParametro("@ID_GRUPO_CALIFICACION", gec.ID_GRUPO_CALIFICACION);

                    // A non-zero result commits. A 0 result, for example a stale
                    // ID_GRUPO_CALIFICACION, rolls back and returns "Error".
                    if (objConn.EjecutarComando() != 0)
                    {
                        objConn.ConfirmarTransaccion();
                        return "OK";
                    }
                    else
                    {
                        objConn.CancelarTransaccion();
                        return "Error";
                    }
                } else
                {
                    // The name is in use, and this query finds out by whom. It matches the edited
                    // row when its stored description already equals the new one or when its name
                    // differs from the requested one. Example: group 5 is named A with description
                    // x. A request for A/y finds no match and leads to a description-only update.
                    // A request for A/x matches and is refused. A request for B while B names
                    // group 7 matches, because A <> B, and is refused.
                    string strQuery3 = "SELECT ID_GRUPO_CALIFICACION FROM AUDITORIA.DBO.GRUPOS_CAT_CALIFICACIONES WHERE ID_GRUPO_CALIFICACION = @ID_GRUPO_CALIFICACION AND (DESCRIPCION = @DESCRIPCION OR GRUPO <> @GRUPO)";
                    objConn.CrearComando(strQuery3, tipoComando.query); // Creating the command and type of command.
                    objConn.AsignarParametro("@ID_GRUPO_CALIFICACION", gec.ID_GRUPO_CALIFICACION);
                    objConn.AsignarParametro("@DESCRIPCION", gec.DESCRIPCION);
                    objConn.AsignarParametro("@GRUPO", gec.GRUPO);
                    if (objConn.EjecutarEscalar() == 0)
                    {
                        // The stored name already equals the requested one here, so only the
                        // description, user and time are written.
                        string strQuery4 = "UPDATE AUDITORIA.DBO.GRUPOS_CAT_CALIFICACIONES SET DESCRIPCION = @DESCRIPCION, " +
                        "USUARIO_MODIFICA = @USUARIO_MODIFICA, FECHA_MODIFICA = GETDATE() where ID_GRUPO_CALIFICACION = @ID_GRUPO_CALIFICACION";
                        objConn.CrearComando(strQuery4, tipoComando.query); // Creating the command and type of command.
                        objConn.AsignarParametro("@DESCRIPCION", gec.DESCRIPCION);
                        objConn.AsignarParametro("@USUARIO_MODIFICA", gec.ID_USUARIO);
                        objConn.AsignarParametro("@ID_GRUPO_CALIFICACION", gec.ID_GRUPO_CALIFICACION);

                        if (objConn.EjecutarComando() != 0)
                        {
                            objConn.ConfirmarTransaccion();
                            return "OK";
                        }
                        else
                        {
                            objConn.CancelarTransaccion();
                            return "Error 2";
                        }
                    } else
                    {
                        // Reached both when another group owns the name and when the edit would
                        // change nothing, so callers get the same "Grupo existente" for both.
                        objConn.CancelarTransaccion();
                        return "Grupo existente";
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown here. Their full text becomes the returned status
                // string, so callers must treat anything other than "OK" as a failure message.
                return ex.ToString();
            }
            finally
            {
                objConn.Desconectar(); // Database is closed.
            }
        }

        /// <summary>
        /// Soft-deletes a group by setting ESTATUS = 0 and stamping the user and the server time.
        /// Its entries in CAT_CALIFICACION are not touched, and no transaction is used.
        /// </summary>
        public string removeGrupos(int id, int usuario)
        {
            BaseDatos objConn = new BaseDatos(); // New database object.
            try
            {
                objConn.Conectar(); // Database is opened.

                string strQuery = "UPDATE AUDITORIA.DBO.GRUPOS_CAT_CALIFICACIONES SET ESTATUS = 0, USUARIO_MODIFICA = @USUARIO_MODIFICA, FECHA_MODIFICA = GETDATE() where ID_GRUPO_CALIFICACION = @ID_GRUPO_CALIFICACION";
                objConn.CrearComando(strQuery, tipoComando.query); // Creating the command and type of command.
                objConn.AsignarParametro("@ID_GRUPO_CALIFICACION", id);
                objConn.AsignarParametro("@USUARIO_MODIFICA", usuario);

                // The WHERE clause matches by id only, so removing a group that is already removed
                // still hits its row. An unknown id gives 0 and returns "Error".
                if (objConn.EjecutarComando() != 0)
                {

                    return "OK";
                }
                else
                {

                    return "Error";
                }

            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            finally
            {
                objConn.Desconectar(); // Database is closed.
            }
        }

        /// <summary>
        /// Adds an entry to a group unless an active entry with the same CALIFICACION text already
        /// exists in that same group, in which case it returns "EXISTE". The same text may still
        /// exist in other groups or as an inactive entry, because the check filters by group and
        /// ESTATUS = 1.
        /// </summary>
        public string NuevaCalificacion(NUEVA_CALIFICACION_AUDITORIA nc)
        {
            BaseDatos objConn = new BaseDatos(); // New database object.
            try
            {
                objConn.Conectar(); // Database is opened.
                string strQueryexiste = "SELECT ID_CAT_CALIFICACION FROM AUDITORIA.DBO.CAT_CALIFICACION WHERE CALIFICACION = @CALIFICACION AND ID_GRUPO_CALIFICACION = @ID_GRUPO_CALIFICACION AND ESTATUS = 1";
                objConn.CrearComando(strQueryexiste, tipoComando.query); // Creating the command and type of command.
                objConn.AsignarParametro("@CALIFICACION", nc.CALIFICACION);
                objConn.AsignarParametro("@ID_GRUPO_CALIFICACION", nc.ID_GRUPO);
                // A result of 0 means no active duplicate was found in this group, so the insert
                // goes ahead.
                if (objConn.EjecutarEscalar() == 0)
                {
                // New entries always start active, because ESTATUS is bound to 1, and FECHA_ALTA
                // comes from the server clock through GETDATE() rather than from the caller.
                string strQuery = "INSERT INTO AUDITORIA.DBO.CAT_CALIFICACION " +
                    "(ID_GRUPO_CALIFICACION, FECHA_ALTA, USUARIO_ALTA, CALIFICACION, VALOR, ESTATUS) " +
                    "VALUES(@ID_GRUPO_CALIFICACION, GETDATE(), @USUARIO_ALTA, @CALIFICACION, @VALOR, @ESTATUS)";
                    objConn.CrearComando(strQuery, tipoComando.query); // Creating the command and type of command.
                    objConn.AsignarParametro("@ID_GRUPO_CALIFICACION", nc.ID_GRUPO);
                    objConn.AsignarParametro("@USUARIO_ALTA", nc.ID_USUARIO);
                    objConn.AsignarParametro("@CALIFICACION", nc.CALIFICACION);
                    objConn.AsignarParametro("@VALOR", nc.VALOR);
                    objConn.AsignarParametro("@ESTATUS", 1);

                    if (objConn.EjecutarComando() != 0)
                    {
                        return "OK";
                    }
                    else
                    {

                        return "Error";
                    }
                } else
                {
                    // The duplicate case returns before any insert, and the connection is still
                    // closed in finally.
                    return "EXISTE";
                }
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            finally
            {
                objConn.Desconectar(); // Database is closed.
            }
        }

        /// <summary>
        /// Loads one entry by id. There is no ESTATUS filter, so soft-deleted entries load too.
        /// FirstOrDefault gives null for an unknown id, so callers must check for null.
        /// </summary>
        public DATOS_CALIFICACION_AUDITORIA DatosCalificacion (int id)
        {
            BaseDatos objConn = new BaseDatos();
            try
            {
                objConn.Conectar();
                string strQuery = "SELECT CALIFICACION, ID_GRUPO_CALIFICACION, VALOR FROM AUDITORIA.DBO.CAT_CALIFICACION " +
                    "WHERE ID_CAT_CALIFICACION = @ID_CAT_CALIFICACION";
                objConn.CrearComando(strQuery, tipoComando.query);
                objConn.AsignarParametro("@ID_CAT_CALIFICACION", id);

                // VALOR is parsed as decimal through its text form, and NULL becomes 0.
                return objConn.EjecutarConsultaTabla().AsEnumerable().Select(item => new DATOS_CALIFICACION_AUDITORIA
                {
                    CALIFICACION = item["CALIFICACION"] == DBNull.Value ? String.Empty : item["CALIFICACION"].ToString(),
                    ID_GRUPO = item["ID_GRUPO_CALIFICACION"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_GRUPO_CALIFICACION"].ToString()),
                    VALOR = item["VALOR"] == DBNull.Value ? 0 : Convert.ToDecimal(item["VALOR"].ToString())
                }).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                objConn.Desconectar();
            }
        }

        /// <summary>
        /// Overwrites an entry's text, group and VALOR in one statement and stamps the change.
        /// Unlike NuevaCalificacion, it runs no existence query first. ESTATUS is not in the SET
        /// list, so an entry that was deleted stays deleted.
        /// </summary>
        public string updateCalificacion(EDITAR_CALIFICACION_AUDITORIA eca)
        {
            BaseDatos objConn = new BaseDatos(); // New database object.
            try
            {
                objConn.Conectar(); // Database is opened.

                string strQuery = "UPDATE AUDITORIA.DBO.CAT_CALIFICACION SET CALIFICACION = @CALIFICACION, ID_GRUPO_CALIFICACION = @ID_GRUPO_CALIFICACION, USUARIO_MODIFICA = @USUARIO_MODIFICA," +
                    " FECHA_MODIFICA = GETDATE(), VALOR = @VALOR WHERE ID_CAT_CALIFICACION = @ID_CAT_CALIFICACION";
                objConn.CrearComando(strQuery, tipoComando.query); // Creating the command and type of command.
                objConn.AsignarParametro("@CALIFICACION", eca.CALIFICACION);
                objConn.AsignarParametro("@ID_GRUPO_CALIFICACION", eca.ID_GRUPO_CALIFICACION);
                // The modifying user is taken from the model's USUARIO_ALTA field.
                objConn.AsignarParametro("@USUARIO_MODIFICA", eca.USUARIO_ALTA);
                objConn.AsignarParametro("@VALOR", eca.VALOR);
                objConn.AsignarParametro("@ID_CAT_CALIFICACION", eca.ID_CAT_CALIFICACION);

                // A non-zero result means the id was found and the row written. An unknown
                // ID_CAT_CALIFICACION gives 0 and returns "Error update".
                if (objConn.EjecutarComando() != 0)
                {

                    return "OK";
                }
                else
                {

                    return "Error update";
                }

            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            finally
            {
                objConn.Desconectar(); // Database is closed.
            }
        }

        /// <summary>
        /// Soft-deletes one entry by setting ESTATUS = 0 with the user and time of the change.
        /// Afterwards calificacionPorGrupo no longer lists it, but DatosCalificacion can still load
        /// it.
        /// </summary>
        public string DeleteCalificacion(int id, int usuario)
        {
            BaseDatos objConn = new BaseDatos(); // New database object.
            try
            {
                objConn.Conectar(); // Database is opened.

                string strQuery = "UPDATE AUDITORIA.DBO.CAT_CALIFICACION SET ESTATUS = 0, USUARIO_MODIFICA = @USUARIO_MODIFICA, FECHA_MODIFICA = GETDATE() WHERE ID_CAT_CALIFICACION = @ID_CAT_CALIFICACION";
                objConn.CrearComando(strQuery, tipoComando.query); // Creating the command and type of command.
                objConn.AsignarParametro("@ID_CAT_CALIFICACION", id);
                objConn.AsignarParametro("@USUARIO_MODIFICA", usuario);

                if (objConn.EjecutarComando() != 0)
                {
                    return "OK";
                }
                else
                {
                    return "Error";
                }

            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            finally
            {
                objConn.Desconectar(); // Database is closed.
            }
        }

        /// <summary>
        /// Lists APP_VIDEOS rows with title, description and URL. The table has no database prefix,
        /// so it resolves in the connection's default database, unlike the AUDITORIA queries above.
        /// SELECT * fetches every column, but only these three are mapped, and no status filter is
        /// applied.
        /// </summary>
        public List<APP_VIDEOS> videos()
        {
            BaseDatos objConn = new BaseDatos(); // New database object.
            try
            {
                objConn.Conectar(); // Database is opened.
                string strQuery = "SELECT * FROM APP_VIDEOS";
                objConn.CrearComando(strQuery, tipoComando.query); // Creating the command and type of command.
                return objConn.EjecutarConsultaTabla().AsEnumerable().Select(item => new APP_VIDEOS
                {
                    TITULO = item["TITULO"] == DBNull.Value ? String.Empty : item["TITULO"].ToString(),
                    DESCRIP = item["DESCRIP"] == DBNull.Value ? String.Empty : item["DESCRIP"].ToString(),
                    URL = item["URL"] == DBNull.Value ? String.Empty : item["URL"].ToString()
                }).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                objConn.Desconectar(); // Database is closed.
            }
        }

        /// <summary>
        /// Reads minimo, limite and step from DISAPP_GET_LIMITE_VALE. First() throws
        /// InvalidOperationException if the procedure returns no rows, and that exception reaches
        /// the caller through the rethrow. Any rows after the first are ignored.
        /// </summary>
        public DISAPP_LIMITES_VALE DISAPP_GET_LIMITE_VALE()
        {
            BaseDatos objConn = new BaseDatos(); // New database object.
            try
            {
                objConn.Conectar(); // Database is opened.
                // Because the command type is tipoComando.storedProcedure, this string is a
                // procedure name, not SQL text. No parameters are bound for it.
                string strQuery = "seldaraweb.dbo.DISAPP_GET_LIMITE_VALE";
                objConn.CrearComando(strQuery, tipoComando.storedProcedure); // Creating the command and type of command.
                // A NULL minimo, limite or step becomes 0, so a 0 here can stand for either a
                // stored zero or a missing value.
                return objConn.EjecutarConsultaTabla().AsEnumerable().Select(item => new DISAPP_LIMITES_VALE
                {
                    minimo = item["minimo"] == DBNull.Value ? 0 : Convert.ToDecimal(item["minimo"].ToString()),
                    limite = item["limite"] == DBNull.Value ? 0 : Convert.ToDecimal(item["limite"].ToString()),
                    step = item["step"] == DBNull.Value ? 0 : Convert.ToDecimal(item["step"].ToString())
                }).First();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                objConn.Desconectar(); // Database is closed.
            }
        }

        /// <summary>
        /// Lists the ALMACEN rows returned by APP_APARADOR_GET_ALMACENES. All six columns,
        /// including NUMALM and CPCOM, are kept as strings, so leading zeros in the returned text
        /// survive.
        /// </summary>
        public List<ALMACEN> APARADOR_GET_ALMACENES()
        {
            BaseDatos objConn = new BaseDatos(); // New database object.
            try
            {
                objConn.Conectar(); // Database is opened.
                string strQuery = "seldaraweb.dbo.APP_APARADOR_GET_ALMACENES";
                objConn.CrearComando(strQuery, tipoComando.storedProcedure); // Creating the command and type of command.
                return objConn.EjecutarConsultaTabla().AsEnumerable().Select(item => new ALMACEN
                {
                    NUMALM = item["NUMALM"] == DBNull.Value ? string.Empty : item["NUMALM"].ToString(),
                    RAZONCOM = item["RAZONCOM"] == DBNull.Value ? string.Empty : item["RAZONCOM"].ToString(),
                    DIRECCOM = item["DIRECCOM"] == DBNull.Value ? string.Empty : item["DIRECCOM"].ToString(),
                    COLONCOM = item["COLONCOM"] == DBNull.Value ? string.Empty : item["COLONCOM"].ToString(),
                    CPCOM = item["CPCOM"] == DBNull.Value ? string.Empty : item["CPCOM"].ToString(),
                    CIUDACOM = item["CIUDACOM"] == DBNull.Value ? string.Empty : item["CIUDACOM"].ToString()
                }).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                objConn.Desconectar(); // Database is closed.
            }
        }

        /// <summary>
        /// Lists APARADOR_VERSION rows from APP_APARADOR_GET_VERSIONES. NUMERO_CODIGO, ESTATUS,
        /// USUALTA and FECALTA are all parsed as Int32 from their text, so each must come back as
        /// whole-number text. Any other text makes Convert.ToInt32 throw FormatException, which is
        /// rethrown.
        /// </summary>
        public List<APARADOR_VERSION> APARADOR_GET_VERSIONES()
        {
            BaseDatos objConn = new BaseDatos(); // New database object.
            try
            {
                objConn.Conectar(); // Database is opened.
                string strQuery = "seldaraweb.dbo.APP_APARADOR_GET_VERSIONES";
                objConn.CrearComando(strQuery, tipoComando.storedProcedure); // Creating the command and type of command.
                return objConn.EjecutarConsultaTabla().AsEnumerable().Select(item => new APARADOR_VERSION
                {
                    PLATAFORMA = item["PLATAFORMA"] == DBNull.Value ? string.Empty : item["PLATAFORMA"].ToString(),
                    VERSION = item["VERSION"] == DBNull.Value ? string.Empty : item["VERSION"].ToString(),
                    NUMERO_CODIGO = item["NUMERO_CODIGO"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMERO_CODIGO"].ToString()),
                    ESTATUS = item["ESTATUS"] == DBNull.Value ? 0 : Convert.ToInt32(item["ESTATUS"].ToString()),
                    USUALTA = item["USUALTA"] == DBNull.Value ? 0 : Convert.ToInt32(item["USUALTA"].ToString()),
                    FECALTA = item["FECALTA"] == DBNull.Value ? 0 : Convert.ToInt32(item["FECALTA"].ToString())
                }).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                objConn.Desconectar(); // Database is closed.
            }
        }

        /// <summary>
        /// Sets the NIP on the CLAPP_USUARIO row that matches both the card number and the customer
        /// number. A card paired with another customer's number matches nothing and returns
        /// "Error". The table has no database prefix, so it resolves in the connection's default
        /// database.
        /// </summary>
        public string CLAPP_UPDATE_NIP(decimal num_tarjeta, decimal num_cte, string nip)
        {
            BaseDatos objConn = new BaseDatos(); // New database object.
            try
            {
                objConn.Conectar(); // Database is opened.
                string strQuery = @"update CLAPP_USUARIO set NIP = @NIP where NUM_TARJETA = @NUM_TARJETA and NUMCTE = @NUMCTE";
                objConn.CrearComando(strQuery, tipoComando.query); // Creating the command and type of command.
                objConn.AsignarParametro("@NUM_TARJETA", num_tarjeta);
                objConn.AsignarParametro("@NUMCTE", num_cte);
                objConn.AsignarParametro("@NIP", nip);

                // Only a 0 result counts as failure. Any other value, even if several rows share
                // the card and customer pair, is reported as "OK".
                if(objConn.EjecutarComando() != 0)
                {
                    return "OK";
                } else
                {
                    return "Error";
                }

                
            }
            catch (Exception ex)
            {
                 return ex.ToString();

            }
            finally
            {
                objConn.Desconectar(); // Database is closed.
            }
        }

        /// <summary>
        /// Asks CLAPP_GetActiveToken for the customer's token and maps only the first row returned.
        /// FirstOrDefault yields null when the procedure returns no row, so callers must handle
        /// null.
        /// </summary>
        public APIS_TOKEN CLAPP_GET_TOKEN (decimal NUMCTE)
        {
            BaseDatos objConn = new BaseDatos(); // New database object.
            try
            {
                objConn.Conectar(); // Database is opened.
                string strQuery = "seldaraweb.dbo.CLAPP_GetActiveToken";
                objConn.CrearComando(strQuery, tipoComando.storedProcedure); // Creating the command and type of command.
                objConn.AsignarParametro("@NUMCTE", NUMCTE);
                // The PLATAFORMA_COMSUME column feeds the PLATAFORMA_CONSUME property, and a
                // column name that is missing from the result makes the DataRow indexer throw
                // ArgumentException. A NULL date becomes new DateTime(), which is
                // DateTime.MinValue, and a NULL TIEMPO_RESTANTE becomes TimeSpan.Zero. Dates
                // round-trip through ToString() and Convert.ToDateTime in the current culture.
                // TIEMPO_RESTANTE text such as "01:30:00" parses to 1 hour 30 minutes.
                return objConn.EjecutarConsultaTabla().AsEnumerable().Select(item => new APIS_TOKEN
                {
                    FOL_TOKEN = item["FOL_TOKEN"] == DBNull.Value ? 0 : Convert.ToInt32(item["FOL_TOKEN"].ToString()),
                    NUMCTE = item["NUMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NUMCTE"].ToString()),
                    TOKEN = item["TOKEN"] == DBNull.Value ? String.Empty : item["TOKEN"].ToString(),
                    FECHA_CREACION = item["FECHA_CREACION"] == DBNull.Value ? new DateTime() : Convert.ToDateTime(item["FECHA_CREACION"].ToString()),
                    FECHA_EXPIRACION = item["FECHA_EXPIRACION"] == DBNull.Value ? new DateTime() : Convert.ToDateTime(item["FECHA_EXPIRACION"].ToString()),
                    ESTATUS = item["ESTATUS"] == DBNull.Value ? 0 : Convert.ToInt32(item["ESTATUS"].ToString()),
                    PLATAFORMA_CONSUME = item["PLATAFORMA_COMSUME"] == DBNull.Value ? string.Empty : item["PLATAFORMA_COMSUME"].ToString(),
                    LONGITUDE = item["LONGITUDE"] == DBNull.Value ? string.Empty : item["LONGITUDE"].ToString(),
                    LATITUDE = item["LATITUDE"] == DBNull.Value ? string.Empty : item["LATITUDE"].ToString(),
                    TIEMPO_RESTANTE = item["TIEMPO_RESTANTE"] == DBNull.Value ? new TimeSpan() : TimeSpan.Parse((item["TIEMPO_RESTANTE"].ToString()))
                }).FirstOrDefault();


            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                objConn.Desconectar(); // Database is closed.
            }
        }

        /// <summary>
        /// Calls CLAPP_CrearToken with the customer number, platform and coordinates. LONGITUDE and
        /// LATITUDE are passed and read back as strings, never as numbers.
        /// </summary>
        public APIS_TOKEN CLAPP_CREAR_TOKEN(decimal NUMCTE, string PLATAFORMA, string LONGITUDE, string LATITUDE)
        {
            BaseDatos objConn = new BaseDatos(); // New database object.
            try
            {
                objConn.Conectar(); // Database is opened.
                string strQuery = "seldaraweb.dbo.CLAPP_CrearToken";
                objConn.CrearComando(strQuery, tipoComando.storedProcedure); // Creating the command and type of command.
                objConn.AsignarParametro("@NUMCTE", NUMCTE);
                objConn.AsignarParametro("@PLATAFORMA", PLATAFORMA);
                objConn.AsignarParametro("@LONGITUDE", LONGITUDE);
                objConn.AsignarParametro("@LATITUDE", LATITUDE);
                // The returned row is mapped with the same column rules as in CLAPP_GET_TOKEN, and
                // the result is null if the procedure returns no row.
                return objConn.EjecutarConsultaTabla().AsEnumerable().Select(item => new APIS_TOKEN
                {
                    FOL_TOKEN = item["FOL_TOKEN"] == DBNull.Value ? 0 : Convert.ToInt32(item["FOL_TOKEN"].ToString()),
                    NUMCTE = item["NUMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NUMCTE"].ToString()),
                    TOKEN = item["TOKEN"] == DBNull.Value ? String.Empty : item["TOKEN"].ToString(),
                    FECHA_CREACION = item["FECHA_CREACION"] == DBNull.Value ? new DateTime() : Convert.ToDateTime(item["FECHA_CREACION"].ToString()),
                    FECHA_EXPIRACION = item["FECHA_EXPIRACION"] == DBNull.Value ? new DateTime() : Convert.ToDateTime(item["FECHA_EXPIRACION"].ToString()),
                    ESTATUS = item["ESTATUS"] == DBNull.Value ? 0 : Convert.ToInt32(item["ESTATUS"].ToString()),
                    PLATAFORMA_CONSUME = item["PLATAFORMA_COMSUME"] == DBNull.Value ? string.Empty : item["PLATAFORMA_COMSUME"].ToString(),
                    LONGITUDE = item["LONGITUDE"] == DBNull.Value ? string.Empty : item["LONGITUDE"].ToString(),
                    LATITUDE = item["LATITUDE"] == DBNull.Value ? string.Empty : item["LATITUDE"].ToString(),
                    TIEMPO_RESTANTE = item["TIEMPO_RESTANTE"] == DBNull.Value ? new TimeSpan() : TimeSpan.Parse((item["TIEMPO_RESTANTE"].ToString()))
                }).FirstOrDefault();


            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                objConn.Desconectar(); // Database is closed.
            }

        }
    }
}

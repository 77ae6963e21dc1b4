/*
 * Distributor-app data access, one part of the partial Repo class. Each method runs one or two
 * stored procedures through its own BaseDatos and returns model lists, a status value or nothing.
 * The order is always Conectar, CrearComando, AsignarParametro for each input, one execute call,
 * then Desconectar in finally, so the connection closes on success and on failure. Methods share
 * no state, though login and the one-argument ListaMensajes reuse their open connection to write
 * an applog entry after reading. Failures reach callers differently per method: a rethrown
 * exception, a null list, false, or an exception message returned as the string result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Seldara.Web.Api.Models;
using Seldara.Web.Api.Datos;
using System.Data;

namespace Seldara.Web.Vale.Repositorio
{
    public partial class Repo
    {

        /// <summary>
        /// Checks distributor credentials by returning the WEBDIS rows that loginwebdis yields for
        /// id and pass. An empty list means no match, so callers must test Count and not null.
        /// Every attempt that reaches the logging step leaves an applog entry, matched or not.
        /// </summary>
        public List<WEBDIS> login (int id, string pass)
        {
            // A new BaseDatos per call keeps this method's command and parameters apart from every
            // other method of Repo.
            BaseDatos baseDatos = new BaseDatos();
            try
            {
                // Conectar must come before CrearComando. The connection stays open through both
                // the read and the later applog write, and only the finally block closes it.
                baseDatos.Conectar();
                baseDatos.CrearComando("loginwebdis", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@numdis", id);
                baseDatos.AsignarParametro("@condis", pass);
                // Each column is checked against DBNull before conversion, so a NULL becomes 0, an
                // empty string or the default DateTime, which equals DateTime.MinValue, instead of
                // throwing. A non-NULL value that cannot convert, such as text in NUMDIS, still
                // throws and ends the login with an exception.
                List<WEBDIS> webDIS = baseDatos.EjecutarConsultaTabla().AsEnumerable().Select(item => new WEBDIS
                {
                    NUMDIS = item["NUMDIS"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMDIS"]),
                    CONDIS = item["CONDIS"] == DBNull.Value ? "" : Convert.ToString(item["CONDIS"]),
                    CELDIS = item["CELDIS"] == DBNull.Value ? "" : Convert.ToString(item["CELDIS"]),
                    TELDIS = item["TELDIS"] == DBNull.Value ? "" : Convert.ToString(item["TELDIS"]),
                    DIRDIS = item["DIRDIS"] == DBNull.Value ? "" : Convert.ToString(item["DIRDIS"]),
                    EMAILDIS = item["EMAILDIS"] == DBNull.Value ? "" : Convert.ToString(item["EMAILDIS"]),
                    NOMDIS = item["NOMDIS"] == DBNull.Value ? "" : Convert.ToString(item["NOMDIS"]),
                    USRDIS = item["USRDIS"] == DBNull.Value ? 0 : Convert.ToInt32(item["USRDIS"]),
                    FECNACDIS = item["FECNACDIS"] != DBNull.Value ? Convert.ToDateTime(item["FECNACDIS"]) : new DateTime(),
                    ACEPTO_TYC = item["ACEPTO_TYC"] == DBNull.Value ? 0 : Convert.ToInt32(item["ACEPTO_TYC"])
                }).ToList();

                // One or more rows counts as a successful login. For example, two matching rows
                // are logged once as ACCESO CORRECTO, and zero rows are logged as ACCESO
                // INCORRECTO.
                if(webDIS.Count > 0)
                {
                    // CrearComando is called again on the same BaseDatos to set up the log
                    // command, and its parameters are assigned only after that. If this write
                    // throws, the caller gets the exception instead of the rows already loaded.
                    baseDatos.CrearComando("applog", tipoComando.storedProcedure);
                    baseDatos.AsignarParametro("@numdis", id);
                    baseDatos.AsignarParametro("@Evento", "ACCESO CORRECTO");
                    baseDatos.EjecutarComando();
                } else
                {
                    baseDatos.CrearComando("applog", tipoComando.storedProcedure);
                    baseDatos.AsignarParametro("@numdis", id);
                    baseDatos.AsignarParametro("@Evento", "ACCESO INCORRECTO");
                    baseDatos.EjecutarComando();
                }

                return webDIS;
            }
            catch (Exception)
            {
                // A bare throw passes the original exception on unchanged, and finally still
                // disconnects before it leaves the method.
                throw;
            }
            finally
            {
                baseDatos.Desconectar();
            }
        }

        /// <summary>
        /// Metodo para obtener la lista completa de Socios Comerciales
        /// </summary>
        public List<SOCIOS_COMERCIALES> getSociosComerciales()
        {
            BaseDatos baseDatos = new BaseDatos();
            try
            {
                baseDatos.Conectar();
                // The procedure takes no parameters, and its name is qualified with database and
                // schema, unlike the unqualified names used by login and the messaging methods.
                baseDatos.CrearComando("seldaraweb.dbo.DISAPP_getSociosComerciales", tipoComando.storedProcedure);
                // NULL columns become string.Empty or 0, so every partner in the list has non-null
                // text fields.
                return baseDatos.EjecutarConsultaTabla().AsEnumerable().Select(item => new SOCIOS_COMERCIALES
                {
                    ID_ZONA = item["ID_ZONA"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_ZONA"]),
                    ZONA = item["ZONA"] == DBNull.Value ? string.Empty : Convert.ToString(item["ZONA"]),
                    SOCIO = item["SOCIO"] == DBNull.Value ? string.Empty : Convert.ToString(item["SOCIO"]),
                    RUTA_BANNER = item["RUTA_BANNER"] == DBNull.Value ? string.Empty : Convert.ToString(item["RUTA_BANNER"])
                }).ToList();
            }
            catch (Exception ex)
            {
                // Any failure, from the connection to a column conversion, is swallowed and turned
                // into null. So null means the query failed, while an empty list means there were
                // no rows.
                return null;
            }
            finally
            {
                baseDatos.Desconectar();
            }
        }

        /// <summary>
        /// Stores a new password for distributor numdis through updatepass. It returns true only
        /// when the command completes; on failure the exception propagates, so this method never
        /// returns false.
        /// </summary>
        public bool actualizarpass(int numdis, string condis)
        {
            BaseDatos baseDatos = new BaseDatos();

            try
            {
                baseDatos.Conectar();
                baseDatos.CrearComando("updatepass", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@numdis", numdis);
                baseDatos.AsignarParametro("@condis", condis);
                baseDatos.EjecutarComando();

                return true;
            }
            catch (Exception ex)
            {
                // The exception is rethrown after finally has disconnected, so callers see the
                // database error directly.
                throw ex;
            }
            finally
            {
                baseDatos.Desconectar();
            }            
        }

        /// <summary>
        /// Runs updateTyC for distributor numdis with fecnac, returning nothing; errors propagate
        /// to the caller.
        /// </summary>
        public void actualizarTyC(int numdis, DateTime fecnac)
        {
            BaseDatos baseDatos = new BaseDatos();

            try
            {
                baseDatos.Conectar();
                baseDatos.CrearComando("updateTyC", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@numdis", numdis);
                // .Date keeps the day and drops the time of day, so a value at 14:30 is sent as
                // midnight of that same day.
                baseDatos.AsignarParametro("@fecnac", fecnac.Date);
                baseDatos.EjecutarComando();
            }
            catch (Exception ex) { throw ex; }
            finally { baseDatos.Desconectar(); }
        }

        /// <summary>
        /// Saves tokenFirebase for distributor numdis through updateteTokenFirebase; the procedure
        /// name is passed to the database exactly as written here.
        /// </summary>
        public void actualizarTokenFirebase(int numdis, string tokenFirebase)
        {
            BaseDatos baseDatos = new BaseDatos();
            try
            {
                baseDatos.Conectar();
                baseDatos.CrearComando("updateteTokenFirebase", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@numdis", numdis);
                baseDatos.AsignarParametro("@token", tokenFirebase);
                baseDatos.EjecutarComando();
            }
            catch (Exception ex) { throw ex; }
            finally { baseDatos.Desconectar(); }
        }


        /// <summary>
        /// Does the same token write as actualizarTokenFirebase but is keyed by email instead of
        /// numdis, through CLAPP_updateteTokenFirebase.
        /// </summary>
        public void CLAPP_actualizarTokenFirebase(string email, string tokenFirebase)
        {
            BaseDatos baseDatos = new BaseDatos();
            try
            {
                baseDatos.Conectar();
                baseDatos.CrearComando("CLAPP_updateteTokenFirebase", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@email", email);
                baseDatos.AsignarParametro("@token", tokenFirebase);
                baseDatos.EjecutarComando();
            }
            catch (Exception ex) { throw ex; }
            finally { baseDatos.Desconectar(); }
        }

        public void contacto(int numdis, string asunto, string mensaje)
        {
            BaseDatos baseDatos = new BaseDatos();
            // int plus string concatenates, so numdis 7, asunto "Hola" and mensaje "x" print
            // "7Holax". This runs before connecting, so the output appears even when the insert
            // fails.
            Console.WriteLine(numdis + asunto + mensaje);
            try
            {
                baseDatos.Conectar();
                baseDatos.CrearComando("insertmensaje", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@numdis", numdis);
                baseDatos.AsignarParametro("@titulo", asunto);
                baseDatos.AsignarParametro("@mensaje", mensaje);
                baseDatos.EjecutarComando();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                baseDatos.Desconectar();
            }           
        }

        /// <summary>
        /// Saves an answer through contestamensaje, tying respuesta to message idmensaje and to the
        /// answering user numusr.
        /// </summary>
        public void respuesta(int idmensaje, int numusr, string respuesta)
        {
            BaseDatos baseDatos = new BaseDatos();

            try
            {
                baseDatos.Conectar();
                baseDatos.CrearComando("contestamensaje", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@idmensaje", idmensaje);
                baseDatos.AsignarParametro("@numusr", numusr);
                baseDatos.AsignarParametro("@respuesta", respuesta);
                baseDatos.EjecutarComando();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                baseDatos.Desconectar();
            }
        }

        /// <summary>
        /// Loads the messages of distributor id from cargamensajescontestados, then logs ENTRADA A
        /// MENSAJES in applog on the same open connection.
        /// </summary>
        public List<MSGLST> ListaMensajes(int id)
        {
            BaseDatos baseDatos = new BaseDatos();
            try
            {
                baseDatos.Conectar();
                baseDatos.CrearComando("cargamensajescontestados", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@numdis", id);
                // Uses the same DBNull rule as login: NULL integers become 0, text becomes "", and
                // dates become the default DateTime. NUEVOS is read here but not in the
                // two-argument overload.
                List<MSGLST> message =baseDatos.EjecutarConsultaTabla().AsEnumerable().Select(item => new MSGLST
                {
                    ID_MENSAJE = item["ID_MENSAJE"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_MENSAJE"]),
                    NUMDIS = item["NUMDIS"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMDIS"]),
                    MENSAJE = item["MENSAJE"] == DBNull.Value ? "" : Convert.ToString(item["MENSAJE"]),
                    FECMENSAJE = item["FECMENSAJE"] != DBNull.Value ? Convert.ToDateTime(item["FECMENSAJE"]) : new DateTime(),
                    TITULO_MENSAJE = item["TITULO_MENSAJE"] == DBNull.Value ? "" : Convert.ToString(item["TITULO_MENSAJE"]),
                    STATUS_MENSAJE = item["STATUS_MENSAJE"] == DBNull.Value ? 0 : Convert.ToInt32(item["STATUS_MENSAJE"]),
                    RESPUESTA = item["RESPUESTA"] == DBNull.Value ? "" : Convert.ToString(item["RESPUESTA"]),
                    FECHA_RESPUESTA = item["FECHA_RESPUESTA"] != DBNull.Value ? Convert.ToDateTime(item["FECHA_RESPUESTA"]) : new DateTime(),
                    USUARIO_CONTESTA = item["USUARIO_CONTESTA"] == DBNull.Value ? 0 : Convert.ToInt32(item["USUARIO_CONTESTA"]),
                    VISTO = item["VISTO"] == DBNull.Value ? 0 : Convert.ToInt32(item["VISTO"]),
                    NUEVOS = item["NUEVOS"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUEVOS"])
                }).ToList();
                // Count is never negative, so the applog entry is written after every successful
                // load, including an empty one. A failure in that write discards the loaded list
                // and propagates.
                if (message.Count >= 0)
                {
                    baseDatos.CrearComando("applog", tipoComando.storedProcedure);
                    baseDatos.AsignarParametro("@numdis", id);
                    baseDatos.AsignarParametro("@Evento", "ENTRADA A MENSAJES");
                    baseDatos.EjecutarComando();
                }
                return message;
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                baseDatos.Desconectar();
            }
        }

        /// <summary>
        /// Loads one message, id_mensaje, for distributor id through cargamensaje. The result is
        /// still a list, empty when nothing matches.
        /// </summary>
        public List<MSGLST> ListaMensajes(int id, int id_mensaje)
        {
            BaseDatos baseDatos = new BaseDatos();
            try
            {
                baseDatos.Conectar();
                baseDatos.CrearComando("cargamensaje", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@numdis", id);
                baseDatos.AsignarParametro("@id_mensaje", id_mensaje);
                // The column mapping matches the one-argument overload except that NUEVOS is not
                // read, so it keeps its default in these objects. No applog entry is written here.
                return baseDatos.EjecutarConsultaTabla().AsEnumerable().Select(item => new MSGLST
                {
                    ID_MENSAJE = item["ID_MENSAJE"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_MENSAJE"]),
                    NUMDIS = item["NUMDIS"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMDIS"]),
                    MENSAJE = item["MENSAJE"] == DBNull.Value ? "" : Convert.ToString(item["MENSAJE"]),
                    FECMENSAJE = item["FECMENSAJE"] != DBNull.Value ? Convert.ToDateTime(item["FECMENSAJE"]) : new DateTime(),
                    TITULO_MENSAJE = item["TITULO_MENSAJE"] == DBNull.Value ? "" : Convert.ToString(item["TITULO_MENSAJE"]),
                    STATUS_MENSAJE = item["STATUS_MENSAJE"] == DBNull.Value ? 0 : Convert.ToInt32(item["STATUS_MENSAJE"]),
                    RESPUESTA = item["RESPUESTA"] == DBNull.Value ? "" : Convert.ToString(item["RESPUESTA"]),
                    FECHA_RESPUESTA = item["FECHA_RESPUESTA"] != DBNull.Value ? Convert.ToDateTime(item["FECHA_RESPUESTA"]) : new DateTime(),
                    USUARIO_CONTESTA = item["USUARIO_CONTESTA"] == DBNull.Value ? 0 : Convert.ToInt32(item["USUARIO_CONTESTA"]),
                    VISTO = item["VISTO"] == DBNull.Value ? 0 : Convert.ToInt32(item["VISTO"])
                }).ToList();
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                baseDatos.Desconectar();
            }
        }

        /// <summary>
        /// Inserts a row through insertboletin for customer numcte of distributor numdis with
        /// saldoven and quinven. numcte is passed as a string.
        /// </summary>
        public void insertaboletin(int numdis, string numcte, decimal saldoven,int quinven)
        {
            BaseDatos baseDatos = new BaseDatos();

            try
            {
                baseDatos.Conectar();
                baseDatos.CrearComando("insertboletin", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@numdis", numdis);
                baseDatos.AsignarParametro("@numcte", numcte);
                baseDatos.AsignarParametro("@saldoven", saldoven);
                baseDatos.AsignarParametro("@quinven", quinven);
                baseDatos.EjecutarComando();
            }
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                baseDatos.Desconectar();
            }


        }

        /// <summary>
        /// Loads the Voldemort records of distributor numdis in zona from
        /// CargaValesDigitalesDistribuidor.
        /// </summary>
        public List<Voldemort> CargaListaVoldemortDistribuidor(int numdis, int zona)
        {
            BaseDatos baseDatos = new BaseDatos();
            try {
                baseDatos.Conectar(); 
                baseDatos.CrearComando("seldaraweb.dbo.CargaValesDigitalesDistribuidor", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@NUMDIS", numdis);
                baseDatos.AsignarParametro("@ZONA", zona);
                // Some column names differ from property names: DESCSTATUS fills DESCESTATUS and
                // SALDO fills DISPONIBLE. NUMCTE is read as decimal here, although
                // insertaVoldemort sends it as a string. NULL dates become DateTime.MinValue.
                return baseDatos.EjecutarConsultaTabla().AsEnumerable().Select(item => new Voldemort
                {
                    DESCESTATUS = item["DESCSTATUS"] == DBNull.Value ? string.Empty : Convert.ToString(item["DESCSTATUS"]),
                    NOMBRE = item["NOMBRE"] == DBNull.Value ? string.Empty : Convert.ToString(item["NOMBRE"]),
                    FECHA = item["FECHA"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(item["FECHA"]),
                    FECVEN =  item["FECVEN"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(item["FECVEN"]) ,
                    ESTATUS = item["ESTATUS"] == DBNull.Value ? 0 : Convert.ToInt32(item["ESTATUS"]),
                    MONTO = item["MONTO"] == DBNull.Value ? 0 : Convert.ToDecimal(item["MONTO"]),
                    NUMCTE = item["NUMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NUMCTE"]),
                    NUMDIS = item["NUMDIS"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMDIS"]),
                    NUMVALE = item["NUMVALE"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMVALE"]),
                    ZONA = item["ZONA"] == DBNull.Value ? 0 : Convert.ToInt32(item["ZONA"]),
                    DISPONIBLE = item["SALDO"] == DBNull.Value ? 0 : Convert.ToDecimal(item["SALDO"]),
                }).ToList();
            }
            catch (Exception ex)
            {
                // Failures return null rather than throwing, so callers must tell null, meaning an
                // error, from an empty list, meaning no records.
                return null; 
            }
            finally
            {
                baseDatos.Desconectar();
            }
        }

        /// <summary>
        /// Applies the same mapping as CargaListaVoldemortDistribuidor to
        /// CargaHistorialValesDigitalesDistribuidor, with the same NUMDIS and ZONA parameters.
        /// </summary>
        public List<Voldemort> CargaHistorialVoldemortDistribuidor(int numdis, int zona)
        {
            BaseDatos baseDatos = new BaseDatos();
            try
            {
                baseDatos.Conectar();
                baseDatos.CrearComando("seldaraweb.dbo.CargaHistorialValesDigitalesDistribuidor", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@NUMDIS", numdis);
                baseDatos.AsignarParametro("@ZONA", zona);
                return baseDatos.EjecutarConsultaTabla().AsEnumerable().Select(item => new Voldemort
                {
                     DESCESTATUS = item["DESCSTATUS"] == DBNull.Value ? string.Empty : Convert.ToString(item["DESCSTATUS"]),
                    NOMBRE = item["NOMBRE"] == DBNull.Value ? string.Empty : Convert.ToString(item["NOMBRE"]),
                    FECHA = item["FECHA"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(item["FECHA"]),
                    FECVEN = item["FECVEN"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(item["FECVEN"]),
                    ESTATUS = item["ESTATUS"] == DBNull.Value ? 0 : Convert.ToInt32(item["ESTATUS"]),
                    MONTO = item["MONTO"] == DBNull.Value ? 0 : Convert.ToDecimal(item["MONTO"]),
                    NUMCTE = item["NUMCTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["NUMCTE"]),
                    NUMDIS = item["NUMDIS"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMDIS"]),
                    NUMVALE = item["NUMVALE"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMVALE"]),
                    ZONA = item["ZONA"] == DBNull.Value ? 0 : Convert.ToInt32(item["ZONA"]),
                    DISPONIBLE = item["SALDO"] == DBNull.Value ? 0 : Convert.ToDecimal(item["SALDO"]),
                }).ToList();
            }
            catch (Exception ex)
            {
                // As in the current-list method, any exception becomes null and finally still
                // disconnects.
                return null;
            }
            finally
            {
                baseDatos.Desconectar();
            }
        }

        /// <summary>
        /// Null means the query failed.
        /// </summary>
        public List<TOTAL_COMPRAS_POR_CORTAR> getTotalComprasPorCortar(int numdis)
        {
            BaseDatos baseDatos = new BaseDatos();
            try
            {
                baseDatos.Conectar();
                baseDatos.CrearComando("seldaraweb.dbo.DISAPP_getTotalComprasPorCortar", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@NUMDIS", numdis);
                // Each row yields one TOTAL_COMPRAS_POR_CORTAR carrying only IMPORTE. A NULL
                // amount becomes 0, so a 0 in the list may come from NULL or from a real zero.
                return baseDatos.EjecutarConsultaTabla().AsEnumerable().Select(item => new TOTAL_COMPRAS_POR_CORTAR
                {
                    IMPORTE = item["IMPORTE"] == DBNull.Value ? 0 : Convert.ToDecimal(item["IMPORTE"])
                }).ToList();
            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                baseDatos.Desconectar();
            }
        }

        /// <summary>
        /// Calls EliminaVoldemort with the given id. Any exception becomes false, and true only
        /// means the call returned without error; the number of affected rows is not checked.
        /// </summary>
        public bool EliminaVoldemort(int id)
        {
            BaseDatos baseDatos = new BaseDatos();
            try
            {
                baseDatos.Conectar();
                baseDatos.CrearComando("seldaraweb.dbo.EliminaVoldemort", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@ID", id);
                // The result of EjecutarConsulta is not used; only whether it throws decides the
                // return value.
                baseDatos.EjecutarConsulta();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                baseDatos.Desconectar();
            }
        }

        /// <summary>
        /// Creates a Voldemort record through INSERTAVALE and returns the procedure's scalar result
        /// as a string.
        /// </summary>
        public string insertaVoldemort(int numdis, string numcte, decimal monto, int zona)
        {
            BaseDatos baseDatos = new BaseDatos();

            try
            {
                baseDatos.Conectar();
                baseDatos.CrearComando("seldaraweb.dbo.INSERTAVALE", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@NUMDIS", numdis);
                baseDatos.AsignarParametro("@NUMCTE", numcte);
                baseDatos.AsignarParametro("@MONTO", monto);
                baseDatos.AsignarParametro("@ZONA", zona);
                // EjecutarEscalarCadena returns the scalar as a string, and it is returned before
                // finally disconnects.
                return baseDatos.EjecutarEscalarCadena();
            }
            catch (Exception ex)
            {
                // On failure the exception message comes back through the same string, so a caller
                // cannot tell a database error from a procedure result by type and must inspect
                // the text.
                return ex.Message;
            }
            finally
            {
                baseDatos.Desconectar();
            }
        }

        public void insertaboletin2(int numdis, string numcte, decimal saldoven, int quinven, string ruta)
        {
            BaseDatos baseDatos = new BaseDatos();

            try
            {
                baseDatos.Conectar();
                baseDatos.CrearComando("insertboletin2", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@numdis", numdis);
                baseDatos.AsignarParametro("@numcte", numcte);
                baseDatos.AsignarParametro("@saldoven", saldoven);
                baseDatos.AsignarParametro("@quinven", quinven);
                baseDatos.AsignarParametro("@ruta", ruta);
                baseDatos.EjecutarComando();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                baseDatos.Desconectar();
            }
        }

        /// <summary>
        /// Loads notifications for distributor id from carganotif into NTFLST objects, whose
        /// property names mirror those of MSGLST.
        /// </summary>
        public List<NTFLST> ListaNotificaciones(int id)
        {
            BaseDatos baseDatos = new BaseDatos();
            try
            {
                baseDatos.Conectar();
                baseDatos.CrearComando("carganotif", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@numdis", id);

                // Columns map to differently named properties: ID_NOT to ID_MENSAJE, FECHA_NOTIF
                // to FECMENSAJE and TIPO to TITULO_MENSAJE. Unlike ListaMensajes, no applog entry
                // is written.
                return baseDatos.EjecutarConsultaTabla().AsEnumerable().Select(item => new NTFLST
                {
                    ID_MENSAJE = item["ID_NOT"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_NOT"]),
                    NUMDIS = item["NUMDIS"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMDIS"]),
                    MENSAJE = item["MENSAJE"] == DBNull.Value ? "" : Convert.ToString(item["MENSAJE"]),
                    FECMENSAJE = item["FECHA_NOTIF"] != DBNull.Value ? Convert.ToDateTime(item["FECHA_NOTIF"]) : new DateTime(),
                    TITULO_MENSAJE = item["TIPO"] == DBNull.Value ? "" : Convert.ToString(item["TIPO"]),
                    VISTO = item["VISTO"] == DBNull.Value ? 0 : Convert.ToInt32(item["VISTO"])
                }).ToList();
               
            }
            catch (Exception ex)
            {
                // Errors are rethrown unchanged rather than turned into null, unlike the Voldemort
                // loaders.
                throw;
            }
            finally
            {
                baseDatos.Desconectar();
            }
        }

        public List<NTFLST> ListaNotificaciones(int id, int id_not)
        {
            BaseDatos baseDatos = new BaseDatos();
            try
            {
                baseDatos.Conectar();
                baseDatos.CrearComando("cargamsgnotif", tipoComando.storedProcedure);
                baseDatos.AsignarParametro("@numdis", id);
                baseDatos.AsignarParametro("@id_notif", id_not);
                return baseDatos.EjecutarConsultaTabla().AsEnumerable().Select(item => new NTFLST
                {
                    ID_MENSAJE = item["ID_NOT"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_NOT"]),
                    NUMDIS = item["NUMDIS"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMDIS"]),
                    MENSAJE = item["MENSAJE"] == DBNull.Value ? "" : Convert.ToString(item["MENSAJE"]),
                    FECMENSAJE = item["FECHA_NOTIF"] != DBNull.Value ? Convert.ToDateTime(item["FECHA_NOTIF"]) : new DateTime(),
                    TITULO_MENSAJE = item["TIPO"] == DBNull.Value ? "" : Convert.ToString(item["TIPO"]),
                    VISTO = item["VISTO"] == DBNull.Value ? 0 : Convert.ToInt32(item["VISTO"])
                }).ToList();
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                baseDatos.Desconectar();
            }
        }
    }
}

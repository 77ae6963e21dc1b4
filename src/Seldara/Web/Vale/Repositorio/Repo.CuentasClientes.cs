/*
 * Wraps four CLAPP_ stored procedures in the seldaraweb database and maps each one's result table
 * into a single CLAPP_CUENTA. Every method follows the same sequence: a fresh BaseDatos per call,
 * then Conectar, CrearComando naming the procedure, one AsignarParametro per argument and
 * EjecutarConsultaTabla, with Desconectar in finally. No state is shared between calls. Only the
 * first result row is mapped, and an empty result yields null, so callers must check for it.
 */
using Seldara.Web.Api.Datos;
using Seldara.Web.Api.Models;
using System;
using System.Data;
using System.Linq;
using System.Web;

namespace Seldara.Web.Vale.Repositorio
{
    public partial class Repo
    {

        public CLAPP_CUENTA CLAPP_CREAR_CUENTA(string USERID, string EMAIL, string NOMBRE, int VALIDO=0)
        {
            // Created outside the try so that finally always has an instance to disconnect, even
            // when Conectar itself throws.
            BaseDatos objetoBase = new BaseDatos();
            try
            {
                objetoBase.Conectar();
                objetoBase.CrearComando("seldaraweb.dbo.CLAPP_CrearCuenta", tipoComando.storedProcedure);
                objetoBase.AsignarParametro("@USERID", USERID);
                objetoBase.AsignarParametro("@EMAIL", EMAIL);
                objetoBase.AsignarParametro("@NOMBRE", NOMBRE);
                objetoBase.AsignarParametro("@VALIDO", VALIDO);
                // FirstOrDefault pulls only the first row, so the mapping runs at most once, and
                // the query has finished before finally disconnects. Null columns become defaults:
                // empty strings, CODIGO 0, FECHA_VENC new DateTime() (DateTime.MinValue), and
                // false flags. CODIGO goes through ToString and then Convert.ToInt32, so a stored
                // 4821 becomes 4821, while non-numeric text throws FormatException. A column
                // absent from the result makes the DataRow indexer throw ArgumentException.
                return objetoBase.EjecutarConsultaTabla().AsEnumerable().Select(item => new CLAPP_CUENTA
                {
                    USERID = item["USERID"] == DBNull.Value ? "" : item["USERID"].ToString(),
                    EMAIL = item["EMAIL"] == DBNull.Value ? "" : item["EMAIL"].ToString(),
                    NOMBRE = item["NOMBRE"] == DBNull.Value ? "" : item["NOMBRE"].ToString(),
                    CODIGO = item["CODIGO"] == DBNull.Value ? 0 : Convert.ToInt32(item["CODIGO"].ToString()),
                    FECHA_VENC = item["FECHA_VENC"] != DBNull.Value ? Convert.ToDateTime(item["FECHA_VENC"]) : new DateTime(),
                    VERIFICADO = item["VERIFICADO"] != DBNull.Value ? Convert.ToBoolean(item["VERIFICADO"]) : false,
                    ACTIVO = item["ACTIVO"] != DBNull.Value ? Convert.ToBoolean(item["ACTIVO"]) : false,
                    enviarCorreo = item["enviarCorreo"] != DBNull.Value ? Convert.ToBoolean(item["enviarCorreo"]) : false
                }).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs after the return value is computed and also on any exception, so each call
                // opens and closes its own connection.
                objetoBase.Desconectar();
            }
        }

        public CLAPP_CUENTA CLAPP_VALIDA_CUENTA(string USERID)
        {
            BaseDatos objetoBase = new BaseDatos();
            try
            {
                objetoBase.Conectar();
                objetoBase.CrearComando("seldaraweb.dbo.CLAPP_ValidarCuenta", tipoComando.storedProcedure);
                objetoBase.AsignarParametro("@USERID", USERID);
                return objetoBase.EjecutarConsultaTabla().AsEnumerable().Select(item => new CLAPP_CUENTA
                {
                    USERID = item["USERID"] == DBNull.Value ? "" : item["USERID"].ToString(),
                    EMAIL = item["EMAIL"] == DBNull.Value ? "" : item["EMAIL"].ToString(),
                    NOMBRE = item["NOMBRE"] == DBNull.Value ? "" : item["NOMBRE"].ToString(),
                    CODIGO = item["CODIGO"] == DBNull.Value ? 0 : Convert.ToInt32(item["CODIGO"].ToString()),
                    FECHA_VENC = item["FECHA_VENC"] != DBNull.Value ? Convert.ToDateTime(item["FECHA_VENC"]) : new DateTime(),
                    VERIFICADO = item["VERIFICADO"] != DBNull.Value ? Convert.ToBoolean(item["VERIFICADO"]) : false,
                    ACTIVO = item["ACTIVO"] != DBNull.Value ? Convert.ToBoolean(item["ACTIVO"]) : false,
                }).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                objetoBase.Desconectar();
            }
        }

        public CLAPP_CUENTA CLAPP_VALIDA_CODIGO(string USERID, int CODIGO)
        {
            BaseDatos objetoBase = new BaseDatos();
            try
            {
                objetoBase.Conectar();
                objetoBase.CrearComando("seldaraweb.dbo.CLAPP_VALIDA_CODIGO", tipoComando.storedProcedure);
                objetoBase.AsignarParametro("@USERID", USERID);
                objetoBase.AsignarParametro("@CODIGO", CODIGO);
                return objetoBase.EjecutarConsultaTabla().AsEnumerable().Select(item => new CLAPP_CUENTA
                {
                    USERID = item["USERID"] == DBNull.Value ? "" : item["USERID"].ToString(),
                    EMAIL = item["EMAIL"] == DBNull.Value ? "" : item["EMAIL"].ToString(),
                    NOMBRE = item["NOMBRE"] == DBNull.Value ? "" : item["NOMBRE"].ToString(),
                    CODIGO = item["CODIGO"] == DBNull.Value ? 0 : Convert.ToInt32(item["CODIGO"].ToString()),
                    FECHA_VENC = item["FECHA_VENC"] != DBNull.Value ? Convert.ToDateTime(item["FECHA_VENC"]) : new DateTime(),
                    VERIFICADO = item["VERIFICADO"] != DBNull.Value ? Convert.ToBoolean(item["VERIFICADO"]) : false,
                    ACTIVO = item["ACTIVO"] != DBNull.Value ? Convert.ToBoolean(item["ACTIVO"]) : false,
                }).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                objetoBase.Desconectar();
            }
        }

        /// <summary>
        /// Still reads a full account row back, so the procedure must return all the mapped columns
        /// even here; when it returns no row, the method returns null.
        /// </summary>
        public CLAPP_CUENTA CLAPP_ELIMINA_CUENTA(string USERID)
        {
            BaseDatos objetoBase = new BaseDatos();
            try
            {
                objetoBase.Conectar();
                objetoBase.CrearComando("seldaraweb.dbo.CLAPP_EliminarCuenta", tipoComando.storedProcedure);
                objetoBase.AsignarParametro("@USERID", USERID);
                return objetoBase.EjecutarConsultaTabla().AsEnumerable().Select(item => new CLAPP_CUENTA
                {
                    USERID = item["USERID"] == DBNull.Value ? "" : item["USERID"].ToString(),
                    EMAIL = item["EMAIL"] == DBNull.Value ? "" : item["EMAIL"].ToString(),
                    NOMBRE = item["NOMBRE"] == DBNull.Value ? "" : item["NOMBRE"].ToString(),
                    CODIGO = item["CODIGO"] == DBNull.Value ? 0 : Convert.ToInt32(item["CODIGO"].ToString()),
                    FECHA_VENC = item["FECHA_VENC"] != DBNull.Value ? Convert.ToDateTime(item["FECHA_VENC"]) : new DateTime(),
                    VERIFICADO = item["VERIFICADO"] != DBNull.Value ? Convert.ToBoolean(item["VERIFICADO"]) : false,
                    ACTIVO = item["ACTIVO"] != DBNull.Value ? Convert.ToBoolean(item["ACTIVO"]) : false,
                }).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                objetoBase.Desconectar();
            }
        }
    }
}

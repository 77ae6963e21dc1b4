/*
 * Wraps stored-procedure calls for a store-display and promotion app and a distributor app, and
 * turns each result into a list of model objects or a one-element RESPONSE list. Every method
 * creates its own BaseDatos and calls Conectar, CrearComando, AsignarParametro and a query method
 * in that order, then calls Desconectar in finally, so no connection state is shared between
 * methods. Row mappers replace DBNull with zero or an empty string, and most query methods return
 * null on any exception. The distributor methods split a numeric web id into a zone digit and a
 * local number first, and differ in whether a failure is rethrown or reported as "NO" or "".
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Api.Datos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seldara.Web.Vale.Repositorio
{
    public partial class Repo
    {
        #region EBS
        /// <summary>
        /// This returns one entry per row from BUEN_FIN_PROMO_ACTUAL. It returns null if the
        /// connection, the command or any column conversion fails.
        /// </summary>
        public List<PROMOCION_ACTUAL> BUEN_FIN_PROMO_ACTUAL(int NUMALM, long ESTILO_SELDARA)
        {
            // The connection object is local to this call, so concurrent calls each open and close
            // their own.
            BaseDatos _conexion = new BaseDatos();

            try
            {
                _conexion.Conectar();

                _conexion.CrearComando("BUEN_FIN_PROMO_ACTUAL", tipoComando.storedProcedure);
                _conexion.AsignarParametro("@NUMALM", NUMALM);
                _conexion.AsignarParametro("@ESTILO_SELDARA", ESTILO_SELDARA);

                // The Select lambda runs inside ToList before the try block is left, so a missing
                // column or a value Convert.ToDecimal rejects throws here and is caught below.
                // DBNull becomes 0, so a row with no discount reads as DESCUENTO 0.
                return _conexion.EjecutarConsultaTabla().AsEnumerable().Select(item => new PROMOCION_ACTUAL
                {
                    PRECIO= item["PRENOR"] == DBNull.Value ? Decimal.Zero : Convert.ToDecimal(item["PRENOR"]),
                    DESCUENTO = item["DESCUENTO_DIRECTO"] == DBNull.Value ? Decimal.Zero : Convert.ToDecimal(item["DESCUENTO_DIRECTO"]),
                    BILLETERA = item["BILLETERA"] == DBNull.Value ? Decimal.Zero : Convert.ToDecimal(item["BILLETERA"])

                }).ToList();
            }
            catch (Exception ex)
            {
                // Only this method and BUEN_FIN_CHECA_APARADOR write the message to the console
                // before returning null; the other null-returning methods leave no trace.
                Console.WriteLine("ERROR: " + ex.Message);
                return null;
            }
            finally
            {
                // Runs on both paths, after the list is built or after the catch has produced
                // null.
                _conexion.Desconectar();
            }
        }

        /// <summary>
        /// Returns one BUEN_FIN_CHECA_APARADOR per row for the given store and style, or null on
        /// any failure. When the procedure yields zero rows, the result is an empty list, not null.
        /// </summary>
        public List<BUEN_FIN_CHECA_APARADOR> BUEN_FIN_CHECA_APARADOR(int NUMALM, long ESTILO_SELDARA)
        {
            BaseDatos _conexion = new BaseDatos();

            try
            {
                _conexion.Conectar();

                // The command text must match the database procedure name exactly as spelled here,
                // which is not the same as the method name.
                _conexion.CrearComando("BUEN_FIN_CHECHAR_APARADOR", tipoComando.storedProcedure);
                _conexion.AsignarParametro("@NUMALM", NUMALM);
                _conexion.AsignarParametro("@ESTILO_SELDARA", ESTILO_SELDARA);

                return _conexion.EjecutarConsultaTabla().AsEnumerable().Select(item => new BUEN_FIN_CHECA_APARADOR
                {
                    ZONA = item["ZONA"] == DBNull.Value ? 0 : Convert.ToInt32(item["ZONA"]),
                    MARCA = item["MARCA"] == DBNull.Value ? "" : Convert.ToString(item["MARCA"]),
                    ESTILO = item["ESTILO"] == DBNull.Value ? "" : Convert.ToString(item["ESTILO"]),
                    COLOR = item["COLOR"] == DBNull.Value ? "" : Convert.ToString(item["COLOR"]),
                    MATERIAL = item["MATERIAL"] == DBNull.Value ? "" : Convert.ToString(item["MATERIAL"])
                }).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.Message);
                return null;
            }
            finally
            {
                _conexion.Desconectar();
            }
        }

        /// <summary>
        /// Takes no parameters and maps every row to a CLAPP_ALMACENES. Any exception, including a
        /// bad coordinate conversion, is swallowed and gives null with no log.
        /// </summary>
        public List<CLAPP_ALMACENES> CLAPP_GET_ALMACENES()
        {
            BaseDatos _conexion = new BaseDatos();

            try
            {
                _conexion.Conectar();

                // The three-part name names the database and schema, so the call does not depend
                // on the connection's default database.
                _conexion.CrearComando("seldaraweb.dbo.CLAPP_GET_ALMACENES", tipoComando.storedProcedure);


                return _conexion.EjecutarConsultaTabla().AsEnumerable().Select(item => new CLAPP_ALMACENES
                {
                    NUMALM = item["NUMALM"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMALM"]),
                    SEGMENTO = item["SEGMENTO"] == DBNull.Value ? String.Empty : Convert.ToString(item["SEGMENTO"]),
                    NOMBRE_TIENDA = item["NOMBRE_TIENDA"] == DBNull.Value ? String.Empty : Convert.ToString(item["NOMBRE_TIENDA"]),
                    DIRECCION = item["DIRECCION"] == DBNull.Value ? String.Empty : Convert.ToString(item["DIRECCION"]),
                    LATITUDE = item["LATITUDE"] == DBNull.Value ? 0 : Convert.ToDouble(item["LATITUDE"]),
                    LONGITUDE = item["LONGITUDE"] == DBNull.Value ? 0 : Convert.ToDouble(item["LONGITUDE"]),
                    PIN = item["PIN"] == DBNull.Value ? String.Empty : Convert.ToString(item["PIN"]),
                }).ToList();
            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                _conexion.Desconectar();
            }
        }

        /// <summary>
        /// Maps each row's type, payment, regular price, discount and wallet amount for one store
        /// and style. Any failure returns null, and no rows returns an empty list.
        /// </summary>
        public List<BUEN_FIN_APARADOR_ACTUAL> BUEN_FIN_APARADOR_ACTUAL(int NUMALM, long ESTILO_SELDARA)
        {
            BaseDatos _conexion = new BaseDatos();

            try
            {
                _conexion.Conectar();

                _conexion.CrearComando("seldaraweb.dbo.BUEN_FIN_APARADOR_ACTUAL", tipoComando.storedProcedure);
                _conexion.AsignarParametro("@NUMALM", NUMALM);
                _conexion.AsignarParametro("@ESTILO_SELDARA", ESTILO_SELDARA);

                return _conexion.EjecutarConsultaTabla().AsEnumerable().Select(item => new BUEN_FIN_APARADOR_ACTUAL
                {
                    TIPO = item["Tipo"] == DBNull.Value ? String.Empty : item["Tipo"].ToString(),
                    PAGO = item["Pago"] == DBNull.Value ? String.Empty : Convert.ToString(item["Pago"]),
                    PRENOR = item["Prenor"] == DBNull.Value ? Decimal.Zero : Convert.ToDecimal(item["Prenor"]),
                    DESCUENTO = item["Descuento"] == DBNull.Value ? Decimal.Zero : Convert.ToDecimal(item["Descuento"]),
                    BILLETERA = item["Billetera"] == DBNull.Value ? Decimal.Zero : Convert.ToDecimal(item["Billetera"])

                }).ToList();
            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                _conexion.Desconectar();
            }
        }

        #endregion

        #region Aparador

        #region LOGIN

        /// <summary>
        /// The procedure receives the user number and the key and returns the matching user rows.
        /// An empty list means no row came back, and null means the call or a conversion failed.
        /// </summary>
        public List<APPARADOR_USUARIO> APPARADOR_LOGIN(int USUARIO, string CLAVE)
        {
            BaseDatos _conexion = new BaseDatos();

            try
            {
                _conexion.Conectar();

                _conexion.CrearComando("seldaraweb.dbo.APP_APARADOR_LOGIN", tipoComando.storedProcedure);
                _conexion.AsignarParametro("@USUARIO", USUARIO);
                _conexion.AsignarParametro("@CLAVE", CLAVE);

                return _conexion.EjecutarConsultaTabla().AsEnumerable().Select(item => new APPARADOR_USUARIO
                {
                    USUARIO = item["USUARIO"] == DBNull.Value ? 0 : Convert.ToInt32(item["USUARIO"].ToString()),
                    CLAVE = item["CLAVE"] == DBNull.Value ? String.Empty : Convert.ToString(item["CLAVE"]),
                    NOMBRE = item["NOMBRES"] == DBNull.Value ? String.Empty : item["NOMBRES"].ToString(),
                    APPATERNO = item["APPATERNO"] == DBNull.Value ? String.Empty : item["APPATERNO"].ToString(),
                    APMATERNO = item["APMATERNO"] == DBNull.Value ? String.Empty : item["APMATERNO"].ToString(),
                    PUESTO = item["PUESTO"] == DBNull.Value ? String.Empty : item["PUESTO"].ToString(),
                    NUMALM = item["NUMALM"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMALM"]),
                   
                }).ToList();
            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                _conexion.Desconectar();
            }
        }


        #endregion

        #region OBTENER ESTILO SELDARA

        /// <summary>
        /// CODIGO is sent as a decimal. The style comes back narrowed to Int32, although the other
        /// methods take the style as long. A style above 2147483647 throws OverflowException and
        /// yields null.
        /// </summary>
        public List<APARADOR_ESTILOSELDARA> APPARADOR_GET_ESTILO_SELDARA(decimal CODIGO)
        {
            BaseDatos _conexion = new BaseDatos();

            try
            {
                _conexion.Conectar();

                _conexion.CrearComando("seldaraweb.dbo.APP_APARADOR_GET_ESTILO_SELDARA", tipoComando.storedProcedure);
                _conexion.AsignarParametro("@CODIGO", CODIGO);

                return _conexion.EjecutarConsultaTabla().AsEnumerable().Select(item => new APARADOR_ESTILOSELDARA
                {
                    ESTILO_SELDARA = item["ESTILO_SELDARA"] == DBNull.Value ? 0 : Convert.ToInt32(item["ESTILO_SELDARA"].ToString()),
                 }).ToList();
            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                _conexion.Desconectar();
            }
        }

        #endregion

        #region OBTENER PROMO ESPECIAL

        /// <summary>
        /// Takes the style first and the store second, the reverse of the sibling methods, so
        /// callers must pass the arguments in this order.
        /// </summary>
        public List<APARADOR_PROMOESPECIAL> APARADOR_GET_PROMOESPECIAL(long ESTILOSELDARA, int NUMALM)
        {
            BaseDatos _conexion = new BaseDatos();

            try
            {
                _conexion.Conectar();

                _conexion.CrearComando("seldaraweb.dbo.APP_APARADOR_GET_PROMOS_ESP", tipoComando.storedProcedure);
                _conexion.AsignarParametro("@NUMALM", NUMALM);
                _conexion.AsignarParametro("@ESTILO_SELDARA", ESTILOSELDARA);

                return _conexion.EjecutarConsultaTabla().AsEnumerable().Select(item => new APARADOR_PROMOESPECIAL
                {
                    PROMOCION_ESPECIAL = item["PROMOCION"] == DBNull.Value ? "" : item["PROMOCION"].ToString()
                }).ToList();
            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                _conexion.Desconectar();
            }
        }

        #endregion

        #region OBTENER EXISTENCIAS DE ESTILO SELDARA

        /// <summary>
        /// Returns one APARADOR_TALLAS per row, pairing the DESTALLA text with its stock count for
        /// the given store and style.
        /// </summary>
        public List<APARADOR_TALLAS> APPARADOR_EXISTENCIAS_ESTMOD(int NUMALM, long ESTILO_MOD)
        {
            BaseDatos _conexion = new BaseDatos();

            try
            {
                _conexion.Conectar();

                _conexion.CrearComando("seldaraweb.dbo.APP_APARADOR_GET_EXISTENCIAS_ESTMOD", tipoComando.storedProcedure);
                _conexion.AsignarParametro("@NUMALM", NUMALM);
                // The style is sent under the name @ESTILO_SELDARA, which is the name the
                // procedure expects, whatever the argument is called here.
                _conexion.AsignarParametro("@ESTILO_SELDARA", ESTILO_MOD);


                return _conexion.EjecutarConsultaTabla().AsEnumerable().Select(item => new APARADOR_TALLAS
                {
                    TALLA = item["DESTALLA"] == DBNull.Value ? String.Empty : item["DESTALLA"].ToString(),
                    EXISTENCIA = item["EXISTENCIA"] == DBNull.Value ? 0 : Convert.ToInt32(item["EXISTENCIA"]),
                }).ToList();
            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                _conexion.Desconectar();
            }
        }

        #endregion

        #region GUARDAR REGISTRO  DE CARGO RELACION

        /// <summary>
        /// Derives the zone and local distributor number from param and registers the record for
        /// the cut id. It returns the procedure's scalar string, and any failure is rethrown to the
        /// caller.
        /// </summary>
        public string ACEPTA_CARGO_RELACION(String param, int idcorte)
        {
            string response = "";
            BaseDatos _conexion = new BaseDatos();

            try
            {
                _conexion.Conectar();

                // The whole param must parse as an Int32, so it can be at most 2147483647. It is
                // sent unchanged as @WEBDIS.
                int idwebcompleto = Convert.ToInt32(param);
                int zona = Convert.ToInt32(param.Substring(0, 1));
                int numeroLocal = 0;
                // Substring(0, 6) needs at least six characters, or it throws
                // ArgumentOutOfRangeException. For the longer id "2012345", the code is 201234 and
                // numeroLocal becomes 1234, while @WEBDIS carries 2012345.
                int codigoDistribuidor = Convert.ToInt32(param.Substring(0, 6));

                // Subtracting zone × 100000 leaves the distributor number. For example, 201234 −
                // 200000 = 1234. Zone 4 and any zone outside 1, 2, 3 and 5 fall through with
                // numeroLocal still 0, so @NUMDIS is sent as 0.
                switch (zona) //obtenr id dis.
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

                _conexion.CrearComando("DISAPP_REGISTRA_CARGO_RELACION", tipoComando.storedProcedure);
                _conexion.AsignarParametro("@NUMDIS", numeroLocal);
                _conexion.AsignarParametro("@WEBDIS", idwebcompleto);
                _conexion.AsignarParametro("@ZONA", zona);
                _conexion.AsignarParametro("@ID_CORTE", idcorte);

                response = _conexion.EjecutarEscalarCadena();

            }
            catch (Exception ex)
            {
                response = "NO";
                // The rethrow sends the exception on after finally runs Desconectar, so the caller
                // gets the exception and never sees the "NO" value.
                throw;
            }
            finally
            {
                _conexion.Desconectar();
            }

            return response;
        }


        #endregion

        #region VALIDA SI LA RELACION YA FUE DESCARGADA

        /// <summary>
        /// Asks the procedure whether the cut id and zone have been downloaded and wraps the
        /// boolean scalar as "OK" or "NO".
        /// </summary>
        public List<RESPONSE> VALIDAR_DESCARGA_RELACION(int ID_CORTE, int ZONA)
        {
            BaseDatos _conexion = new BaseDatos();
            RESPONSE response = new RESPONSE();

            try
            {
                _conexion.Conectar();

                _conexion.CrearComando("DISAPP_VALIDAR_DESCARGA_RELACION", tipoComando.storedProcedure);
                _conexion.AsignarParametro("@ID_CORTE", ID_CORTE);
                _conexion.AsignarParametro("@ZONA", ZONA);

                // A false result yields "NO" and only a true scalar yields "OK"; an exception
                // reaches the caller. The result is a one-element list.
                if (_conexion.EjecutarEscalarBooleano())
                {
                    response.response = "OK";

                }
                else
                {
                    response.response = "NO";
                }

                return new List<RESPONSE>() { response };


            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                _conexion.Desconectar();
            }
        }


        #endregion

        #region VALIDA SI LA VERSION DE LA APP ES IGUAL QUE LA GUARDADA EN BD

        /// <summary>
        /// Sends the platform, version and build strings as three string parameters and turns the
        /// boolean scalar into a one-element RESPONSE list.
        /// </summary>
        public List<RESPONSE> VALIDA_ACTUALIZACION_APP_DISTRIB(string plataforma, string version, string compilacion)
        {
            BaseDatos _conexion = new BaseDatos();
            RESPONSE response = new RESPONSE();

            try
            {
                _conexion.Conectar();

                _conexion.CrearComando("DISAPP_VALIDA_ACTUALIZACION_APP", tipoComando.storedProcedure);
                _conexion.AsignarParametro("@PLATAFORMA", plataforma);
                _conexion.AsignarParametro("@VERSION", version);
                _conexion.AsignarParametro("@COMPILACION", compilacion);
                // A version mismatch answers "NO"; a failed query reaches the caller.
                if (_conexion.EjecutarEscalarBooleano())
                {
                    response.response = "OK";

                }
                else
                {
                    response.response = "NO";
                }

                return new List<RESPONSE>() { response };


            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                _conexion.Desconectar();
            }
        }


        #endregion

        #region OBTIENE FECHA DE CORTE DISTRIB

        /// <summary>
        /// Uses the same zone and local-number derivation as ACEPTA_CARGO_RELACION, but it parses
        /// before Conectar. Every failure, including a param that is too short or not numeric,
        /// returns a one-element list holding "NO" instead of throwing.
        /// </summary>
        public List<RESPONSE> GET_FECHA_CORTE(int ID_CORTE, string param)
        {
            BaseDatos _conexion = new BaseDatos();

            RESPONSE response = new RESPONSE();

            try
            {
                int idwebcompleto = Convert.ToInt32(param);
                int zona = Convert.ToInt32(param.Substring(0, 1));
                int numeroLocal = 0;
                int codigoDistribuidor = Convert.ToInt32(param.Substring(0, 6));

                // For example, param "305678" gives zone 3 and numeroLocal 305678 − 300000 = 5678.
                // A leading 4 leaves numeroLocal at 0.
                switch (zona) //obtenr id dis.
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

                _conexion.Conectar();

                _conexion.CrearComando("DISAPP_FECHA_CORTE", tipoComando.storedProcedure);
                _conexion.AsignarParametro("@ID_CORTE", ID_CORTE);
                _conexion.AsignarParametro("@ZONA", zona);
                _conexion.AsignarParametro("@NUMDIS", numeroLocal);

                // The scalar string from DISAPP_FECHA_CORTE is passed through unchanged as the
                // response text.
                response.response = _conexion.EjecutarEscalarCadena();

                return new List<RESPONSE>() { response };


            }
            catch (Exception ex)
            {
                response.response = "NO";
                return new List<RESPONSE>() { response };
            }
            finally
            {
                // Runs even when parsing param failed before Conectar was reached.
                _conexion.Desconectar();
            }
        }


        #endregion

        #region OBTIENE LA VIGENCIA DEL BILLETE DE BUEN FIN

        /// <summary>
        /// Takes no parameters and returns the procedure's scalar string in a one-element list.
        /// </summary>
        public List<RESPONSE> CLAPP_OBTENER_VIG_BILLETE()
        {
            BaseDatos _conexion = new BaseDatos();

            RESPONSE response = new RESPONSE();

            try
            {
                _conexion.Conectar();

                _conexion.CrearComando("CLAPP_OBTENER_VIG_BILLETE", tipoComando.storedProcedure);
                response.response = _conexion.EjecutarEscalarCadena();

                
                return new List<RESPONSE>() { response };


            }
            catch (Exception ex)
            {
                // On failure the response is "" rather than "NO", so here an empty string stands
                // for failure as well as for an empty scalar.
                response.response = "";
                return new List<RESPONSE>() { response };
            }
            finally
            {
                _conexion.Desconectar();
            }
        }

        #endregion

        #endregion
    }
}

/*
 * Wraps one SqlConnection and one current SqlCommand that callers drive in a fixed order:
 * construct, Conectar, optionally ComenzarTransaccion, CrearComando, add parameters with
 * AsignarParametro, run one Ejecutar method, then ConfirmarTransaccion or CancelarTransaccion and
 * Desconectar. The constructor reads the connection string once. The first Conectar creates the
 * SqlConnection, and later calls reuse it. Each CrearComando replaces the previous command, so
 * parameters always go to the latest one. Because all state lives in fields, an instance serves
 * one sequence of calls at a time.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Configuration;

namespace Seldara.Web.Api.Datos
{
    public class BaseDatos
    {
        /// <summary>
        /// Stays null until the first Conectar; the null checks in isInicializate, Desconectar and
        /// Conectar rely on this.
        /// </summary>
        private SqlConnection Conexion;
        private SqlCommand Comando;
        private SqlDataAdapter Adapter;
        /// <summary>
        /// Set only while a transaction is open; commands that CrearComando makes during that span
        /// join it.
        /// </summary>
        private SqlTransaction Transaccion;
        private DataTable Tabla;

        public bool isInicializate
        {
            get { return Conexion != null; }
        }

        public bool isConnected
        {
            get
            {
                if (Conexion != null)
                {
                    // Any state other than Closed counts, so a Broken connection still reports
                    // true.
                    return !Conexion.State.Equals(ConnectionState.Closed);
                }
                return false;
            }
        }

        private string cadenaConexion = string.Empty;

        public BaseDatos()
        {
            Configurar();
        }

        private void Configurar()
        {
            try
            {
                var configurada = ConfigurationManager.ConnectionStrings["SELDARAWEB"];
                // If connectionStrings has no SELDARAWEB entry, the inline string is used instead
                // of failing.
                cadenaConexion = configurada != null ? configurada.ConnectionString :
                                    "Data Source=dbserver.example;" +    
                                    "Initial Catalog=SELDARAWEB;" +
                                    "User ID=<user>;" +
                                    "Password=<password>";
            }
            catch (ConfigurationException ex)
            {
                throw new Exception("Error al cargar la configuración del acceso a datos.",ex);
            }

        }

        public void Desconectar()
        {
            // Nothing to close when Conectar never ran (e.g. a parameter failed to parse before it).
            if (Conexion != null && Conexion.State.Equals(ConnectionState.Open))
                Conexion.Close();
        }

        public void Conectar()
        {
            // A second Conectar on a connection that is not Closed is refused instead of being
            // opened twice.
            if (Conexion != null)
            {
                if (!Conexion.State.Equals(ConnectionState.Closed))
                {
                    throw new Exception("La conexión ya se encuentra abierta.");
                }
            }

            try
            {
                // The connection is built once; later calls reopen the same object with the same
                // string.
                if (Conexion == null)
                {
                    Conexion = new SqlConnection();
                    Conexion.ConnectionString = cadenaConexion;
                }
                Conexion.Open();
            }
            catch (DataException ex)
            {
                throw new Exception("Error al conectarse a la base de datos.", ex);
            }
        }


        public void CrearComando(string sentenciaSQL, tipoComando tipo)
        {
            Comando = new SqlCommand();
            Comando.Connection = Conexion;
            // Zero removes the command timeout, so a long query waits for the server instead of
            // failing after the default 30 seconds.
            Comando.CommandTimeout = 0;
            if (tipo == tipoComando.Texto)
                Comando.CommandType = CommandType.Text;
            else
                Comando.CommandType = CommandType.StoredProcedure;
                
            Comando.CommandText = sentenciaSQL;
            // A command created before ComenzarTransaccion has no Transaction set, and SqlClient
            // refuses to execute it while that transaction is pending.
            if (Transaccion != null)
                Comando.Transaction = Transaccion;
        }
        public void AsignarParametro(string nombre, Byte[] valor)
        {
            // AddWithValue infers the SQL type from the CLR type of valor, and the overloads below
            // rely on the same inference.
            Comando.Parameters.AddWithValue(nombre, valor);
        }

        public void AsignarParametro(string nombre, int valor, ParameterDirection direction)
        {

            SqlParameter parametro = new SqlParameter(nombre, SqlDbType.Int, 2);
            parametro.Value = valor;
            parametro.Direction = direction;
            Comando.Parameters.Add(parametro);
        }

        public void AsignarParametro(string nombre, string valor, ParameterDirection direction)
        {

            // The VarChar size of 20 sets the buffer used for an output value; a longer value keeps its length.
            SqlParameter parametro = new SqlParameter(nombre, SqlDbType.VarChar, Math.Max(20, valor == null ? 0 : valor.Length));
            parametro.Value = valor;
            parametro.Direction = direction;
            Comando.Parameters.Add(parametro);
        }

        public void AsignarParametro(string nombre, string valor)
        {
            Comando.Parameters.AddWithValue(nombre, valor);
        }

        public void AsignarParametro(string nombre, int valor)
        {
            Comando.Parameters.AddWithValue(nombre, valor);
        }

        public void AsignarParametro(string nombre, long valor)
        {
            Comando.Parameters.AddWithValue(nombre, valor);
        }

        public void AsignarParametro(string nombre, double valor)
        {
            Comando.Parameters.AddWithValue(nombre, valor);
        }

        public void AsignarParametro(string nombre, SqlInt32 valor)
        {
            Comando.Parameters.AddWithValue(nombre, valor);
        }

        public void AsignarParametro(string nombre, SqlDouble valor)
        {
            Comando.Parameters.AddWithValue(nombre, valor);
        }

        public void AsignarParametro(string nombre, SqlDecimal valor)
        {
            Comando.Parameters.AddWithValue(nombre, valor);
        }

        public void AsignarParametro(string nombre, SqlString valor)
        {
            Comando.Parameters.AddWithValue(nombre, valor);
        }

        public void AsignarParametroFecha(string nombre, DateTime valor)
        {
            Comando.Parameters.AddWithValue(nombre, valor);
        }

        public void AsignarParametroFecha(string nombre, SqlDateTime valor)
        {
            Comando.Parameters.AddWithValue(nombre, valor);
        }

        public void AsignarParametro(string nombre, object valor)
        {
            Comando.Parameters.AddWithValue(nombre, valor);
        }

        public SqlDataReader EjecutarConsulta()
        {
            // The open reader keeps the connection busy; close it before running another command
            // here, unless the connection string enables MARS.
            return Comando.ExecuteReader();
        }

        public bool EjecutarEscalarBooleano()
        {
            bool resultado = false;
            
            try
            {
                var valor = Comando.ExecuteScalar();
                if (valor != null)
                {
                    // Only text that reads true or false parses. A bit column returns a bool whose
                    // text is True and gives true, but an int 1 gives "1", which fails and leaves
                    // false; null and DBNull also give false.
                    bool.TryParse(valor.ToString(), out resultado);
                }
            }
            catch (InvalidCastException ex)
            {
                throw new Exception("Error al ejecutar un bool.", ex);
            }

            return resultado;
        }
        public int EjecutarEscalar()
        {
            int resultado = 0;
            
            try
            {
                var valor = Comando.ExecuteScalar();
                if (valor != null)
                {
                    if (!(valor is bool))
                    {
                        // Convert.ToInt32 rounds half to even, so a decimal 2.5 returns 2 and 3.5
                        // returns 4; a DBNull result throws InvalidCastException, which the catch
                        // wraps.
                        return Convert.ToInt32(valor);


                    }
                    else
                        {
                        
                        Int32.TryParse(valor.ToString(), out resultado);
                    }
                }
            }
            catch (InvalidCastException ex)
            {
                throw new Exception("Error al ejecutar un escalar.", ex);
            }

            return resultado;
        }
        public string EjecutarEscalarCadena()
        {
            string resultado = string.Empty;

            try
            {
                var valor = Comando.ExecuteScalar();
                if (valor != null)
                {
                    // DBNull prints as an empty string, so a null scalar and a DBNull scalar both
                    // come back as empty.
                    resultado = valor.ToString();
                }
            }
            catch (InvalidCastException ex)
            {
                throw new Exception("Error al ejecutar un escalar.", ex);
            }

            return resultado;
        }

        public int EjecutarComando()
        {
            return Comando.ExecuteNonQuery();
        }

        public void EjecutarComando(string nomPara, ref int valorSalida)
        {
            Comando.ExecuteNonQuery();
            // nomPara must name a parameter added with Output or InputOutput direction. Its value
            // is read only after ExecuteNonQuery, and a DBNull there makes int.Parse throw
            // FormatException.
            valorSalida = int.Parse(Comando.Parameters[nomPara].Value.ToString());
        }     
        
        public void EjecutarComando(string nomPara, ref string valorSalida)
        {
            Comando.ExecuteNonQuery();
            // A DBNull output value comes back as an empty string.
            valorSalida = Comando.Parameters[nomPara].Value.ToString();
        }

        public void ComenzarTransaccion()
        {
            // Needs an open connection; if a transaction is already pending, calling again keeps
            // the existing one.
            if (Transaccion == null)
                Transaccion = Conexion.BeginTransaction();
        }

        public void ComenzarTransaccion2()
        {
            if (Transaccion == null)
                Transaccion = Conexion.BeginTransaction(IsolationLevel.ReadCommitted);
        }

        public void CancelarTransaccion()
        {
            if (Transaccion != null)
            {
                // Clearing the field after the rollback lets the next ComenzarTransaccion start a
                // fresh transaction.
                Transaccion.Rollback();
                Transaccion = null;
            }
        }

        public void ConfirmarTransaccion()
        {
            if (Transaccion != null)
            {
                // After the commit the field is null, so commands that CrearComando makes later
                // run without a transaction.
                Transaccion.Commit();
                Transaccion = null;
            }
        }

        public DataTable EjecutarConsultaTabla()
        {
            Adapter = new SqlDataAdapter(Comando);
            Tabla = new DataTable();
            // Fill opens the connection itself if it is closed and closes it again afterwards; a
            // connection that is already open stays open.
            Adapter.Fill(Tabla);
            return Tabla;
        }

        public SqlDataAdapter RegresaAdapter()
        {
            // Returns an adapter bound to the current command and replaces any earlier adapter
            // held in the field.
            Adapter = new SqlDataAdapter(Comando);
            return Adapter;
        }  

    }

    /// <summary>
    /// How CrearComando sends a statement: query is the name the inline SQL uses for plain text.
    /// </summary>
    public enum tipoComando
    {
        Texto,
        query = Texto,
        /// <summary>
        /// CrearComando treats every value other than Texto as StoredProcedure.
        /// </summary>
        storedProcedure
    }
}

/*
 * Creates, reads, edits and soft-deletes audit records in the AUDITORIA database, together with
 * each audit's warehouse links, its line items (rubros) and each rubro's grading catalog entries.
 * Every method makes its own BaseDatos, connects, runs parameterized statements through
 * CrearComando and AsignarParametro, and disconnects in finally. The multi-table writers open a
 * transaction, write the parent row first, read back its generated id and use it as the key for
 * the child rows. A failed check rolls back and returns an error text, while success commits and
 * returns "OK". Write methods return exception text instead of throwing, the two readers rethrow,
 * and reads keep only rows whose ESTATUS is 1.
 */
using Seldara.Web.Api.Datos;
using Seldara.Web.Api.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Runtime.Remoting.Contexts;
using System.Security.Cryptography;

namespace Seldara.Web.Vale.Repositorio
{
    public partial class Repo
    {
        //AUDITORIA
        public string auditoriaCatalogo(AUDITORIA_CATALOGO audetCat)
        {
            // Creates one audit with its warehouses, rubros and rubro gradings. The result is
            // "OK", a short error message or an exception's text, so callers must compare against
            // "OK" to detect success. bd is created before the try so that finally can always
            // disconnect it.
            BaseDatos bd= new BaseDatos();
            try
            {
                bd.Conectar();
                // The transaction starts before the first insert so that a failure at any later
                // step can roll back the audit row and every child row written up to that point.
                bd.ComenzarTransaccion();

                int idCat = audetCat.ID_CAT_REPORTE;

                string nameAud = audetCat.AUDITORIA;

                int idUsuarioAlta = audetCat.USUARIO_ALTA;
                
                // The insert and the lookup run as one batch. The GETDATE() value is captured once
                // in @Existingdate and used both as FECHA_ALTA and in the WHERE, so the SELECT
                // finds the row just inserted by matching its name, that exact timestamp and the
                // user.
                string query = "declare @Existingdate datetime Set @Existingdate=GETDATE(); "
                    + "INSERT INTO AUDITORIA.DBO.AUDITORIAS("
                    + "ID_CAT_REPORTE,"
                    + "FECHA_ALTA,"
                    + "USUARIO_ALTA,"
                    + "AUDITORIA,"
                    + "ESTATUS"
                    + ") VALUES ("
                    + "@ID_CAT_REPORTE, "
                    + "@Existingdate, "
                    + "@USUARIO_ALTA, "
                    + "@AUDITORIA, "
                    + "@ESTATUS"
                    + ");"
                    + "Select ID_AUDITORIA from AUDITORIA.DBO.AUDITORIAS where AUDITORIA = @AUDITORIA AND FECHA_ALTA = @Existingdate AND USUARIO_ALTA = @USUARIO_ALTA";

                bd.CrearComando(query, tipoComando.query);
                bd.AsignarParametro("@ID_CAT_REPORTE", idCat);
                bd.AsignarParametro("@USUARIO_ALTA", idUsuarioAlta);
                bd.AsignarParametro("@AUDITORIA", nameAud);
                // A new audit is always written with ESTATUS 1, the value that the read methods in
                // this class filter on.
                bd.AsignarParametro("@ESTATUS", 1);
                int idAuditoria = bd.EjecutarEscalar();
                
                // A zero id means the insert or the read-back did not produce a row, so nothing
                // written so far is kept.
                if(idAuditoria == 0)
                {
                    bd.CancelarTransaccion();
                    return "Error al insertar y seleccionar auditoria";
                }

                //arreglo almacenes 
                for (int index = 0; index < audetCat.ALMACEN.Count(); index++)
                {
                    Almacenes almacen = audetCat.ALMACEN[index];
                    // A single null entry in the list cancels the whole audit, including warehouse
                    // links already inserted for earlier entries.
                    if(almacen != null)
                    {
                        string queryIntAlmAud = "insert into AUDITORIA.DBO.ALMACENES_AUDITORIA ("
                             + "ID_AUDITORIA,"
                             + "NUMALM,"
                             + "USUARIO_ALTA, "
                             + "FECHA_ALTA,"
                             + "ESTATUS) "
                             + "VALUES("
                             + "@ID_AUDITORIA, "
                             + "@NUMALM, "
                             + "@USUARIO_ALTA, "
                             + "GETDATE(), "
                             + "@ESTATUS);";
                        
                        // Each statement is built with CrearComando and then given its parameters,
                        // all on the same bd and inside the transaction begun above.
                        bd.CrearComando(queryIntAlmAud, tipoComando.query);
                        bd.AsignarParametro("@ID_AUDITORIA", idAuditoria);
                        bd.AsignarParametro("@NUMALM", almacen.NUMALM);
                        bd.AsignarParametro("@USUARIO_ALTA", idUsuarioAlta);
                        bd.AsignarParametro("@ESTATUS", 1);

                        // EjecutarComando's result is treated as the affected row count, and zero
                        // is treated as a failed insert.
                        if(bd.EjecutarComando() == 0)
                        {
                            bd.CancelarTransaccion();
                            return "Error al insertar auditoria en almacenes";
                        }
                    }
                    else
                    {
                        bd.CancelarTransaccion();
                        return "Error al utilizar objeto almacenes";
                    }
                    
                }

                //arreglo de rubros
                for (int index = 0; index < audetCat.RUBROS.Count(); index++)
                {
                    Rubs rubro = audetCat.RUBROS[index];

                    // Uses the same insert-then-read-back pattern as the audit row. The new
                    // ID_RUBRO is found by rubro text, the captured timestamp and the user.
                    string queryIntRubro = "declare @Existingdate datetime Set @Existingdate=GETDATE();"
                    + "insert into AUDITORIA.DBO.RUBROS "
                            + "(FECHA_ALTA, "
                            + "USUARIO_ALTA, "
                            + "RUBRO,"
                            + "ESTATUS) "
                            + "VALUES"
                            + "(@Existingdate, "
                            + "@USUARIO_ALTA, "
                            + "@RUBRO,"
                            + "@ESTATUS);"
                    + "select ID_RUBRO FROM  AUDITORIA.DBO.RUBROS WHERE RUBRO = @RUBRO AND FECHA_ALTA = @Existingdate AND USUARIO_ALTA = @USUARIO_ALTA";

                    bd.CrearComando(queryIntRubro, tipoComando.query);
                    bd.AsignarParametro("@USUARIO_ALTA", idUsuarioAlta);
                    bd.AsignarParametro("@RUBRO", rubro.RUBRO);
                    bd.AsignarParametro("@ESTATUS", 1);

                    int IdRubro = bd.EjecutarEscalar();

                    if (IdRubro != 0)
                    {
                        string queryIntAudRub = "insert into AUDITORIA.DBO.AUDITORIAS_RUBROS("
                            + "ID_AUDITORIA,"
                            + "ID_RUBRO, "
                            + "USUARIO_ALTA,"
                            + "FECHA_ALTA,"
                            + "ESTATUS)"
                            + "VALUES ("
                            + "@ID_AUDITORIA, "
                            + "@ID_RUBRO, "
                            + "@USUARIO_ALTA,"
                            + "GETDATE(), "
                            + "@ESTATUS);";

                        bd.CrearComando(queryIntAudRub, tipoComando.query);
                                                
                        bd.AsignarParametro("@ID_AUDITORIA",idAuditoria);
                        bd.AsignarParametro("@ID_RUBRO", IdRubro);
                        bd.AsignarParametro("@USUARIO_ALTA", idUsuarioAlta);
                        bd.AsignarParametro("@ESTATUS", 1);

                        // A rubro with no CALIFIS list stops the method with this message. The
                        // link statement built above has not been executed at this point.
                        if (rubro.CALIFIS == null)
                        {
                            return "Calificaciones null";
                        }

                        // Gradings are inserted only when the link insert reports at least one
                        // row. If it reports zero, the loop moves on to the next rubro without
                        // returning an error.
                        if( bd.EjecutarComando() > 0)
                        {

                            for (int indexCali = 0; indexCali < rubro.CALIFIS.Count(); indexCali++)
                            {
                                int IdCatCali = rubro.CALIFIS[indexCali].ID_CAT_CALIFICACION;
                                // Every grading must carry a non-zero catalog id. For example, a
                                // rubro with gradings {4, 0} inserts grading 4, then reaches 0 and
                                // rolls back the entire audit.
                                if(IdCatCali != 0)
                                {
                                    string queryIntRubCali = "INSERT INTO AUDITORIA.DBO.RUBROS_CALIFICACIONES "
                                        + "(ID_RUBRO,"
                                        + "ID_CAT_CALIFICACION, "
                                        + "FECHA_ALTA,"
                                        + "USUARIO_ALTA,"
                                        + "ESTATUS)"
                                        + "VALUES (@ID_RUBRO,"
                                        + "@ID_CAT_CALIFICACION,"
                                        + "GETDATE(),"
                                        + "@USUARIO_ALTA, @ESTATUS)";

                                    bd.CrearComando(queryIntRubCali, tipoComando.query);

                                    bd.AsignarParametro("@ID_RUBRO", IdRubro);
                                    bd.AsignarParametro("@ID_CAT_CALIFICACION", IdCatCali);
                                    bd.AsignarParametro("@USUARIO_ALTA", idUsuarioAlta);
                                    bd.AsignarParametro("@ESTATUS", 1);

                                    if (bd.EjecutarComando() == 0)
                                    {
                                        bd.CancelarTransaccion();
                                        return "Error al insertar Rubros calificaciones";
                                    }

                                }
                                else
                                {
                                    bd.CancelarTransaccion();
                                    return "Error id_cat";
                                }

                             }

                         }

                   }
                   else
                   {
                     bd.CancelarTransaccion();
                     return "Error al insertar y seleccionar rubros";
                   }

               }//FIN FOR DE RUBROS
                // The commit happens only after every warehouse, rubro and grading has been
                // written.
                bd.ConfirmarTransaccion();

                return "OK";
            }catch (Exception e)
            {
                return e.ToString();
            }finally
            {
                // Runs on every exit path, including the early returns after CancelarTransaccion
                // and the return from the catch.
                bd.Desconectar();
            }
        }


        public DATOS_AUDITORIA_EDITAR selectCatalogoAuditoriaEditar()
        {
            // Loads two independent lists into one DATOS_AUDITORIA_EDITAR: active audits and
            // active report catalog entries. The method only reads, so no transaction is opened.
            BaseDatos bd = new BaseDatos();
            try
            {
                DATOS_AUDITORIA_EDITAR datos = new DATOS_AUDITORIA_EDITAR();
                bd.Conectar();

                string queryAud = "SELECT ID_AUDITORIA,AUDITORIA,ID_CAT_REPORTE FROM AUDITORIA.DBO.AUDITORIAS  WHERE ESTATUS = 1";
                bd.CrearComando(queryAud, tipoComando.query);

                // A DBNull column becomes 0 or an empty string. Any other value is converted to
                // text and parsed with Convert.ToInt32, so a non-numeric value throws and reaches
                // the catch.
                datos.audet = bd.EjecutarConsultaTabla().AsEnumerable().Select(item => new auditoria
                {
                    ID_AUDITORIA = item["ID_AUDITORIA"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_AUDITORIA"].ToString()),
                    AUDITORIA = item["AUDITORIA"] == DBNull.Value ? string.Empty : item["AUDITORIA"].ToString(),
                    ID_CAT_REPORTE = item["ID_CAT_REPORTE"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_CAT_REPORTE"].ToString())
                }).ToList();

                string queryRep = "SELECT ID_CAT_REPORTE, NOMBRE, DESCRIPCION FROM AUDITORIA.DBO.CAT_REPORTES WHERE ESTATUS = 1";
                bd.CrearComando(queryRep, tipoComando.query);

                // Runs on the same open connection as the audit query, with a new command built by
                // CrearComando.
                datos.reportes = bd.EjecutarConsultaTabla().AsEnumerable().Select(item => new catReportes
                {
                    ID_CAT_REPORTE = item["ID_CAT_REPORTE"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_CAT_REPORTE"].ToString()),
                    NOMBRE = item["NOMBRE"] == DBNull.Value ? string.Empty : item["NOMBRE"].ToString(),
                    DESCRIPCION = item["DESCRIPCION"] == DBNull.Value ? string.Empty : item["DESCRIPCION"].ToString()
                }).ToList();

                return datos;
            }
            catch (Exception e)
            {
                // Unlike the write methods, read failures propagate to the caller as exceptions
                // instead of being returned as text.
                throw e;
            }
            finally
            {
                bd.Desconectar();
            }
        }

        public DATOS_RUBROS_ALMACENES_AUDITORIA selectRubrosAlmacenesUpdateAuditoria(int ID_AUDITORIA)
        {
            // For one audit, gathers its active warehouses with their branch names, its active
            // rubros, and the active gradings of each rubro.
            BaseDatos bd = new BaseDatos();
            try
            {
                DATOS_RUBROS_ALMACENES_AUDITORIA datos = new DATOS_RUBROS_ALMACENES_AUDITORIA();
                bd.Conectar();

                // The inner join with sucursal drops any linked warehouse that has no matching
                // sucursal row. Only links with ESTATUS 1 are returned.
                string queryAud = "select aa.NUMALM, s.sucursal from auditoria.dbo.almacenes_auditoria as aa inner join auditoria.dbo.sucursal as s on s.numalm = aa.numalm where id_auditoria = @ID_AUDITORIA and aa.ESTATUS = 1";
                
                bd.CrearComando(queryAud, tipoComando.query);
                bd.AsignarParametro("@ID_AUDITORIA", ID_AUDITORIA);

                datos.almacenes = bd.EjecutarConsultaTabla().AsEnumerable().Select(item => new SOLO_ALMACENES_AUDITORIA
                {
                    NUMALM = item["NUMALM"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMALM"].ToString()),
                    SUCURSAL = item["SUCURSAL"] == DBNull.Value ? string.Empty : item["SUCURSAL"].ToString()
                }).ToList();
                                
                // Filters on the link's status (ar.ESTATUS), not on the RUBROS row's own status.
                // Rubros removed through eliminarRubro or an edit therefore disappear from this
                // list.
                string queryRub = "select r.ID_RUBRO, RUBRO from auditoria.dbo.rubros as r inner join  auditoria.dbo.AUDITORIAS_RUBROS as ar on r.ID_RUBRO = ar.ID_RUBRO where ID_AUDITORIA = @ID_AUDITORIA and ar.ESTATUS = 1";

                bd.CrearComando(queryRub, tipoComando.query);
                bd.AsignarParametro("@ID_AUDITORIA", ID_AUDITORIA);

                datos.rubros = bd.EjecutarConsultaTabla().AsEnumerable().Select(item => new RUBROS_AUDITORIA_UPDATE
                {
                    ID_RUBRO = item["ID_RUBRO"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_RUBRO"].ToString()),
                    RUBRO = item["RUBRO"] == DBNull.Value ? string.Empty : item["RUBRO"].ToString()
                }).ToList();


                //OBTENER LAS CALIFICACIONES
               for(int index = 0; index < datos.rubros.Count() ; index++)
                {
                    // The nested join first pairs CAT_CALIFICACION with its group, and then joins
                    // that result to RUBROS_CALIFICACIONES. A grading is returned only when both
                    // the rubro link and its group have ESTATUS 1.
                    string queryCalis = "select rc.ID_CAT_CALIFICACION, cc.CALIFICACION " +
                        "from AUDITORIA.dbo.RUBROS_CALIFICACIONES as rc " +
                        " inner join AUDITORIA.dbo.CAT_CALIFICACION as cc " +
                            "INNER JOIN AUDITORIA.DBO.GRUPOS_CAT_CALIFICACIONES AS gcc " +
                            "on gcc.ID_GRUPO_CALIFICACION = cc.ID_GRUPO_CALIFICACION " +
                        "on cc.ID_CAT_CALIFICACION = rc.ID_CAT_CALIFICACION " +
                        "where ID_RUBRO = @ID_RUBRO and rc.ESTATUS = 1" +
                        " AND gcc.ESTATUS = 1";

                    // Gradings are fetched with one query per rubro. For example, 5 rubros cost 2
                    // + 5 = 7 queries on the same connection.
                    bd.CrearComando(queryCalis, tipoComando.query);
                    bd.AsignarParametro("@ID_RUBRO", datos.rubros[index].ID_RUBRO);
                    // ToList runs the projection immediately, so the lambda reads
                    // datos.rubros[index] while index still points at the current rubro.
                    List<CAT_CALIFICACION_AUDITORIA> califs = bd.EjecutarConsultaTabla().AsEnumerable().Select(item => new CAT_CALIFICACION_AUDITORIA{
                        ID_CAT_CALIFICACION = item["ID_CAT_CALIFICACION"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_CAT_CALIFICACION"].ToString()),
                        CALIFICACION = item["CALIFICACION"] == DBNull.Value ? string.Empty : item["CALIFICACION"].ToString(),
                        ID_RUBRO = datos.rubros[index].ID_RUBRO
                    }).ToList();
                    // The lookup always finds at least the current element. When the same ID_RUBRO
                    // appears twice in the list, only the first entry receives a CALIFIS list.
                    datos.rubros.Where(x => x.ID_RUBRO == datos.rubros[index].ID_RUBRO).FirstOrDefault().CALIFIS = califs;
                }
                return datos;
            }
            catch (Exception e)
            {
                throw (e);
            }
            finally
            {
                bd.Desconectar();
            }
        }

        

        public string insertUpdateAuditoria(INSERT_UPDATE_AUDITORIA infoAudet)
        {
            // Applies an edit to an existing audit in one transaction. The header is updated
            // first. Then each warehouse, rubro and grading is either inserted or has its status
            // changed, depending on its NUEVO flag.
            BaseDatos bd = new BaseDatos();
            try
            {

                int ID_AUDITORIA = infoAudet.ID_AUDITORIA;

                string nombreAudit = infoAudet.AUDITORIA;

                int cat_reporte = infoAudet.ID_CAT_REPORTE;

                int ID_USUARIO = infoAudet.USUARIO_MODIFICA;

                bd.Conectar();

                bd.ComenzarTransaccion();

                // Changes the name, report and modifier but leaves the header's ESTATUS as it is.
                // An ID_AUDITORIA that matches no row returns "Error update auditoria" before any
                // child row is touched.
                string queryUpdateAud = "update AUDITORIA.dbo.AUDITORIAS "
                    + "set AUDITORIA = @AUDITORIA,"
                    + "ID_CAT_REPORTE = @ID_CAT_REPORTE,"
                    + "FECHA_MODIFICA = GETDATE(),"
                    + "USUARIO_MODIFICA = @USUARIO_MODIFICA where ID_AUDITORIA = @ID_AUDITORIA";
                bd.CrearComando(queryUpdateAud, tipoComando.query);

                bd.AsignarParametro("@AUDITORIA", nombreAudit);
                bd.AsignarParametro("@ID_CAT_REPORTE", cat_reporte);
                bd.AsignarParametro("@USUARIO_MODIFICA", ID_USUARIO);
                bd.AsignarParametro("@ID_AUDITORIA", ID_AUDITORIA);

                if(bd.EjecutarComando() == 0)
                {
                    bd.CancelarTransaccion();
                    return "Error update auditoria";
                }

                //update almacenes.
                for(int index = 0; index< infoAudet.ALMACEN.Count(); index++)
                {
                    INSERT_UPDATE_AUDITORIA.Almacenes almacenAud = infoAudet.ALMACEN[index];

                    // A warehouse with NUEVO true gets a new link row carrying the status from the
                    // request. Otherwise the existing link, matched by audit and NUMALM, has its
                    // status overwritten. Any status other than 1 hides the link from
                    // selectRubrosAlmacenesUpdateAuditoria.
                    if (almacenAud.NUEVO == true)
                    {
                        //insert 
                        string queryIntAlmAud = "INSERT INTO AUDITORIA.DBO.ALMACENES_AUDITORIA (ID_AUDITORIA,"
                            + "NUMALM,"
                            + "USUARIO_ALTA,"
                            + "FECHA_ALTA,"
                            + "ESTATUS)"
                            + "VALUES (@ID_AUDITORIA, @NUMALM,"
                            + "@USUARIO_ALTA,"
                            + "GETDATE(),"
                            + "@ESTATUS)";

                        bd.CrearComando(queryIntAlmAud, tipoComando.query);

                        bd.AsignarParametro("@ID_AUDITORIA", ID_AUDITORIA);
                        bd.AsignarParametro("@NUMALM", almacenAud.NUMALM);
                        bd.AsignarParametro("@USUARIO_ALTA", ID_USUARIO);
                        bd.AsignarParametro("@ESTATUS", almacenAud.ESTATUS);

                        if (bd.EjecutarComando() == 0)
                        {
                            bd.CancelarTransaccion();
                            return "Error en insert de almacen auditoria";
                        }

                    }
                    else
                    {

                        //update
                        string queryUpAlmAud = "UPDATE AUDITORIA.DBO.ALMACENES_AUDITORIA SET ESTATUS = @ESTATUS,"
                            + "USUARIO_MODIFICA = @USUARIO_MODIFICA,"
                            + "FECHA_MODIFICA = GETDATE() "
                            + "WHERE ID_AUDITORIA = @ID_AUDITORIA AND NUMALM = @NUMALM";

                        bd.CrearComando(queryUpAlmAud, tipoComando.query);

                        bd.AsignarParametro("@USUARIO_MODIFICA", ID_USUARIO);
                        bd.AsignarParametro("@ESTATUS", almacenAud.ESTATUS);
                        bd.AsignarParametro("@ID_AUDITORIA", ID_AUDITORIA);
                        bd.AsignarParametro("@NUMALM", almacenAud.NUMALM);

                        // Zero affected rows means there is no link for that warehouse yet, and
                        // the whole edit is rolled back. A warehouse that is not yet linked must
                        // be sent with NUEVO true.
                        if(bd.EjecutarComando() == 0)
                        {
                            bd.CancelarTransaccion();
                            return "Error update almacen auditoria";
                        }

                    }

                }//fin de for

                for(int index = 0; index < infoAudet.RUBROS.Count(); index++)
                {
                    INSERT_UPDATE_AUDITORIA.Rubs rubro = infoAudet.RUBROS[index];
                    // A new rubro follows the same insert, read-back and link sequence as
                    // auditoriaCatalogo. The rubro row and its link take ESTATUS from the request,
                    // while its gradings are always written with 1.
                    if (rubro.NUEVO == true)
                    {
                        //crear registro en RUBROS
                        string queryIntRubro = "declare @Existingdate datetime Set @Existingdate=GETDATE();"
                              + "insert into AUDITORIA.DBO.RUBROS "
                            + "(FECHA_ALTA, "
                            + "USUARIO_ALTA, "
                            + "RUBRO,"
                            + "ESTATUS) "
                            + "VALUES"
                            + "(@Existingdate, "
                            + "@USUARIO_ALTA, "
                            + "@RUBRO,"
                            + "@ESTATUS);"
                        + "select ID_RUBRO FROM  AUDITORIA.DBO.RUBROS WHERE RUBRO = @RUBRO AND FECHA_ALTA = @Existingdate AND USUARIO_ALTA = @USUARIO_ALTA";

                        bd.CrearComando(queryIntRubro, tipoComando.query);
                        bd.AsignarParametro("@USUARIO_ALTA", ID_USUARIO);
                        bd.AsignarParametro("@RUBRO", rubro.RUBRO);
                        bd.AsignarParametro("@ESTATUS", rubro.ESTATUS);

                        int IdRubro = bd.EjecutarEscalar();

                        // When the read-back id is zero, this rubro is skipped without an error
                        // and the loop continues with the next one.
                        if(IdRubro != 0)
                        {
                            //crear registro en AUDITORIAS_RUBROS
                            string queryIntAudRub = "insert into AUDITORIA.DBO.AUDITORIAS_RUBROS("
                            + "ID_AUDITORIA,"
                            + "ID_RUBRO, "
                            + "USUARIO_ALTA,"
                            + "FECHA_ALTA,"
                                    + "ESTATUS)"
                                    + "VALUES ("
                                    + "@ID_AUDITORIA, "
                                    + "@ID_RUBRO, "
                                    + "@USUARIO_ALTA,"
                                    + "GETDATE(), "
                                    + "@ESTATUS);";
                            bd.CrearComando(queryIntAudRub, tipoComando.query);
                            
                            bd.AsignarParametro("@ID_AUDITORIA", ID_AUDITORIA);
                            bd.AsignarParametro("@ID_RUBRO", IdRubro);
                            bd.AsignarParametro("@USUARIO_ALTA", ID_USUARIO);
                            bd.AsignarParametro("@ESTATUS", rubro.ESTATUS);



                            // Unlike the matching check in auditoriaCatalogo, this path rolls back
                            // before returning.
                            if (rubro.CALIFIS == null)
                            {
                                bd.CancelarTransaccion();
                                return "Calificaciones null";
                            }

                            // Gradings are inserted only when the link insert reports a row.
                            // Otherwise the rubro's gradings are skipped.
                            if(bd.EjecutarComando() > 0) {

                                for(int indexCali = 0; indexCali < rubro.CALIFIS.Count(); indexCali++)
                                {
                                    int IdCatCali = rubro.CALIFIS[indexCali].ID_CAT_CALIFICACION;
                                    if(IdCatCali != 0)
                                    {
                                        //crear registro en RUBROS_CALIFICACIONES
                                        string queryIntRubCali = "INSERT INTO AUDITORIA.DBO.RUBROS_CALIFICACIONES "
                                            + "(ID_RUBRO,"
                                            + "ID_CAT_CALIFICACION, "
                                            + "FECHA_ALTA,"
                                            + "USUARIO_ALTA,"
                                            + "ESTATUS)"
                                            + "VALUES (@ID_RUBRO,"
                                            + "@ID_CAT_CALIFICACION,"
                                            + "GETDATE(),"
                                            + "@USUARIO_ALTA, @ESTATUS)";

                                        bd.CrearComando(queryIntRubCali, tipoComando.query);

                                        bd.AsignarParametro("@ID_RUBRO", IdRubro);
                                        bd.AsignarParametro("@ID_CAT_CALIFICACION", IdCatCali);
                                        bd.AsignarParametro("@USUARIO_ALTA", ID_USUARIO);
                                        bd.AsignarParametro("@ESTATUS", 1);

                                        if (bd.EjecutarComando() == 0)
                                        {
                                            bd.CancelarTransaccion();
                                            return "Error al insertar Rubros calificaciones";
                                        }

                                    }
                                    else
                                    {
                                        bd.CancelarTransaccion();
                                        return "Error id_cat";
                                    }

                                }

                            }

                        }


                    }
                    else
                    {
                        // For an existing rubro, only the link row for this audit has its status
                        // changed. The RUBROS row itself is not modified.
                        string queryUpAudRub = "UPDATE AUDITORIA.DBO.AUDITORIAS_RUBROS SET ESTATUS = @ESTATUS, "
                            + "FECHA_MODIFICA = GETDATE(), USUARIO_MODIFICA = @USUARIO_MODIFICA "
                            + "where ID_AUDITORIA = @ID_AUDITORIA and ID_RUBRO = @ID_RUBRO";

                        bd.CrearComando(queryUpAudRub, tipoComando.query);

                        bd.AsignarParametro("@ESTATUS", rubro.ESTATUS);
                        bd.AsignarParametro("@USUARIO_MODIFICA", ID_USUARIO);
                        bd.AsignarParametro("@ID_AUDITORIA", ID_AUDITORIA);
                        bd.AsignarParametro("@ID_RUBRO", rubro.ID_RUBRO);

                        if(bd.EjecutarComando() == 0)
                        {
                            bd.CancelarTransaccion();
                            return "Error update auditoria rubros";
                        }

                        // This check runs after the link update, so the rollback also undoes that
                        // update and every earlier change in this call.
                        if (rubro.CALIFIS == null)
                        {
                            bd.CancelarTransaccion();
                            return "Calificaciones null";
                        }

                        for(int indexCali = 0; indexCali < rubro.CALIFIS.Count(); indexCali++)
                        {
                            INSERT_UPDATE_AUDITORIA.CALS calif = rubro.CALIFIS[indexCali];

                            // A new grading on an existing rubro is keyed by the rubro id sent in
                            // the request, because no new RUBROS row is created on this path.
                            if(calif.NUEVO == true)
                            {
                                //crear registro en RUBROS_CALIFICACIONES
                                string queryIntRubCali = "INSERT INTO AUDITORIA.DBO.RUBROS_CALIFICACIONES (ID_RUBRO, ID_CAT_CALIFICACION," +
                                    " FECHA_ALTA, USUARIO_ALTA, ESTATUS) VALUES (@ID_RUBRO, @ID_CAT_CALIFICACION, GETDATE(), @USUARIO_ALTA, @ESTATUS)";

                                bd.CrearComando(queryIntRubCali, tipoComando.query);

                                bd.AsignarParametro("@ID_RUBRO", rubro.ID_RUBRO);
                                bd.AsignarParametro("@ID_CAT_CALIFICACION", calif.ID_CAT_CALIFICACION);
                                bd.AsignarParametro("@USUARIO_ALTA", ID_USUARIO);
                                bd.AsignarParametro("@ESTATUS", 1);

                                if (bd.EjecutarComando() == 0)
                                {
                                    bd.CancelarTransaccion();
                                    return "Error insert rubro calificacion";
                                }

                            }
                            else
                            {
                                // The update is keyed by rubro and catalog id only, so it changes
                                // every RUBROS_CALIFICACIONES row for that pair. Zero matched rows
                                // rolls back the whole edit.
                                string queryUpRubCal = "UPDATE AUDITORIA.DBO.RUBROS_CALIFICACIONES SET ESTATUS = @ESTATUS, USUARIO_MODIFICA = @USUARIO_MODIFICA, FECHA_MODIFICA = GETDATE()"
                                    + " WHERE ID_RUBRO = @ID_RUBRO AND ID_CAT_CALIFICACION = @ID_CAT_CALIFICACION";

                                bd.CrearComando(queryUpRubCal, tipoComando.query);

                                bd.AsignarParametro("@USUARIO_MODIFICA", ID_USUARIO);
                                bd.AsignarParametro("@ESTATUS", calif.ESTATUS);
                                bd.AsignarParametro("@ID_RUBRO", rubro.ID_RUBRO);
                                bd.AsignarParametro("@ID_CAT_CALIFICACION", calif.ID_CAT_CALIFICACION);

                                if (bd.EjecutarComando() == 0)
                                {
                                    bd.CancelarTransaccion();
                                    return "Error update rubros calificaciones";
                                }

                                
                            }
                        }
                     }
                }//fin de for
                
                // Commits only when the header, all warehouses, all rubros and all gradings
                // succeeded. An empty ALMACEN or RUBROS list still commits the header update.
                bd.ConfirmarTransaccion();
                return "OK";
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            finally
            {
                bd.Desconectar();
            }
        }
        
        public string eliminarAuditoria(int ID_AUDITORIA, int USUARIO_MODIFICA)
        {
            // Soft-deletes an audit by setting its header ESTATUS to 0. Warehouse, rubro and
            // grading links keep their own status. A single statement needs no transaction.
            BaseDatos bd = new BaseDatos();

            try
            {
                bd.Conectar();

                string queryDelAd = "UPDATE AUDITORIA.DBO.AUDITORIAS SET ESTATUS = @ESTATUS, FECHA_MODIFICA = GETDATE(), USUARIO_MODIFICA = @USUARIO_MODIFICA WHERE ID_AUDITORIA= @ID_AUDITORIA";

                bd.CrearComando(queryDelAd, tipoComando.query);

                bd.AsignarParametro("@ESTATUS", 0);
                bd.AsignarParametro("@USUARIO_MODIFICA", USUARIO_MODIFICA);
                bd.AsignarParametro("@ID_AUDITORIA", ID_AUDITORIA);

                // Zero rows means no audit has that ID_AUDITORIA. The caller gets "Error update"
                // and nothing changes.
                if(bd.EjecutarComando() == 0)
                {
                    return "Error update";
                }

                return "OK";
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            finally
            {
                bd.Desconectar();
            }
        }

        public string eliminarRubro(ELIMINAR_RUBRO_AUDITORIA er)
        {
            // Sets ESTATUS 0 on the AUDITORIAS_RUBROS links of each given rubro, all inside one
            // transaction. An empty ID_RUBROS list commits without changes and returns "OK".
            BaseDatos bd = new BaseDatos();
            try
            {
                bd.Conectar();
                bd.ComenzarTransaccion();
                foreach(int IdRubro in er.ID_RUBROS)
                {
                    // The WHERE matches ID_RUBRO alone, so every audit link of that rubro is
                    // deactivated, not just the link for one audit.
                    string queryDelRu = "UPDATE AUDITORIA.DBO.AUDITORIAS_RUBROS SET ESTATUS = @ESTATUS, FECHA_MODIFICA = GETDATE(), USUARIO_MODIFICA = @USUARIO_MODIFICA WHERE ID_RUBRO = @ID_RUBRO";

                    bd.CrearComando(queryDelRu, tipoComando.query);

                    bd.AsignarParametro("@ESTATUS", 0);
                    bd.AsignarParametro("@USUARIO_MODIFICA", er.ID_USUARIO);
                    bd.AsignarParametro("@ID_RUBRO", IdRubro);
                    
                    // Any id that matches no link rolls back the updates already made for earlier
                    // ids in the list.
                    if(bd.EjecutarComando() == 0)
                    {
                        bd.CancelarTransaccion();
                        return "Error delete";
                    }
                    
                }
                bd.ConfirmarTransaccion();
                return "OK";
            }
            catch(Exception e)
            {
                return e.ToString();
            }
            finally
            {
                bd.Desconectar();
            }
        }

        public string gruposCalificacionesNuevo (GRUPO_CALIFICACIONES_NUEVO grupo)
        {
            // Creates a grading group only when no active group already has the same name. It
            // returns "Grupo existente", "OK", "NO" or the exception text.
            BaseDatos bd = new BaseDatos();

            try
            {
                bd.Conectar();

                // Only groups with ESTATUS 1 block creation, so an inactive group with the same
                // name does not prevent a new one.
                string queryExiGr = "SELECT ID_GRUPO_CALIFICACION FROM auditoria.dbo.GRUPOS_CAT_CALIFICACIONES WHERE GRUPO = @GRUPO AND ESTATUS = 1";

                bd.CrearComando(queryExiGr, tipoComando.query);

                bd.AsignarParametro("@GRUPO", grupo.GRUPO);
                // A zero result is taken to mean that no active group has this name.
                if(bd.EjecutarEscalar() == 0)
                {
                    // Inserts the group and reads its id back in one batch, matching on name and
                    // the captured timestamp but not on the user. No transaction is opened around
                    // the check and the insert.
                    string queryInsGr = "declare @Existingdate datetime Set @Existingdate=GETDATE();"
                                     + "insert into auditoria.dbo.GRUPOS_CAT_CALIFICACIONES (GRUPO, DESCRIPCION,"
                                     + "USUARIO_ALTA,FECHA_ALTA,ESTATUS) VALUES (@GRUPO, @DESCRIPCION, @USUARIO_ALTA, @Existingdate, @ESTATUS);"
                                     + "select ID_GRUPO_CALIFICACION from auditoria.dbo.GRUPOS_CAT_CALIFICACIONES where GRUPO = @GRUPO AND FECHA_ALTA = @Existingdate";

                    bd.CrearComando(queryInsGr, tipoComando.query);
                    // @GRUPO is bound again because CrearComando builds a new command for this
                    // batch.
                    bd.AsignarParametro("@GRUPO", grupo.GRUPO);
                    bd.AsignarParametro("@DESCRIPCION", grupo.DESCRIPCION);
                    bd.AsignarParametro("@USUARIO_ALTA", grupo.ID_USUARIO);
                    bd.AsignarParametro("@ESTATUS", 1);
                    
                    // A zero read-back is reported as "NO", while any non-zero id means the group
                    // was created.
                    if(bd.EjecutarEscalar() == 0)
                    {
                        return "NO";
                    }

                    return "OK";

                }
                return "Grupo existente";
            }
            catch(Exception e)
            {
                return e.ToString();
            }
            finally
            {
                bd.Desconectar();
            }
        }
    }
}

/*
 * Reads and writes store-audit data in the AUDITORIA database: active audits per store, each
 * audit's rubros and their allowed ratings, the rating and report catalogs, stores and a single
 * user, plus transactional creation and editing of rubros, saving a finished audit and storing its
 * photos. Every method creates its own BaseDatos, connects, builds one command at a time with
 * CrearComando followed by AsignarParametro, executes it and disconnects in finally. Writes are
 * wrapped in ComenzarTransaccion and ConfirmarTransaccion, with CancelarTransaccion on failure.
 * auditoriasTransaccionBool must run before insertFotografias, because the header id and the
 * per-rubro detail ids it returns are what each photo row is linked to.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;

using Seldara.Web.Api.Datos;
using Seldara.Web.Api.Models;

namespace Seldara.Web.Vale.Repositorio
{
    public partial class Repo
    {
        #region AUDITORIAS

        /// <summary>
        /// Returns one entry per active store-audit assignment. A row is kept only when both the
        /// assignment and the audit have estatus 1 and the store exists in SUCURSAL. Null columns
        /// become 0 or an empty string.
        /// </summary>
        public List<ALMACEN_AUDITORIAS> ALMACEN_AUDITOR()
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                #region SELECT
                string select = "select auditoria, r.numalm,s.SUCURSAL , r.id_auditoria, a.ID_CAT_REPORTE from auditoria.dbo.Almacenes_Auditoria as r inner join  auditoria.dbo.Auditorias as a on a.id_auditoria = r.id_auditoria inner join AUDITORIA.dbo.SUCURSAL as s on r.NUMALM = s.NUMALM where r.estatus = 1 AND a.ESTATUS = 1";
                #endregion

                // Connecting comes before the command is built, and the finally block disconnects
                // whether mapping succeeds or throws.
                bd.Conectar();
                bd.CrearComando(select, tipoComando.query);

                // ToList maps every row before the return completes and before finally runs, so
                // the connection is still open while rows are read. Non-null values go through
                // ToString and Convert.ToInt32, so text that is not an integer throws
                // FormatException into the catch.
                return bd.EjecutarConsultaTabla().AsEnumerable()
                    .Select(item => new ALMACEN_AUDITORIAS
                    {
                        ID_AUDITORIA = item["ID_AUDITORIA"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_AUDITORIA"].ToString()),
                        NUMALM = item["NUMALM"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMALM"].ToString()),
                        AUDITORIA = item["AUDITORIA"] == DBNull.Value ? string.Empty : item["AUDITORIA"].ToString(),
                        ID_CAT_REPORTE = item["ID_CAT_REPORTE"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_CAT_REPORTE"].ToString())
                    }
                    ).ToList();
            }
            catch (Exception e)
            {
                // The bare throw passes the exception on unchanged, and finally still disconnects.
                throw;
            }
            finally
            {
                bd.Desconectar();
            }
        }

        /// <summary>
        /// For one audit, returns one row per rubro and rating pair, so a rubro with three active
        /// ratings appears three times with the same ID_RUBRO and RUBRO. The audit-rubro link, the
        /// rubro-rating link, the rating and its rating group must all have estatus 1. The RUBROS
        /// row's own estatus is not checked.
        /// </summary>
        public List<RUBROS_AUDITORIAS> RUBROS_AUDITORIA(int ID_AUDITORIA)
        {
            BaseDatos bd = new BaseDatos();

            try
            {
                // ID_AUDITORIA is an int and is appended as its decimal text. For example, 7
                // yields "WHERE AU.ID_AUDITORIA = 7 ".
                string select = "SELECT AU.ID_RUBRO, R.RUBRO,CA.ID_CAT_CALIFICACION,C.CALIFICACION " +
                                "FROM AUDITORIA.DBO.AUDITORIAS_RUBROS AS AU " +
                                "INNER JOIN AUDITORIA.DBO.RUBROS_CALIFICACIONES AS CA ON CA.ID_RUBRO = AU.ID_RUBRO " +
                                "INNER JOIN AUDITORIA.DBO.CAT_CALIFICACION AS C ON C.ID_CAT_CALIFICACION = CA.ID_CAT_CALIFICACION " +
                                "INNER JOIN AUDITORIA.DBO.RUBROS AS R ON R.ID_RUBRO = AU.ID_RUBRO " +
                                "inner join AUDITORIA.dbo.GRUPOS_CAT_CALIFICACIONES as gcc on gcc.ID_GRUPO_CALIFICACION = c.ID_GRUPO_CALIFICACION " +
                                "WHERE AU.ID_AUDITORIA = " + ID_AUDITORIA + " " +
                                "AND AU.ESTATUS = 1 AND CA.ESTATUS = 1 AND gcc.ESTATUS = 1 AND C.ESTATUS = 1";

                bd.Conectar();
                bd.CrearComando(select, tipoComando.query);

                return bd.EjecutarConsultaTabla().AsEnumerable()
                    .Select(item => new RUBROS_AUDITORIAS
                    {
                        RUBRO = item["RUBRO"] == DBNull.Value ? string.Empty : item["RUBRO"].ToString(),
                        ID_RUBRO = item["ID_RUBRO"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_RUBRO"].ToString()),
                        ID_CAT_CALIFICACION = item["ID_CAT_CALIFICACION"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_CAT_CALIFICACION"].ToString()),
                        CALIFICACION = item["CALIFICACION"] == DBNull.Value ? string.Empty : item["CALIFICACION"].ToString()
                    }
                    ).ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                bd.Desconectar();
            }
        }


        /// <summary>
        /// Creates a rubro, links it to an audit and attaches its allowed ratings. The result is
        /// "OK", one of the fixed error texts, the "already exists" message or an exception's text.
        /// Callers must compare against "OK" instead of catching exceptions.
        /// </summary>
        public string INSERT_RUBRO(RUBRO_NUEVO_CALIFICACION rbn)
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                bd.Conectar();

                // The duplicate check matches by rubro name within this one audit only. A name
                // already used under another audit still gets a fresh RUBROS row. This check runs
                // before the transaction starts.
                string validar_existencia = "select ID_AUDITORIA_RUBRO from AUDITORIA.dbo.AUDITORIAS_RUBROS ar inner join AUDITORIA.dbo.RUBROS r on ar.ID_RUBRO = r.ID_RUBRO where ID_AUDITORIA = @ID_AUDITORIA and RUBRO = @RUBRO";

                bd.CrearComando(validar_existencia, tipoComando.query);
                bd.AsignarParametro("@RUBRO", rbn.RUBRO);
                bd.AsignarParametro("@ID_AUDITORIA", rbn.ID_AUDITORIA);

                // 0 is read as "no link found". Any other value means the name is already linked
                // to this audit.
                int validar = bd.EjecutarEscalar();
                if (validar == 0) //SI NO EXISTE EL RUBRO PARA LA AUDITORÍA
                {
                    bd.ComenzarTransaccion();
                    // GETDATE is captured once in @Existingdate so that the insert and the
                    // following select use the identical timestamp. The new ID_RUBRO is then read
                    // back by matching the name together with that exact time.
                    string insert_rubros = "declare @Existingdate datetime; Set @Existingdate=GETDATE();insert into AUDITORIA.DBO.RUBROS(FECHA_ALTA, USUARIO_ALTA, RUBRO, ESTATUS) VALUES (@Existingdate, @USUARIO_ALTA, @RUBRO, @ESTATUS);" +
                                        "SELECT ID_RUBRO FROM AUDITORIA.DBO.RUBROS WHERE RUBRO = @RUBRO AND FECHA_ALTA = @Existingdate;";

                    // Each CrearComando is followed by its complete parameter set, which is why
                    // @RUBRO is assigned again here.
                    bd.CrearComando(insert_rubros, tipoComando.query);
                    bd.AsignarParametro("@USUARIO_ALTA", rbn.ID_USUARIO);
                    bd.AsignarParametro("@RUBRO", rbn.RUBRO);
                    bd.AsignarParametro("@ESTATUS", 1);

                    int ultimo_id_rubro = bd.EjecutarEscalar();


                    // A 0 readback means the new row was not found. The transaction is cancelled
                    // so that no partial rubro is left behind.
                    if (ultimo_id_rubro == 0)
                    {
                        bd.CancelarTransaccion();
                        return "Error insert rubro";
                    }
                    else
                    {
                        // This links the new rubro to the audit. EjecutarComando's affected-row
                        // count of 0 is treated as failure.
                        string insert_auditorias_rubros = "insert into AUDITORIA.DBO.AUDITORIAS_RUBROS(ID_AUDITORIA, ID_RUBRO, USUARIO_ALTA, FECHA_ALTA, ESTATUS) " +
                                                          "VALUES(@ID_AUDITORIA, @ID_RUBRO, @USUARIO_ALTA, GETDATE(), @ESTATUS)";

                        bd.CrearComando(insert_auditorias_rubros, tipoComando.query);
                        bd.AsignarParametro("@ID_AUDITORIA", rbn.ID_AUDITORIA);
                        bd.AsignarParametro("@ID_RUBRO", ultimo_id_rubro);
                        bd.AsignarParametro("@USUARIO_ALTA", rbn.ID_USUARIO);
                        bd.AsignarParametro("@ESTATUS", 1);

                        int aud_rub = bd.EjecutarComando();

                        if (aud_rub == 0)
                        {
                            bd.CancelarTransaccion();
                            return "Error insert auditoria_rubro";
                        }
                        else
                        {
                            // Inserts one active RUBROS_CALIFICACIONES row per entry in CALIS. The
                            // first failed insert cancels the transaction, which also undoes the
                            // rubro and its audit link. An empty CALIS skips the loop and commits
                            // a rubro with no ratings.
                            for (int i = 0; i < rbn.CALIS.Count(); i++)
                            {
                                string insert_rub_calif = "INSERT INTO AUDITORIA.DBO.RUBROS_CALIFICACIONES(ID_RUBRO, ID_CAT_CALIFICACION, FECHA_ALTA, USUARIO_ALTA, ESTATUS)" +
                                                          "VALUES(@ID_RUBRO, @ID_CAT_CALIFICACION, GETDATE(), @USUARIO_ALTA, @ESTATUS)";

                                bd.CrearComando(insert_rub_calif, tipoComando.query);
                                bd.AsignarParametro("@ID_RUBRO", ultimo_id_rubro);
                                bd.AsignarParametro("@ID_CAT_CALIFICACION", rbn.CALIS[i].ID_CAT_CALIFICACION);
                                bd.AsignarParametro("@USUARIO_ALTA", rbn.ID_USUARIO);
                                bd.AsignarParametro("@ESTATUS", 1);

                                if (bd.EjecutarComando() == 0)
                                {
                                    bd.CancelarTransaccion();
                                    return "Error insert rubro calificacion";
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            // Commit happens only after the rubro, the link and every rating
                            // insert have succeeded.
                            bd.ConfirmarTransaccion();
                            return "OK";
                        }//insert registro para la extabla auditoria_rubro
                    }//select ultimo id_rubro
                }
                else
                {
                    return "El rubro ya existe en la auditoría";
                }
            }
            catch (Exception e)
            {
                // The exception's text becomes the return value, so this method does not throw for
                // failures raised inside the try.
                return e.ToString();
            }
            finally
            {
                bd.Desconectar();
            }
        }

        /// <summary>
        /// Renames a rubro by id and then inserts or updates its rating links, all in one
        /// transaction. The rename changes the shared RUBROS row, so every audit linked to that
        /// rubro sees the new name. The return values follow the same pattern as INSERT_RUBRO.
        /// </summary>
        public string UPDATE_RUBRO(EDITAR_RUBRO rbn)
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                bd.Conectar();
                bd.ComenzarTransaccion();

                string update_rbn = "Update AUDITORIA.DBO.RUBROS set RUBRO = @RUBRO, USUARIO_MODIFICA = @USUARIO_MODIFICA, FECHA_MODIFICA = GETDATE() WHERE ID_RUBRO = @ID_RUBRO ";

                bd.CrearComando(update_rbn, tipoComando.query);
                bd.AsignarParametro("@RUBRO", rbn.RUBRO);
                bd.AsignarParametro("@USUARIO_MODIFICA", rbn.ID_USUARIO);
                bd.AsignarParametro("@ID_RUBRO", rbn.ID_RUBRO);


                // A count of 0 means no RUBROS row has this ID_RUBRO.
                if (bd.EjecutarComando() == 0)
                {
                    return "Error update rubro";
                }
                else
                {
                    // NUEVO chooses between inserting and updating, and an entry matching neither
                    // comparison is skipped. For example, CALIS [{id 3, NUEVO true, ESTATUS 1},
                    // {id 5, NUEVO false, ESTATUS 0}] adds an active link to rating 3 and sets
                    // rating 5's link to 0. Rating 5 then drops out of RUBROS_AUDITORIA, which
                    // requires CA.ESTATUS = 1.
                    if (rbn.CALIS.Count() > 0)
                    {
                        //recorrer las calificaciones, saber cual es el id_cat_calificacion insertar o editar
                        for (int i = 0; i < rbn.CALIS.Count(); i++)
                        {
                            if (rbn.CALIS[i].NUEVO == true)//es una calificacion nueva, solo insertar
                            {
                                string insert_rub_calif = "INSERT INTO AUDITORIA.DBO.RUBROS_CALIFICACIONES " +
                                                          "(ID_RUBRO, ID_CAT_CALIFICACION, FECHA_ALTA,USUARIO_ALTA,ESTATUS) " +
                                                          "VALUES (@ID_RUBRO, @ID_CAT_CALIFICACION, GETDATE(), @USUARIO_ALTA, @ESTATUS)";

                                bd.CrearComando(insert_rub_calif, tipoComando.query);
                                bd.AsignarParametro("@ID_RUBRO", rbn.ID_RUBRO);
                                bd.AsignarParametro("@ID_CAT_CALIFICACION", rbn.CALIS[i].ID_CAT_CALIFICACION);
                                bd.AsignarParametro("@USUARIO_ALTA", rbn.ID_USUARIO);
                                // New links take the caller's ESTATUS, unlike INSERT_RUBRO, which
                                // always inserts 1.
                                bd.AsignarParametro("@ESTATUS", rbn.CALIS[i].ESTATUS);


                                if (bd.EjecutarComando() == 0)
                                {
                                    bd.CancelarTransaccion();
                                    return "Error insert nueva calificacion";
                                }

                            }//insert, es nueva calificacion
                            else if (rbn.CALIS[i].NUEVO == false)//es una calificacion que ya existe, solo actualizar
                            {
                                // The update matches on both rating id and rubro id. A NUEVO=false
                                // entry with no existing link affects 0 rows and cancels
                                // everything with "Error update calificacion", so those entries
                                // must already exist.
                                string update_rub_calif = "UPDATE AUDITORIA.DBO.RUBROS_CALIFICACIONES SET " +
                                                          "ESTATUS = @ESTATUS, FECHA_MODIFICA = GETDATE(), USUARIO_MODIFICA = @USUARIO_MODIFICA " +
                                                          "WHERE ID_CAT_CALIFICACION = @ID_CAT_CALIFICACION and ID_RUBRO = @ID_RUBRO";

                                bd.CrearComando(update_rub_calif, tipoComando.query);
                                bd.AsignarParametro("@ID_CAT_CALIFICACION", rbn.CALIS[i].ID_CAT_CALIFICACION);
                                bd.AsignarParametro("@ID_RUBRO", rbn.ID_RUBRO);
                                bd.AsignarParametro("@ESTATUS", rbn.CALIS[i].ESTATUS);
                                bd.AsignarParametro("@USUARIO_MODIFICA", rbn.ID_USUARIO);

                                if (bd.EjecutarComando() == 0)
                                {
                                    bd.CancelarTransaccion();
                                    return "Error update calificacion";
                                }
                            }//update, calificacion ya existente
                        }//recorrer todas las calificaciones
                    }


                    // An empty CALIS reaches this commit with only the rename applied.
                    bd.ConfirmarTransaccion();
                    return "OK";
                }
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

        /// <summary>
        /// Lists every rubro with no status filter, including inactive ones.
        /// </summary>
        public List<RUBROS_AUDITORIAS> RUBROS()
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                string select = "SELECT ID_RUBRO, RUBRO FROM AUDITORIA.DBO.RUBROS";

                bd.Conectar();
                bd.CrearComando(select, tipoComando.query);

                return bd.EjecutarConsultaTabla().AsEnumerable()
                    .Select(item => new RUBROS_AUDITORIAS
                    {
                        ID_RUBRO = item["ID_RUBRO"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_RUBRO"].ToString()),
                        RUBRO = item["RUBRO"] == DBNull.Value ? string.Empty : item["RUBRO"].ToString()
                    }
                    ).ToList();
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                bd.Desconectar();
            }
        }

        /// <summary>
        /// Rating catalog limited to active ratings in active groups. The column
        /// ID_GRUPO_CALIFICACION is mapped to the ID_GRUPO property.
        /// </summary>
        public List<CALIFICACION_POR_RUBROS_AUDITORIA> SELECT_CAT_CALIFICACION()
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                string select = "select ca.ID_CAT_CALIFICACION,ca.CALIFICACION,ca.ID_GRUPO_CALIFICACION, gc.DESCRIPCION,gc.GRUPO " +
                                "from auditoria.dbo.CAT_CALIFICACION as ca " +
                                "inner join auditoria.dbo.GRUPOS_CAT_CALIFICACIONES as gc " +
                                "on gc.ID_GRUPO_CALIFICACION = ca.ID_GRUPO_CALIFICACION " +
                                "where gc.ESTATUS = 1 AND ca.ESTATUS = 1";

                bd.Conectar();
                bd.CrearComando(select, tipoComando.query);

                return bd.EjecutarConsultaTabla().AsEnumerable()
                    .Select(item => new CALIFICACION_POR_RUBROS_AUDITORIA
                    {
                        ID_CAT_CALIFICACION = item["ID_CAT_CALIFICACION"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_CAT_CALIFICACION"].ToString()),
                        CALIFICACION = item["CALIFICACION"] == DBNull.Value ? string.Empty : item["CALIFICACION"].ToString(),
                        ID_GRUPO = item["ID_GRUPO_CALIFICACION"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_GRUPO_CALIFICACION"].ToString()),
                        DESCRIPCION = item["DESCRIPCION"] == DBNull.Value ? string.Empty : item["DESCRIPCION"].ToString(),
                        GRUPO = item["GRUPO"] == DBNull.Value ? string.Empty : item["GRUPO"].ToString()
                    }
                    ).ToList();
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                bd.Desconectar();
            }
        }


        /// <summary>
        /// Saves a finished audit as one AUDITORIAS_ENC header plus one AUDITORIAS_DETALLES row per
        /// rated item, all in one transaction. It returns the header id together with the detail id
        /// created for each rubro, or null when a detail readback yields 0. The header's audit,
        /// store, user and manager come from audet[0] alone. An empty list throws
        /// ArgumentOutOfRangeException at that index, which reaches the catch.
        /// </summary>
        public ENCABEZADO_DETALLE_AUDITORIA auditoriasTransaccionBool(List< AUDITORIAS_DETALLE_COPIA> audet)
        {
            BaseDatos bd = new BaseDatos();
            ENCABEZADO_DETALLE_AUDITORIA ENCABEZADO = new ENCABEZADO_DETALLE_AUDITORIA();
            try
            {
                bd.Conectar();
                bd.ComenzarTransaccion();
                                
                int ID_AUDITORIA = audet[0].ID_AUDITORIA;
                int NUMALM = audet[0].NUMALM;
                int USUARIO_ALTA = audet[0].USUARIO_ALTA;
                int USUARIO_GERENTE = audet[0].USUARIO_GERENTE;

                // The report category is taken from the audit's own row and copied onto the
                // header.
                var selectCatReporte = "select id_cat_reporte from AUDITORIA.dbo.AUDITORIAS where ID_AUDITORIA =" + ID_AUDITORIA + "";

                bd.CrearComando(selectCatReporte, tipoComando.query);

                int ID_CAT_REPORTE = bd.EjecutarEscalar();

                // The header uses the same single-timestamp technique as INSERT_RUBRO. The id is
                // read back by audit, store, user and the exact @Existingdate.
                var insertIntoEnc = "declare @Existingdate datetime; " +
                                    "Set @Existingdate=GETDATE(); " +
                                    " INSERT INTO AUDITORIA.DBO.AUDITORIAS_ENC" +
                                    "(ID_AUDITORIA,ID_CAT_REPORTE, NUMALM, FECHA_ALTA ,USUARIO_ALTA, ESTATUS,USUARIO_GERENTE) " +
                                    "VALUES " +
                                    " (@ID_AUDITORIA, @ID_CAT_REPORTE, @NUMALM, @Existingdate, @USUARIO_ALTA,@ESTATUS,@USUARIO_GERENTE); " +
                                    " select id_auditoria_enc " +
                                    " from AUDITORIA.dbo.auditorias_enc " +
                                    " where id_auditoria = @ID_AUDITORIA" +
                                    " AND NUMALM = @NUMALM" +
                                    " AND USUARIO_ALTA = @USUARIO_ALTA" +
                                    " AND FECHA_ALTA = @Existingdate";


                bd.CrearComando(insertIntoEnc, tipoComando.query);

                bd.AsignarParametro("@ID_AUDITORIA", ID_AUDITORIA);
                bd.AsignarParametro("@ID_CAT_REPORTE", ID_CAT_REPORTE);
                bd.AsignarParametro("@NUMALM", NUMALM);
                bd.AsignarParametro("@USUARIO_ALTA", USUARIO_ALTA);
                bd.AsignarParametro("@ESTATUS", 1);
                bd.AsignarParametro("@USUARIO_GERENTE", USUARIO_GERENTE);

                // The id is stored on the result before it is checked, so the returned object
                // carries it even when it is 0.
                int idAuditoriaEnc = bd.EjecutarEscalar();
                ENCABEZADO.ID_AUDITORIA_ENC = idAuditoriaEnc;

                // A header id of 0 skips all detail inserts.
                if (idAuditoriaEnc > 0)
                {
                    for (int i = 0; i < audet.Count; i++)
                    {
                        var item = audet[i];
                        int idAuditoriaDetalle = 0;
                        // A null comment is bound as an empty string.
                        string COMENTARIO = item.COMENTARIO;
                        if (item.COMENTARIO == null)
                        {
                            COMENTARIO = "";
                        }
                        if (item != null)
                        {
                            // Items with ID_CAT_CALIFICACION of 0 or less are skipped and produce
                            // no RUBRO_DETALLE entry, so no photo can be linked to them later. For
                            // example, items rated 4, 0 and 7 yield two detail rows.
                            if (item.ID_CAT_CALIFICACION > 0)
                            {
                                // Each detail takes its audit, store and user from its own item
                                // rather than from the header values. The readback also matches
                                // the header id and ID_RUBRO to pick out this rubro's row.
                                var insertIntoDetalles = "declare @Existingdate datetime " +
                                                         "Set @Existingdate=GETDATE(); " +
                                                         "INSERT INTO AUDITORIA.DBO.AUDITORIAS_DETALLES(ID_AUDITORIA_ENC, ID_RUBRO, ID_AUDITORIA, NUMALM, ID_CAT_CALIFICACION, VALOR, COMENTARIO, FECHA_ALTA, USUARIO_ALTA, ESTATUS) " +
                                                         " VALUES (@ID_AUDITORIA_ENC, @ID_RUBRO, @ID_AUDITORIA, @NUMALM, @ID_CAT_CALIFICACION, @VALOR, @COMENTARIO, @Existingdate, @USUARIO_ALTA, @ESTATUS); " +
                                                         " select ID_AUDITORIA_DETALLE " +
                                                         " from AUDITORIA.dbo.AUDITORIAS_DETALLES" +
                                                         " where id_auditoria = @ID_AUDITORIA" +
                                                         " AND NUMALM = @NUMALM " +
                                                         " AND USUARIO_ALTA = @USUARIO_ALTA " +
                                                         " AND  ID_AUDITORIA_ENC = @ID_AUDITORIA_ENC" +
                                                         " AND ID_RUBRO = @ID_RUBRO" +
                                                         " AND FECHA_ALTA = @Existingdate ";

                                bd.CrearComando(insertIntoDetalles, tipoComando.query);

                                bd.AsignarParametro("@ID_AUDITORIA_ENC", idAuditoriaEnc);
                                bd.AsignarParametro("@ID_RUBRO", item.ID_RUBRO);
                                bd.AsignarParametro("@ID_AUDITORIA", item.ID_AUDITORIA);
                                bd.AsignarParametro("@NUMALM", item.NUMALM);
                                bd.AsignarParametro("@ID_CAT_CALIFICACION", item.ID_CAT_CALIFICACION);
                                bd.AsignarParametro("@VALOR", item.VALOR);
                                bd.AsignarParametro("@COMENTARIO", COMENTARIO);
                                bd.AsignarParametro("@USUARIO_ALTA", item.USUARIO_ALTA);
                                bd.AsignarParametro("@ESTATUS", 1);

                                idAuditoriaDetalle = bd.EjecutarEscalar();

                                // The pair is added before the 0 check. On failure the whole
                                // result is discarded by returning null.
                                ENCABEZADO.RUBROSDETALELS.Add(new RUBRO_DETALLE
                                {
                                    ID_RUBRO = item.ID_RUBRO,
                                    ID_AUDITORIA_DETALLE = idAuditoriaDetalle
                                });

                                if (idAuditoriaDetalle == 0)
                                {
                                    // Cancelling here also undoes the header insert, because it
                                    // belongs to the same transaction.
                                    bd.CancelarTransaccion();
                                    return null;
                                }
                                else
                                    continue;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            bd.CancelarTransaccion();
                            continue;
                        }
                    }

                }
                else
                {
                    bd.CancelarTransaccion();
                }

                bd.ConfirmarTransaccion();
                return ENCABEZADO;
            }
            catch (Exception ex)
            {
                // On any exception the transaction is cancelled and the exception is rethrown.
                // finally still disconnects.
                bd.CancelarTransaccion();
                throw ex;
            }
            finally
            {
                bd.Desconectar();
            }
        }

        /// <summary>
        /// Inserts one AUDITORIAS_DETALLES_FOTOS row and writes the base64 photo to disk in a
        /// folder per header, with a sub-folder per rubro. The file name is
        /// img-{header}-{rubro}-{identificador}.jpg; for example, header 120, rubro 8 and
        /// identificador 2 give img-120-8-2.jpg. identificador is what separates several photos of
        /// the same rubro. When audet or rubdet is null nothing is done and "" is returned.
        /// </summary>
        public string insertFotografias(FOTO_DETALLES audet, int idAuditoriaEnc, RUBRO_DETALLE rubdet, int USUARIO_ALTA, int identificador)
        {
            BaseDatos bd = new BaseDatos();
            string resultado = "";
            try
            {
                bd.Conectar();
                bd.ComenzarTransaccion();

                if (audet != null && rubdet != null)
                {
                    string path = @"C:\\imagenesAuditoria\\" + idAuditoriaEnc;

                    // Missing folders are created before any database write, so they can remain
                    // even if the insert later fails.
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    // The folder and file name use audet.ID_RUBRO, while the row is linked through
                    // rubdet.ID_AUDITORIA_DETALLE. Callers must pass the RUBRO_DETALLE whose rubro
                    // matches audet.
                    string pathSubDirectorio = path + "\\" + audet.ID_RUBRO;


                    if (!Directory.Exists(pathSubDirectorio))
                    {
                        Directory.CreateDirectory(pathSubDirectorio);
                    }

                    // Only this bare file name is stored in FOTO. The full path is rebuilt from
                    // the same parts further down, so the two must stay in step.
                    string imageName = "img" + "-" + idAuditoriaEnc + "-" + audet.ID_RUBRO + "-" + identificador + ".jpg";

                    //CREAMOS EL COMANDO PARA INSERT INTO
                    string insertFoto = "insert into AUDITORIA.DBO.AUDITORIAS_DETALLES_FOTOS(ID_AUDITORIA_ENC, ID_AUDITORIA_DETALLE, FOTO, FECHA_ALTA,USUARIO_ALTA,ESTATUS) " +
                                             "VALUES (@ID_AUDITORIA_ENC, @ID_AUDITORIA_DETALLE, @FOTO, GETDATE(), @USUARIO_ALTA, @ESTATUS) ";

                    bd.CrearComando(insertFoto, tipoComando.query);

                    bd.AsignarParametro("@ID_AUDITORIA_ENC", idAuditoriaEnc);
                    bd.AsignarParametro("@ID_AUDITORIA_DETALLE", rubdet.ID_AUDITORIA_DETALLE);
                    bd.AsignarParametro("@FOTO", imageName);
                    bd.AsignarParametro("@USUARIO_ALTA", USUARIO_ALTA);
                    bd.AsignarParametro("@ESTATUS", 1);

                    // Only exactly one affected row continues. Invalid base64 makes
                    // Convert.FromBase64String throw FormatException, and bytes that are not an
                    // image make Image.FromStream throw ArgumentException. Either way the commit
                    // is skipped and the exception text is returned.
                    if (bd.EjecutarComando() == 1) //SI SE INSERTA
                    {
                        byte[] bytes = Convert.FromBase64String(audet.FOTOBYTE);

                        string sPathWindows = pathSubDirectorio + "\\" + "img" + "-" + idAuditoriaEnc + "-" + audet.ID_RUBRO + "-" + identificador + ".jpg";


                        // The MemoryStream has to stay open while the image is in use, which is
                        // why Save runs inside both using blocks.
                        using (MemoryStream ms = new MemoryStream(bytes))
                        using (System.Drawing.Image img = System.Drawing.Image.FromStream(ms))
                        {
                            img.Save(sPathWindows);
                        }

                        // Commit comes only after the file has been written, so a failed save
                        // leaves the row uncommitted.
                        bd.ConfirmarTransaccion();
                        resultado = "OK";
                    }
                    else
                    {
                        resultado = "Error";
                    }
                }
            }
            catch (Exception e)
            {
                bd.Desconectar();
                // The exception's text becomes the result instead of being thrown.
                resultado = e.ToString();
            }
            finally
            {
                bd.Desconectar();
            }
            return resultado;
        }

        /// <summary>
        /// Returns the user whose USUARIO equals the given id, or null through FirstOrDefault when
        /// no row matches.
        /// </summary>
        public USUARIOS gerenteTiendaAuditoria(int USUARIO)
        {
            BaseDatos bd = new BaseDatos();

            try
            {
                var select = "select USUARIO, CLAVE, NOMBRE, PUESTO, DEPTO, ZONA " +
                                "FROM AUDITORIA.DBO.USUARIOS " +
                                "WHERE USUARIO = " + USUARIO + "" +
                                "";

                bd.Conectar();
                bd.CrearComando(select, tipoComando.query);

                return bd.EjecutarConsultaTabla().AsEnumerable()
                    .Select(item => new USUARIOS
                    {
                        USUARIO = item["USUARIO"] == DBNull.Value ? 0 : Convert.ToInt32(item["USUARIO"].ToString()),
                        CLAVE = item["CLAVE"] == DBNull.Value ? String.Empty : Convert.ToString(item["CLAVE"].ToString()),
                        NOMBRE = item["NOMBRE"] == DBNull.Value ? string.Empty : item["NOMBRE"].ToString(),
                        PUESTO = item["PUESTO"] == DBNull.Value ? string.Empty : item["PUESTO"].ToString(),
                        DEPTO = item["DEPTO"] == DBNull.Value ? string.Empty : item["DEPTO"].ToString(),
                        ZONA = item["ZONA"] == DBNull.Value ? 0 : Convert.ToInt32(item["ZONA"].ToString()),
                    }
                    ).FirstOrDefault();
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
        /// Lists active stores. Any exception returns null rather than throwing, so callers must
        /// tell null apart from an empty list.
        /// </summary>
        public List<SOLO_ALMACENES_AUDITORIA> soloAlmacenes()
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                string select = "select NUMALM, SUCURSAL FROM AUDITORIA.dbo.SUCURSAL WHERE ESTATUS = 1";

                bd.Conectar();
                bd.CrearComando(select, tipoComando.query);

                return bd.EjecutarConsultaTabla().AsEnumerable()
                    .Select(item => new SOLO_ALMACENES_AUDITORIA
                    {
                        NUMALM = item["NUMALM"] == DBNull.Value ? 0 : Convert.ToInt32(item["NUMALM"].ToString()),
                        SUCURSAL = item["SUCURSAL"] == DBNull.Value ? string.Empty : item["SUCURSAL"].ToString()
                    }
                    ).ToList();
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
        /// Lists report categories whose estatus is 1, with null columns mapped to 0 or an empty
        /// string.
        /// </summary>
        public List<REPORTES_CAT_AUDITORIA> reportesCatAUDITORIA()
        {
            BaseDatos bd = new BaseDatos();
            try
            {
                string select = "SELECT ID_CAT_REPORTE, NOMBRE, DESCRIPCION FROM AUDITORIA.DBO.CAT_REPORTES WHERE ESTATUS = 1 ";

                bd.Conectar();
                bd.CrearComando(select, tipoComando.query);

                return bd.EjecutarConsultaTabla().AsEnumerable()
                    .Select(item => new REPORTES_CAT_AUDITORIA
                    {
                        ID_CAT_REPORTE = item["ID_CAT_REPORTE"] == DBNull.Value ? 0 : Convert.ToInt32(item["ID_CAT_REPORTE"].ToString()),
                        NOMBRE = item["NOMBRE"] == DBNull.Value ? string.Empty : item["NOMBRE"].ToString(),
                        DESCRIPCION = item["DESCRIPCION"] == DBNull.Value ? string.Empty : item["DESCRIPCION"].ToString()
                    }
                    ).ToList();
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                bd.Desconectar();
            }
        }

        #endregion
    }
}

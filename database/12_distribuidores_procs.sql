-- The distributor app's lists and actions: clients, sales, cuts, payments, tacks, messages,
-- notifications, broadcasts, digital vouchers, articles and the DISAPP_* procedures, each written
-- from the Repo method that calls it. Tables are this script's own (prefix DIS_).
-- Distributor numbers: the app's full number is zone * 100000 + local number (100001 = zone 1,
-- local 1). Procedures called with the full number resolve the zone themselves; the others get
-- the local number and the zone as the Repo splits them.
USE SELDARAWEB
GO

-- A customer of a zone, and its account with each distributor that sells to it.
CREATE TABLE DIS_CLIENTES (
    ZONA int NOT NULL,
    NUMCTE decimal(12,0) NOT NULL,
    NOMCTE varchar(120) NOT NULL,
    DIRCTE varchar(150) NULL,
    NOMBRECOL varchar(80) NULL,
    NOMBRECIU varchar(80) NULL,
    NOMBREEDO varchar(80) NULL,
    TELCTE varchar(20) NULL,
    NUM_TARJETA bigint NULL,
    STATUS int NOT NULL DEFAULT 0
)
GO
CREATE TABLE DIS_CLIENTES_DIS (
    ZONA int NOT NULL,
    NUMDIS int NOT NULL,
    NUMCTE decimal(12,0) NOT NULL,
    SALCTE decimal(12,2) NOT NULL DEFAULT 0,
    ABOMIN decimal(12,2) NOT NULL DEFAULT 0
)
GO
-- Sales on voucher; FECCOR is the cut the sale is charged in. A sale whose FECCOR is later than
-- the distributor's last cut in DIS_CORTES is still to be cut ("por cortar").
CREATE TABLE DIS_VENTAS (
    ZONA int NOT NULL,
    NUMDIS int NOT NULL,
    NUMCTE decimal(12,0) NOT NULL,
    NUMVALE int NOT NULL,
    FECHA datetime NOT NULL,
    MOVIMIENTO varchar(20) NOT NULL,
    IMPORTE decimal(12,2) NOT NULL,
    EMISORA varchar(40) NULL,
    NUMALM int NULL,
    ALMACEN varchar(60) NULL,
    CONTRAVALE varchar(20) NULL,
    FECCOR datetime NOT NULL
)
GO
-- A distributor's statement ("relación") at a cut, its lines per customer and its payments.
CREATE TABLE DIS_CORTES (
    ZONA int NOT NULL,
    ID_CORTE int NOT NULL,
    NUMDIS int NOT NULL,
    FECCOR datetime NOT NULL,
    FPDIS datetime NULL,
    ABOMIN decimal(12,2) NOT NULL DEFAULT 0,
    BLINDAJE decimal(12,2) NOT NULL DEFAULT 0,
    CARCTE decimal(12,2) NOT NULL DEFAULT 0,
    SALVENCIDO decimal(12,2) NOT NULL DEFAULT 0
)
GO
CREATE TABLE DIS_CORTES_DET (
    ZONA int NOT NULL,
    ID_CORTE int NOT NULL,
    NUMCTE decimal(12,0) NOT NULL,
    AMCTE decimal(12,2) NOT NULL DEFAULT 0,
    SALCTE decimal(12,2) NOT NULL DEFAULT 0,
    NSCTE decimal(12,2) NOT NULL DEFAULT 0,
    NCOCTE decimal(12,2) NOT NULL DEFAULT 0,
    TACKSACUM decimal(12,2) NOT NULL DEFAULT 0
)
GO
CREATE TABLE DIS_PAGOS (
    ZONA int NOT NULL,
    ID_CORTE int NOT NULL,
    PAGOFECHA datetime NOT NULL,
    PAGOMONTO decimal(12,2) NOT NULL
)
GO
-- The charge a distributor accepts to download a statement: one per statement.
CREATE TABLE DIS_CARGOS_RELACION (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ZONA int NOT NULL,
    ID_CORTE int NOT NULL,
    NUMDIS int NOT NULL,
    WEBDIS int NOT NULL,
    FECHA datetime NOT NULL DEFAULT GETDATE()
)
GO
-- Tacks (vale compensa points): earned and spent movements; redemptions name the article.
CREATE TABLE DIS_TACKS (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ZONA int NOT NULL,
    NUMDIS int NOT NULL,
    FECMOV datetime NOT NULL,
    TACKS decimal(12,2) NOT NULL,
    MONTOMOV decimal(12,2) NOT NULL DEFAULT 0,
    CLASE varchar(5) NOT NULL,
    ARTICULO int NULL
)
GO
CREATE TABLE DIS_TACKS_CLASES (
    CLASE varchar(5) NOT NULL,
    DESCRIPCION varchar(60) NOT NULL
)
GO
-- Vale total articles; MONTO is what one costs in tacks.
CREATE TABLE DIS_ARTICULOS (
    ARTICULO int NOT NULL,
    DESCRIPCION varchar(120) NOT NULL,
    MONTO decimal(12,2) NOT NULL,
    FOTO varchar(200) NULL,
    CLASIF_ART int NOT NULL DEFAULT 0
)
GO
-- A broadcast reaches one distributor (NUMDIS, full number), one zone (ZONA) or everyone (both NULL).
CREATE TABLE DIS_DIFUSIONES (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ZONA int NULL,
    NUMDIS int NULL,
    FECHA datetime NOT NULL,
    CLASE varchar(30) NOT NULL,
    MENSAJE varchar(500) NOT NULL
)
GO
-- Messages a distributor sent (STATUS_MENSAJE 0) and their answers (1); VISTO = the distributor read the answer.
CREATE TABLE DIS_MENSAJES (
    ID_MENSAJE int IDENTITY(1,1) PRIMARY KEY,
    NUMDIS int NOT NULL,
    TITULO_MENSAJE varchar(100) NOT NULL,
    MENSAJE varchar(1000) NOT NULL,
    FECMENSAJE datetime NOT NULL DEFAULT GETDATE(),
    STATUS_MENSAJE int NOT NULL DEFAULT 0,
    RESPUESTA varchar(1000) NULL,
    FECHA_RESPUESTA datetime NULL,
    USUARIO_CONTESTA int NULL,
    VISTO int NOT NULL DEFAULT 0
)
GO
CREATE TABLE DIS_NOTIFICACIONES (
    ID_NOT int IDENTITY(1,1) PRIMARY KEY,
    NUMDIS int NOT NULL,
    TIPO varchar(30) NOT NULL,
    MENSAJE varchar(500) NOT NULL,
    FECHA_NOTIF datetime NOT NULL DEFAULT GETDATE(),
    VISTO int NOT NULL DEFAULT 0
)
GO
CREATE TABLE DIS_SOCIOS_COMERCIALES (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ID_ZONA int NOT NULL,
    ZONA varchar(40) NOT NULL,
    SOCIO varchar(80) NOT NULL,
    RUTA_BANNER varchar(200) NULL
)
GO
-- Voucher amounts go from MINIMO to LIMITE in steps of STEP; a voucher lasts DIAS_VIGENCIA days.
CREATE TABLE DIS_LIMITES_VALE (
    MINIMO decimal(12,2) NOT NULL,
    LIMITE decimal(12,2) NOT NULL,
    STEP decimal(12,2) NOT NULL,
    DIAS_VIGENCIA int NOT NULL
)
GO
CREATE TABLE DIS_CONFIGURACION_ZONA (
    ZONA int NOT NULL,
    VISIBLE_REF_BANCOMER bit NOT NULL DEFAULT 0,
    VISIBLE_REF_OXXO bit NOT NULL DEFAULT 0
)
GO
-- The current release of the distributor app on each platform.
CREATE TABLE DIS_APP_VERSIONES (
    PLATAFORMA varchar(20) NOT NULL,
    VERSION varchar(20) NOT NULL,
    COMPILACION varchar(20) NOT NULL
)
GO

-- The ID_CORTE of a distributor's n-th latest cut (1 = the latest), as the app numbers them.
CREATE FUNCTION dbo.DIS_CORTE_N (@zona int, @numdis int, @n int)
RETURNS int
AS
BEGIN
    DECLARE @id int
    SELECT @id = c.ID_CORTE FROM DIS_CORTES c
    WHERE c.ZONA = @zona AND c.NUMDIS = @numdis
      AND (SELECT COUNT(*) FROM DIS_CORTES x WHERE x.ZONA = c.ZONA AND x.NUMDIS = c.NUMDIS AND x.FECCOR > c.FECCOR) = @n - 1
    RETURN @id
END
GO
CREATE FUNCTION dbo.DIS_DESC_ESTATUS_VALE (@estatus int, @fecven datetime)
RETURNS varchar(20)
AS
BEGIN
    RETURN CASE WHEN @estatus = 2 THEN 'CANCELADO' WHEN @estatus = 1 THEN 'UTILIZADO'
                WHEN @fecven < GETDATE() THEN 'VENCIDO' ELSE 'VIGENTE' END
END
GO

-- Clients: ListadoCientesValeDigital gets the full number; a client can get digital vouchers when it has a card.
CREATE PROCEDURE ListadoCientesValeDigital @numdis int
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @zona int
    SET @zona = @numdis / 100000
    SELECT c.NUMCTE, c.NOMCTE
    FROM DIS_CLIENTES_DIS d INNER JOIN DIS_CLIENTES c ON c.ZONA = d.ZONA AND c.NUMCTE = d.NUMCTE
    WHERE d.ZONA = @zona AND d.NUMDIS = @numdis - @zona * 100000 AND c.NUM_TARJETA IS NOT NULL
    ORDER BY c.NOMCTE
END
GO
CREATE PROCEDURE buscarclientesTarjeta @zona int, @tarjeta decimal(20,0)
AS
BEGIN
    SET NOCOUNT ON
    SELECT NUMCTE, NOMCTE FROM DIS_CLIENTES WHERE ZONA = @zona AND NUM_TARJETA = @tarjeta
END
GO
CREATE PROCEDURE detallecliente @NUMDIS int, @NUMCTE decimal(12,0), @zona int
AS
BEGIN
    SET NOCOUNT ON
    SELECT c.NUMCTE, c.NOMCTE, c.DIRCTE, c.TELCTE, d.SALCTE, d.ABOMIN, c.NUM_TARJETA, c.STATUS,
           c.NOMBRECIU AS nombreciu, c.NOMBRECOL, c.NOMBREEDO
    FROM DIS_CLIENTES_DIS d INNER JOIN DIS_CLIENTES c ON c.ZONA = d.ZONA AND c.NUMCTE = d.NUMCTE
    WHERE d.ZONA = @zona AND d.NUMDIS = @NUMDIS AND d.NUMCTE = @NUMCTE
END
GO
-- The same customer card for the DISAPP routes (DISAPP_GET_DATOS_CLIENTE).
CREATE PROCEDURE detalleclienteDos @NUMDIS int, @NUMCTE decimal(12,0), @zona int
AS
BEGIN
    SET NOCOUNT ON
    SELECT c.NUMCTE, c.NOMCTE, c.DIRCTE, c.TELCTE, d.SALCTE, d.ABOMIN, c.NUM_TARJETA, c.STATUS,
           c.NOMBRECIU AS nombreciu, c.NOMBRECOL, c.NOMBREEDO
    FROM DIS_CLIENTES_DIS d INNER JOIN DIS_CLIENTES c ON c.ZONA = d.ZONA AND c.NUMCTE = d.NUMCTE
    WHERE d.ZONA = @zona AND d.NUMDIS = @NUMDIS AND d.NUMCTE = @NUMCTE
END
GO
-- For digital vouchers: how many distributors of the zone the client buys with, and its balance with all of them.
CREATE PROCEDURE detalleclienteVal @NUMDIS int, @NUMCTE decimal(12,0), @zona int
AS
BEGIN
    SET NOCOUNT ON
    SELECT c.NUMCTE, c.NOMCTE, c.DIRCTE, c.TELCTE, c.NUM_TARJETA, c.STATUS,
           c.NOMBRECIU AS nombreciu, c.NOMBRECOL, c.NOMBREEDO,
           (SELECT COUNT(*) FROM DIS_CLIENTES_DIS x WHERE x.ZONA = c.ZONA AND x.NUMCTE = c.NUMCTE) AS numeroDistribs,
           (SELECT SUM(x.SALCTE) FROM DIS_CLIENTES_DIS x WHERE x.ZONA = c.ZONA AND x.NUMCTE = c.NUMCTE) AS SaldoTotal
    FROM DIS_CLIENTES_DIS d INNER JOIN DIS_CLIENTES c ON c.ZONA = d.ZONA AND c.NUMCTE = d.NUMCTE
    WHERE d.ZONA = @zona AND d.NUMDIS = @NUMDIS AND d.NUMCTE = @NUMCTE
END
GO

-- Sales. VTADIS names ventaspodistribuidor<suffix>; the suffix is the cut as CRTES numbers them:
-- ventaspodistribuidor1 = the sales charged in the latest cut, ventaspodistribuidor2 = in the one
-- before. INICIO and FIN are the cut before and the cut itself.
CREATE PROCEDURE ventaspodistribuidor1 @numdis int, @zona int, @corte int = 1
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @inicio datetime, @fin datetime
    SELECT @fin = FECCOR FROM DIS_CORTES WHERE ZONA = @zona AND ID_CORTE = dbo.DIS_CORTE_N(@zona, @numdis, @corte)
    SELECT @inicio = FECCOR FROM DIS_CORTES WHERE ZONA = @zona AND ID_CORTE = dbo.DIS_CORTE_N(@zona, @numdis, @corte + 1)
    SELECT v.NUMCTE, c.NOMCTE, v.NUMVALE, v.FECHA, v.MOVIMIENTO AS Movimiento, v.IMPORTE, v.EMISORA,
           v.ALMACEN, v.CONTRAVALE, @inicio AS INICIO, @fin AS FIN
    FROM DIS_VENTAS v LEFT JOIN DIS_CLIENTES c ON c.ZONA = v.ZONA AND c.NUMCTE = v.NUMCTE
    WHERE v.ZONA = @zona AND v.NUMDIS = @numdis AND v.FECCOR = @fin
    ORDER BY v.FECHA DESC
END
GO
CREATE PROCEDURE ventaspodistribuidor2 @numdis int, @zona int
AS
BEGIN
    SET NOCOUNT ON
    EXEC ventaspodistribuidor1 @numdis = @numdis, @zona = @zona, @corte = 2
END
GO
-- All the sales of one client with the distributor, newest first.
CREATE PROCEDURE ventasporclientedistribuidor @NUMDIS int, @NUMCTE decimal(12,0), @zona int
AS
BEGIN
    SET NOCOUNT ON
    SELECT v.NUMCTE, c.NOMCTE, v.NUMVALE, v.EMISORA, v.FECHA, v.MOVIMIENTO AS Movimiento, v.IMPORTE,
           v.ALMACEN, v.CONTRAVALE
    FROM DIS_VENTAS v LEFT JOIN DIS_CLIENTES c ON c.ZONA = v.ZONA AND c.NUMCTE = v.NUMCTE
    WHERE v.ZONA = @zona AND v.NUMDIS = @NUMDIS AND v.NUMCTE = @NUMCTE
    ORDER BY v.FECHA DESC
END
GO
-- comprasxcortardis names comprasporcortardist<suffix>; the app uses suffix 1: the sales not yet
-- cut, i.e. charged in a cut later than the distributor's last one.
CREATE PROCEDURE comprasporcortardist1 @numdis int, @zona int
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @ultimo datetime
    SELECT @ultimo = MAX(FECCOR) FROM DIS_CORTES WHERE ZONA = @zona AND NUMDIS = @numdis
    SELECT v.NUMVALE, c.NOMCTE, v.IMPORTE AS IMPVTA, v.FECCOR, v.FECHA AS FECVTA, v.ALMACEN, v.NUMALM
    FROM DIS_VENTAS v LEFT JOIN DIS_CLIENTES c ON c.ZONA = v.ZONA AND c.NUMCTE = v.NUMCTE
    WHERE v.ZONA = @zona AND v.NUMDIS = @numdis AND v.FECCOR > ISNULL(@ultimo, '19000101')
    ORDER BY v.FECHA
END
GO
-- The total of those sales; gets the full distributor number.
CREATE PROCEDURE DISAPP_getTotalComprasPorCortar @NUMDIS int
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @zona int, @local int, @ultimo datetime
    SET @zona = @NUMDIS / 100000
    SET @local = @NUMDIS - @zona * 100000
    SELECT @ultimo = MAX(FECCOR) FROM DIS_CORTES WHERE ZONA = @zona AND NUMDIS = @local
    SELECT ISNULL(SUM(IMPORTE), 0) AS IMPORTE FROM DIS_VENTAS
    WHERE ZONA = @zona AND NUMDIS = @local AND FECCOR > ISNULL(@ultimo, '19000101')
END
GO

-- Cuts: @idcorte is the cut as CRTES numbers them (1 = latest).
CREATE PROCEDURE cortespordistribuidor @numdis int, @idcorte int, @zona int
AS
BEGIN
    SET NOCOUNT ON
    SELECT c.ABOMIN AS AMDIS, d.NUMCTE, cl.NOMCTE, d.AMCTE, d.SALCTE, c.FECCOR AS FECHACORTE, d.NSCTE,
           d.NCOCTE, d.TACKSACUM, c.FPDIS
    FROM DIS_CORTES c INNER JOIN DIS_CORTES_DET d ON d.ZONA = c.ZONA AND d.ID_CORTE = c.ID_CORTE
    LEFT JOIN DIS_CLIENTES cl ON cl.ZONA = d.ZONA AND cl.NUMCTE = d.NUMCTE
    WHERE c.ZONA = @zona AND c.ID_CORTE = dbo.DIS_CORTE_N(@zona, @numdis, @idcorte)
    ORDER BY cl.NOMCTE
END
GO
CREATE PROCEDURE pagospordistribuidor @numdis int, @idcorte int, @zona int
AS
BEGIN
    SET NOCOUNT ON
    SELECT PAGOFECHA, PAGOMONTO FROM DIS_PAGOS
    WHERE ZONA = @zona AND ID_CORTE = dbo.DIS_CORTE_N(@zona, @numdis, @idcorte)
    ORDER BY PAGOFECHA
END
GO
-- The minimum payment and charges of the distributor's latest statement.
CREATE PROCEDURE DISAPP_GETABONOMINIMO @NUMDIS bigint, @ZONA int
AS
BEGIN
    SET NOCOUNT ON
    SELECT TOP 1 NUMDIS, FECCOR, ABOMIN, BLINDAJE, CARCTE, SALVENCIDO FROM DIS_CORTES
    WHERE ZONA = @ZONA AND NUMDIS = @NUMDIS
    ORDER BY FECCOR DESC
END
GO
-- The cut date of one of the distributor's statements, as dd/mm/yyyy text.
CREATE PROCEDURE DISAPP_FECHA_CORTE @ID_CORTE int, @ZONA int, @NUMDIS int
AS
BEGIN
    SET NOCOUNT ON
    SELECT CONVERT(varchar(10), FECCOR, 103) AS FECCOR FROM DIS_CORTES
    WHERE ZONA = @ZONA AND ID_CORTE = @ID_CORTE AND NUMDIS = @NUMDIS
END
GO
-- Records the charge for downloading a statement of the distributor's: 'OK' (once per
-- statement; asking again charges nothing more), 'NO' when the statement is not its own.
CREATE PROCEDURE DISAPP_REGISTRA_CARGO_RELACION @NUMDIS int, @WEBDIS int, @ZONA int, @ID_CORTE int
AS
BEGIN
    SET NOCOUNT ON
    IF NOT EXISTS (SELECT 1 FROM DIS_CORTES WHERE ZONA = @ZONA AND ID_CORTE = @ID_CORTE AND NUMDIS = @NUMDIS)
    BEGIN
        SELECT 'NO' AS RESPUESTA
        RETURN
    END
    IF NOT EXISTS (SELECT 1 FROM DIS_CARGOS_RELACION WHERE ZONA = @ZONA AND ID_CORTE = @ID_CORTE)
        INSERT INTO DIS_CARGOS_RELACION (ZONA, ID_CORTE, NUMDIS, WEBDIS, FECHA)
        VALUES (@ZONA, @ID_CORTE, @NUMDIS, @WEBDIS, GETDATE())
    SELECT 'OK' AS RESPUESTA
END
GO
-- 1 when the statement's charge is registered, so it may be downloaded.
CREATE PROCEDURE DISAPP_VALIDAR_DESCARGA_RELACION @ID_CORTE int, @ZONA int
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @descargada bit
    SET @descargada = 0
    IF EXISTS (SELECT 1 FROM DIS_CARGOS_RELACION WHERE ZONA = @ZONA AND ID_CORTE = @ID_CORTE)
        SET @descargada = 1
    SELECT @descargada AS DESCARGADA
END
GO

-- Tacks (vale compensa) and their redemption for vale total articles.
CREATE PROCEDURE detalletacks @numdis int, @zona int
AS
BEGIN
    SET NOCOUNT ON
    SELECT t.TACKS, t.FECMOV, t.MONTOMOV, t.CLASE, k.DESCRIPCION
    FROM DIS_TACKS t LEFT JOIN DIS_TACKS_CLASES k ON k.CLASE = t.CLASE
    WHERE t.ZONA = @zona AND t.NUMDIS = @numdis
    ORDER BY t.FECMOV DESC, t.ID DESC
END
GO
CREATE PROCEDURE articulosvalec
AS
BEGIN
    SET NOCOUNT ON
    SELECT ARTICULO, DESCRIPCION, MONTO, FOTO, CLASIF_ART FROM DIS_ARTICULOS ORDER BY CLASIF_ART, ARTICULO
END
GO
CREATE PROCEDURE articulovalecdetalle @articulo int
AS
BEGIN
    SET NOCOUNT ON
    SELECT ARTICULO, DESCRIPCION, MONTO, FOTO FROM DIS_ARTICULOS WHERE ARTICULO = @articulo
END
GO
-- Spends the article's cost from the distributor's tacks; nothing happens when the article does
-- not exist or the tacks do not reach.
CREATE PROCEDURE redencion @numdis int, @numart int, @zona int
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @costo decimal(12,2), @saldo decimal(12,2)
    SELECT @costo = MONTO FROM DIS_ARTICULOS WHERE ARTICULO = @numart
    SELECT @saldo = ISNULL(SUM(TACKS), 0) FROM DIS_TACKS WHERE ZONA = @zona AND NUMDIS = @numdis
    IF @costo IS NOT NULL AND @saldo >= @costo
        INSERT INTO DIS_TACKS (ZONA, NUMDIS, FECMOV, TACKS, MONTOMOV, CLASE, ARTICULO)
        VALUES (@zona, @numdis, GETDATE(), 0 - @costo, @costo, 'RED', @numart)
END
GO

-- Broadcasts, messages and notifications: the app sends the full distributor number.
CREATE PROCEDURE CARGADIFUSIONES @numdis int
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @zona int
    SET @zona = @numdis / 100000
    SELECT CONVERT(varchar(10), d.FECHA, 103) AS FECHA, d.CLASE, d.MENSAJE
    FROM DIS_DIFUSIONES d
    WHERE d.NUMDIS = @numdis OR (d.NUMDIS IS NULL AND (d.ZONA IS NULL OR d.ZONA = @zona))
    ORDER BY d.FECHA DESC, d.ID DESC
END
GO
-- The distributor's answered messages; NUEVOS counts the answers it has not read yet.
CREATE PROCEDURE cargamensajescontestados @numdis int
AS
BEGIN
    SET NOCOUNT ON
    SELECT m.ID_MENSAJE, m.NUMDIS, m.MENSAJE, m.FECMENSAJE, m.TITULO_MENSAJE, m.STATUS_MENSAJE, m.RESPUESTA,
           m.FECHA_RESPUESTA, m.USUARIO_CONTESTA, m.VISTO,
           (SELECT COUNT(*) FROM DIS_MENSAJES n WHERE n.NUMDIS = m.NUMDIS AND n.STATUS_MENSAJE = 1 AND n.VISTO = 0) AS NUEVOS
    FROM DIS_MENSAJES m
    WHERE m.NUMDIS = @numdis AND m.STATUS_MENSAJE = 1
    ORDER BY m.FECHA_RESPUESTA DESC, m.ID_MENSAJE DESC
END
GO
-- Opens one message: an answered one counts as read from now on.
CREATE PROCEDURE cargamensaje @numdis int, @id_mensaje int
AS
BEGIN
    SET NOCOUNT ON
    UPDATE DIS_MENSAJES SET VISTO = 1 WHERE ID_MENSAJE = @id_mensaje AND NUMDIS = @numdis AND STATUS_MENSAJE = 1
    SELECT ID_MENSAJE, NUMDIS, MENSAJE, FECMENSAJE, TITULO_MENSAJE, STATUS_MENSAJE, RESPUESTA, FECHA_RESPUESTA,
           USUARIO_CONTESTA, VISTO
    FROM DIS_MENSAJES WHERE ID_MENSAJE = @id_mensaje AND NUMDIS = @numdis
END
GO
CREATE PROCEDURE contadormsg @numdis int
AS
BEGIN
    SET NOCOUNT ON
    SELECT COUNT(*) AS NUEVOS FROM DIS_MENSAJES WHERE NUMDIS = @numdis AND STATUS_MENSAJE = 1 AND VISTO = 0
END
GO
CREATE PROCEDURE carganotif @numdis int
AS
BEGIN
    SET NOCOUNT ON
    SELECT ID_NOT, NUMDIS, MENSAJE, FECHA_NOTIF, TIPO, VISTO FROM DIS_NOTIFICACIONES
    WHERE NUMDIS = @numdis
    ORDER BY FECHA_NOTIF DESC, ID_NOT DESC
END
GO
-- Opens one notification, which counts as seen from now on.
CREATE PROCEDURE cargamsgnotif @numdis int, @id_notif int
AS
BEGIN
    SET NOCOUNT ON
    UPDATE DIS_NOTIFICACIONES SET VISTO = 1 WHERE ID_NOT = @id_notif AND NUMDIS = @numdis
    SELECT ID_NOT, NUMDIS, MENSAJE, FECHA_NOTIF, TIPO, VISTO FROM DIS_NOTIFICACIONES
    WHERE ID_NOT = @id_notif AND NUMDIS = @numdis
END
GO
CREATE PROCEDURE DISAPP_getSociosComerciales
AS
BEGIN
    SET NOCOUNT ON
    SELECT ID_ZONA, ZONA, SOCIO, RUTA_BANNER FROM DIS_SOCIOS_COMERCIALES ORDER BY ID_ZONA, SOCIO
END
GO

-- Digital vouchers ("Voldemort"): @NUMDIS is the local number, @ZONA the zone.
CREATE PROCEDURE CargaValesDigitalesDistribuidor @NUMDIS int, @ZONA int
AS
BEGIN
    SET NOCOUNT ON
    SELECT v.ID AS NUMVALE, v.FECHA, v.ZONA, v.NUMDIS, v.NUMCTE, v.MONTO, v.SALDO, v.ESTATUS, v.FECVEN,
           dbo.DIS_DESC_ESTATUS_VALE(v.ESTATUS, v.FECVEN) AS DESCSTATUS, c.NOMCTE AS NOMBRE
    FROM SUPER.dbo.VALE_DIGITAL v LEFT JOIN DIS_CLIENTES c ON c.ZONA = v.ZONA AND c.NUMCTE = v.NUMCTE
    WHERE v.ZONA = @ZONA AND v.NUMDIS = @NUMDIS AND v.ESTATUS = 0 AND v.FECVEN >= GETDATE()
    ORDER BY v.FECHA DESC, v.ID DESC
END
GO
-- The vouchers that are no longer active: used up, cancelled or expired.
CREATE PROCEDURE CargaHistorialValesDigitalesDistribuidor @NUMDIS int, @ZONA int
AS
BEGIN
    SET NOCOUNT ON
    SELECT v.ID AS NUMVALE, v.FECHA, v.ZONA, v.NUMDIS, v.NUMCTE, v.MONTO, v.SALDO, v.ESTATUS, v.FECVEN,
           dbo.DIS_DESC_ESTATUS_VALE(v.ESTATUS, v.FECVEN) AS DESCSTATUS, c.NOMCTE AS NOMBRE
    FROM SUPER.dbo.VALE_DIGITAL v LEFT JOIN DIS_CLIENTES c ON c.ZONA = v.ZONA AND c.NUMCTE = v.NUMCTE
    WHERE v.ZONA = @ZONA AND v.NUMDIS = @NUMDIS AND (v.ESTATUS <> 0 OR v.FECVEN < GETDATE())
    ORDER BY v.FECHA DESC, v.ID DESC
END
GO
-- Issues a voucher to a card-holding client of the distributor, for an amount within
-- DIS_LIMITES_VALE; answers 'OK' or why not.
CREATE PROCEDURE INSERTAVALE @NUMDIS int, @NUMCTE varchar(20), @MONTO decimal(12,2), @ZONA int
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @cte decimal(12,0), @minimo decimal(12,2), @limite decimal(12,2), @step decimal(12,2), @dias int
    SET @cte = CAST(@NUMCTE AS decimal(12,0))
    SELECT TOP 1 @minimo = MINIMO, @limite = LIMITE, @step = STEP, @dias = DIAS_VIGENCIA FROM DIS_LIMITES_VALE
    IF NOT EXISTS (SELECT 1 FROM DIS_CLIENTES_DIS d INNER JOIN DIS_CLIENTES c ON c.ZONA = d.ZONA AND c.NUMCTE = d.NUMCTE
                   WHERE d.ZONA = @ZONA AND d.NUMDIS = @NUMDIS AND d.NUMCTE = @cte AND c.NUM_TARJETA IS NOT NULL)
    BEGIN
        SELECT 'El cliente no tiene tarjeta con este distribuidor.' AS RESPUESTA
        RETURN
    END
    IF @MONTO < @minimo OR @MONTO > @limite OR FLOOR((@MONTO - @minimo) / @step) * @step <> @MONTO - @minimo
    BEGIN
        SELECT 'El monto no es valido.' AS RESPUESTA
        RETURN
    END
    INSERT INTO SUPER.dbo.VALE_DIGITAL (ZONA, NUMDIS, NUMCTE, MONTO, SALDO, FECHA, FECVEN, ESTATUS)
    VALUES (@ZONA, @NUMDIS, @cte, @MONTO, @MONTO, GETDATE(), DATEADD(day, @dias, GETDATE()), 0)
    SELECT 'OK' AS RESPUESTA
END
GO
-- Cancels an active voucher; it stays in the history.
CREATE PROCEDURE EliminaVoldemort @ID int
AS
BEGIN
    SET NOCOUNT ON
    UPDATE SUPER.dbo.VALE_DIGITAL SET ESTATUS = 2 WHERE ID = @ID AND ESTATUS = 0
END
GO
CREATE PROCEDURE DISAPP_GET_LIMITE_VALE
AS
BEGIN
    SET NOCOUNT ON
    SELECT TOP 1 MINIMO AS minimo, LIMITE AS limite, STEP AS step FROM DIS_LIMITES_VALE
END
GO

-- App configuration per zone (the leading digit of the distributor number) and app versions.
CREATE PROCEDURE DISAPP_CONFIGURACION @ZONA int
AS
BEGIN
    SET NOCOUNT ON
    SELECT VISIBLE_REF_BANCOMER, VISIBLE_REF_OXXO FROM DIS_CONFIGURACION_ZONA WHERE ZONA = @ZONA
END
GO
-- 1 when the app's version and build are the current release of its platform.
CREATE PROCEDURE DISAPP_VALIDA_ACTUALIZACION_APP @PLATAFORMA varchar(20), @VERSION varchar(20), @COMPILACION varchar(20)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @igual bit
    SET @igual = 0
    IF EXISTS (SELECT 1 FROM DIS_APP_VERSIONES
               WHERE PLATAFORMA = @PLATAFORMA AND VERSION = @VERSION AND COMPILACION = @COMPILACION)
        SET @igual = 1
    SELECT @igual AS IGUAL
END
GO

-- Customer app (CLAPP): card holders and their app users, e-mail accounts under verification,
-- app tokens, catalogue with sizes and stock, stores, notifications and the Buen Fin bill.
USE SELDARAWEB
GO

-- Card holders of the store, as the app looks them up by card number.
CREATE TABLE CLAPP_CLIENTES (
    NUMCTE decimal(18,0) NOT NULL,
    NUM_TARJETA decimal(18,0) NOT NULL,
    NOMCLIE varchar(60) NOT NULL,
    APPCLIE varchar(60) NULL,
    APMCLIE varchar(60) NULL,
    DIRCLIE varchar(150) NULL,
    CPCLIE int NULL,
    CELCLIE varchar(20) NULL,
    FECNACCLIE datetime NULL,
    SEXO char(1) NULL,
    ZONA int NOT NULL
)
GO

-- A card holder registered in the app with an e-mail; CLAPP_UPDATE_NIP sets NIP inline.
CREATE TABLE CLAPP_USUARIO (
    ID_USUARIO int IDENTITY(1,1) PRIMARY KEY,
    NUMCTE decimal(18,0) NOT NULL,
    NUM_TARJETA decimal(18,0) NOT NULL,
    EMAILCLIE varchar(100) NOT NULL,
    ZONA int NOT NULL,
    NIP varchar(10) NULL,
    TOKEN_FB varchar(500) NULL,
    PSWCLIE varchar(100) NULL,
    ATYCCLIE bit NOT NULL DEFAULT 0,
    CUPON decimal(18,0) NULL,
    FECHA_REGISTRO datetime NOT NULL DEFAULT GETDATE()
)
GO

-- App accounts: CODIGO is the e-mailed verification code, good until FECHA_VENC.
CREATE TABLE CLAPP_CUENTAS (
    USERID varchar(128) NOT NULL,
    EMAIL varchar(100) NOT NULL,
    NOMBRE varchar(100) NULL,
    CODIGO int NOT NULL DEFAULT 0,
    FECHA_VENC datetime NULL,
    VERIFICADO bit NOT NULL DEFAULT 0,
    ACTIVO bit NOT NULL DEFAULT 0,
    FECHA_ALTA datetime NOT NULL DEFAULT GETDATE()
)
GO

-- Short-lived tokens of a customer; only the newest one with ESTATUS 1 is active.
CREATE TABLE CLAPP_TOKENS (
    FOL_TOKEN int IDENTITY(1,1) PRIMARY KEY,
    NUMCTE decimal(18,0) NOT NULL,
    TOKEN varchar(36) NOT NULL,
    FECHA_CREACION datetime NOT NULL DEFAULT GETDATE(),
    FECHA_EXPIRACION datetime NOT NULL,
    ESTATUS int NOT NULL DEFAULT 0,
    PLATAFORMA_COMSUME varchar(50) NULL,
    LONGITUDE varchar(30) NULL,
    LATITUDE varchar(30) NULL
)
GO

-- Catalogue: one row per article base and colour, its photos, and the app's settings (RootUrl).
CREATE TABLE CLAPP_ARTICULOS (
    Base decimal(18,0) NOT NULL,
    Color int NOT NULL,
    Marca int NOT NULL,
    DesMarca varchar(50) NOT NULL,
    DesColor varchar(50) NULL,
    Estilo varchar(30) NULL,
    Acabado varchar(50) NULL,
    Regleta int NULL,
    Corrida varchar(30) NULL,
    Giro varchar(50) NULL,
    Division varchar(50) NULL,
    Depto varchar(50) NULL,
    Linea varchar(50) NULL,
    SubLinea varchar(50) NULL,
    Descripl varchar(200) NULL,
    Clase varchar(50) NULL,
    FechaAlt datetime NOT NULL DEFAULT GETDATE(),
    Eliminado char(1) NOT NULL,
    FECHA_MODIFICACION datetime NULL
)
GO

CREATE TABLE CLAPP_ARTICULOS_FOTOS (
    Base decimal(18,0) NOT NULL,
    Color int NOT NULL,
    Num_Foto int NOT NULL,
    Ruta varchar(200) NOT NULL,
    Imagen varchar(100) NOT NULL
)
GO

CREATE TABLE CLAPP_PARAMETROS (
    PARAMETRO varchar(50) NOT NULL,
    VALOR varchar(200) NULL
)
GO

-- Sizes of each size range (regleta) and stock per store, base, colour and size.
CREATE TABLE CLAPP_TALLAS (
    REGLETA int NOT NULL,
    TALLA int NOT NULL,
    DESCRIPL varchar(20) NOT NULL
)
GO

CREATE TABLE CLAPP_EXISTENCIAS (
    NUMALM int NOT NULL,
    Base decimal(18,0) NOT NULL,
    Color int NOT NULL,
    TALLA int NOT NULL,
    EXISTENCIA int NOT NULL DEFAULT 0
)
GO

CREATE TABLE CLAPP_ALMACENES (
    NUMALM int NOT NULL,
    SEGMENTO varchar(30) NULL,
    NOMBRE_TIENDA varchar(100) NOT NULL,
    DIRECCION varchar(200) NULL,
    LATITUDE float NULL,
    LONGITUDE float NULL,
    PIN varchar(100) NULL,
    ACTIVO bit NOT NULL DEFAULT 0
)
GO

CREATE TABLE CLAPP_NOTIFICACIONES (
    ID_NOTIFICACION int IDENTITY(1,1) PRIMARY KEY,
    NUMCTE decimal(18,0) NOT NULL,
    TITULO varchar(100) NOT NULL,
    CUERPO varchar(500) NULL,
    FECHA datetime NOT NULL DEFAULT GETDATE(),
    VISTA bit NOT NULL DEFAULT 0
)
GO

-- Buen Fin campaigns: the bill handed out is good from FECHA_INICIO to FECHA_FIN.
CREATE TABLE CLAPP_BILLETE_BUEN_FIN (
    ANIO int NOT NULL,
    FECHA_INICIO date NOT NULL,
    FECHA_FIN date NOT NULL
)
GO

-- Age in whole years on the current date.
CREATE FUNCTION CLAPP_fnEdad (@fecnac datetime)
RETURNS int
AS
BEGIN
    IF @fecnac IS NULL
        RETURN NULL
    RETURN DATEDIFF(YEAR, @fecnac, GETDATE())
        - CASE WHEN DATEADD(YEAR, DATEDIFF(YEAR, @fecnac, GETDATE()), @fecnac) > GETDATE() THEN 1 ELSE 0 END
END
GO

-- Time left until @hasta as h:mm:ss (0:00:00 once past).
CREATE FUNCTION CLAPP_fnTiempoRestante (@hasta datetime)
RETURNS varchar(12)
AS
BEGIN
    DECLARE @s int
    SET @s = DATEDIFF(SECOND, GETDATE(), @hasta)
    IF @s < 0
        SET @s = 0
    RETURN CAST(@s / 3600 AS varchar(6)) + ':' + RIGHT('0' + CAST(@s / 60 % 60 AS varchar(2)), 2)
        + ':' + RIGHT('0' + CAST(@s % 60 AS varchar(2)), 2)
END
GO

-- Customer sign-in at /token (Cliente=true): the app user registered with that e-mail.
CREATE PROCEDURE loginClapp
    @email varchar(100)
AS
BEGIN
    SET NOCOUNT ON
    SELECT u.NUMCTE, u.NUM_TARJETA, u.PSWCLIE, c.NOMCLIE, c.APPCLIE, c.APMCLIE, c.DIRCLIE, c.CPCLIE,
           u.EMAILCLIE, c.CELCLIE, c.FECNACCLIE, dbo.CLAPP_fnEdad(c.FECNACCLIE) AS EDAD, c.SEXO,
           u.TOKEN_FB, u.ATYCCLIE, u.CUPON, u.ZONA
    FROM CLAPP_USUARIO u
    INNER JOIN CLAPP_CLIENTES c ON c.NUMCTE = u.NUMCTE
    WHERE u.EMAILCLIE = @email
END
GO

-- Profile of the app user with that e-mail (CLAPP_USR GET): the same row the sign-in reads.
CREATE PROCEDURE clappClieInfo
    @email varchar(100)
AS
BEGIN
    SET NOCOUNT ON
    EXEC loginClapp @email = @email
END
GO

-- Keeps the app user's Firebase token for push notifications.
CREATE PROCEDURE CLAPP_updateteTokenFirebase
    @email varchar(100),
    @token varchar(500)
AS
BEGIN
    UPDATE CLAPP_USUARIO SET TOKEN_FB = @token WHERE EMAILCLIE = @email
END
GO

-- The holder of a card, with the name partly hidden (first name and initials), so that the app can
-- ask "is this you?" before registering it.
CREATE PROCEDURE CLAPP_NOMBRECARD
    @num_tarjeta decimal(18,0)
AS
BEGIN
    SET NOCOUNT ON
    SELECT NUMCTE, ZONA,
           NOMCLIE + ISNULL(' ' + LEFT(APPCLIE, 1) + '.', '') + ISNULL(' ' + LEFT(APMCLIE, 1) + '.', '') AS NOMCTE
    FROM CLAPP_CLIENTES
    WHERE NUM_TARJETA = @num_tarjeta
END
GO

-- Registers a card holder in the app under an e-mail. ERROR 1: the card is not that customer's in
-- that zone; 2: the card is registered under another e-mail; 3: the e-mail is registered with
-- another card. Registering the same card and e-mail again answers the existing user.
CREATE PROCEDURE CLAPP_regClappUser
    @numcte decimal(18,0),
    @num_tarjeta decimal(18,0),
    @email varchar(100),
    @zona int
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @ERROR int
    DECLARE @DESCERROR varchar(200)
    SET @ERROR = 0
    SET @DESCERROR = ''
    IF NOT EXISTS (SELECT 1 FROM CLAPP_CLIENTES WHERE NUMCTE = @numcte AND NUM_TARJETA = @num_tarjeta AND ZONA = @zona)
    BEGIN
        SET @ERROR = 1
        SET @DESCERROR = 'La tarjeta no corresponde al cliente'
    END
    ELSE IF EXISTS (SELECT 1 FROM CLAPP_USUARIO WHERE NUM_TARJETA = @num_tarjeta AND EMAILCLIE <> @email)
    BEGIN
        SET @ERROR = 2
        SET @DESCERROR = 'La tarjeta ya está registrada con otro correo'
    END
    ELSE IF EXISTS (SELECT 1 FROM CLAPP_USUARIO WHERE EMAILCLIE = @email AND NUM_TARJETA <> @num_tarjeta)
    BEGIN
        SET @ERROR = 3
        SET @DESCERROR = 'El correo ya está registrado con otra tarjeta'
    END
    ELSE IF NOT EXISTS (SELECT 1 FROM CLAPP_USUARIO WHERE NUM_TARJETA = @num_tarjeta)
        INSERT INTO CLAPP_USUARIO (NUMCTE, NUM_TARJETA, EMAILCLIE, ZONA) VALUES (@numcte, @num_tarjeta, @email, @zona)

    IF @ERROR = 0
        SELECT u.NUMCTE, u.NUM_TARJETA, u.PSWCLIE, c.NOMCLIE, c.APPCLIE, c.APMCLIE, c.DIRCLIE, c.CPCLIE,
               u.EMAILCLIE, c.CELCLIE, c.FECNACCLIE, dbo.CLAPP_fnEdad(c.FECNACCLIE) AS EDAD, c.SEXO,
               u.TOKEN_FB, u.ATYCCLIE, u.CUPON, u.ZONA,
               c.NOMCLIE + ISNULL(' ' + LEFT(c.APPCLIE, 1) + '.', '') + ISNULL(' ' + LEFT(c.APMCLIE, 1) + '.', '') AS SECRETNAME,
               @ERROR AS ERROR, @DESCERROR AS DESCERROR
        FROM CLAPP_USUARIO u
        INNER JOIN CLAPP_CLIENTES c ON c.NUMCTE = u.NUMCTE
        WHERE u.NUM_TARJETA = @num_tarjeta
    ELSE
        SELECT @numcte AS NUMCTE, NULL AS NUM_TARJETA, NULL AS PSWCLIE, NULL AS NOMCLIE, NULL AS APPCLIE,
               NULL AS APMCLIE, NULL AS DIRCLIE, NULL AS CPCLIE, NULL AS EMAILCLIE, NULL AS CELCLIE,
               NULL AS FECNACCLIE, NULL AS EDAD, NULL AS SEXO, NULL AS TOKEN_FB, NULL AS ATYCCLIE,
               NULL AS CUPON, @zona AS ZONA, NULL AS SECRETNAME, @ERROR AS ERROR, @DESCERROR AS DESCERROR
END
GO

-- The account of a user (CLAPP_CUENTAS tipo 1).
CREATE PROCEDURE CLAPP_ValidarCuenta
    @USERID varchar(128)
AS
BEGIN
    SET NOCOUNT ON
    SELECT USERID, EMAIL, NOMBRE, CODIGO, FECHA_VENC, VERIFICADO, ACTIVO
    FROM CLAPP_CUENTAS
    WHERE USERID = @USERID
END
GO

-- Verifies the account when the code matches and has not expired (tipo 2); answers the account.
CREATE PROCEDURE CLAPP_VALIDA_CODIGO
    @USERID varchar(128),
    @CODIGO int
AS
BEGIN
    SET NOCOUNT ON
    UPDATE CLAPP_CUENTAS SET VERIFICADO = 1
    WHERE USERID = @USERID AND ACTIVO = 1 AND CODIGO = @CODIGO AND FECHA_VENC >= GETDATE()
    SELECT USERID, EMAIL, NOMBRE, CODIGO, FECHA_VENC, VERIFICADO, ACTIVO
    FROM CLAPP_CUENTAS
    WHERE USERID = @USERID
END
GO

-- Creates (or renews) an account (tipo 3). Unless the account is already verified, it gets a new
-- six-digit code good for 30 minutes, and enviarCorreo asks for it to be mailed when the e-mail is
-- not already known to be valid (VALIDO 1, which verifies the account at once).
CREATE PROCEDURE CLAPP_CrearCuenta
    @USERID varchar(128),
    @EMAIL varchar(100),
    @NOMBRE varchar(100),
    @VALIDO int = 0
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @enviar bit
    DECLARE @guid varchar(36)
    DECLARE @i int
    DECLARE @CODIGO int
    SET @enviar = 0
    IF NOT EXISTS (SELECT 1 FROM CLAPP_CUENTAS WHERE USERID = @USERID AND ACTIVO = 1 AND VERIFICADO = 1)
    BEGIN
        -- Six hex digits of a new GUID make the code random.
        SET @guid = UPPER(CAST(NEWID() AS varchar(36)))
        SET @CODIGO = 0
        SET @i = 1
        WHILE @i <= 6
        BEGIN
            SET @CODIGO = @CODIGO * 16 + CHARINDEX(SUBSTRING(@guid, @i, 1), '0123456789ABCDEF') - 1
            SET @i = @i + 1
        END
        SET @CODIGO = 100000 + @CODIGO % 900000
        SET @enviar = CASE WHEN @VALIDO = 1 THEN 0 ELSE 1 END
        IF EXISTS (SELECT 1 FROM CLAPP_CUENTAS WHERE USERID = @USERID)
            UPDATE CLAPP_CUENTAS
            SET EMAIL = @EMAIL, NOMBRE = @NOMBRE, CODIGO = @CODIGO, FECHA_VENC = DATEADD(MINUTE, 30, GETDATE()),
                VERIFICADO = CASE WHEN @VALIDO = 1 THEN 1 ELSE 0 END, ACTIVO = 1
            WHERE USERID = @USERID
        ELSE
            INSERT INTO CLAPP_CUENTAS (USERID, EMAIL, NOMBRE, CODIGO, FECHA_VENC, VERIFICADO, ACTIVO)
            VALUES (@USERID, @EMAIL, @NOMBRE, @CODIGO, DATEADD(MINUTE, 30, GETDATE()), CASE WHEN @VALIDO = 1 THEN 1 ELSE 0 END, 1)
    END
    SELECT USERID, EMAIL, NOMBRE, CODIGO, FECHA_VENC, VERIFICADO, ACTIVO, @enviar AS enviarCorreo
    FROM CLAPP_CUENTAS
    WHERE USERID = @USERID
END
GO

-- Deletes the account (tipo 4) and answers what it held, no longer active.
CREATE PROCEDURE CLAPP_EliminarCuenta
    @USERID varchar(128)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @EMAIL varchar(100)
    DECLARE @NOMBRE varchar(100)
    DECLARE @CODIGO int
    DECLARE @FECHA_VENC datetime
    DECLARE @VERIFICADO bit
    SELECT @EMAIL = EMAIL, @NOMBRE = NOMBRE, @CODIGO = CODIGO, @FECHA_VENC = FECHA_VENC, @VERIFICADO = VERIFICADO
    FROM CLAPP_CUENTAS
    WHERE USERID = @USERID
    DELETE FROM CLAPP_CUENTAS WHERE USERID = @USERID
    IF @@ROWCOUNT > 0
        SELECT @USERID AS USERID, @EMAIL AS EMAIL, @NOMBRE AS NOMBRE, @CODIGO AS CODIGO,
               @FECHA_VENC AS FECHA_VENC, @VERIFICADO AS VERIFICADO, CAST(0 AS bit) AS ACTIVO
END
GO

-- The customer's active token (APIS_TOKEN GET), with the time it has left.
CREATE PROCEDURE CLAPP_GetActiveToken
    @NUMCTE decimal(18,0)
AS
BEGIN
    SET NOCOUNT ON
    SELECT TOP 1 FOL_TOKEN, NUMCTE, TOKEN, FECHA_CREACION, FECHA_EXPIRACION, ESTATUS, PLATAFORMA_COMSUME,
           LONGITUDE, LATITUDE, dbo.CLAPP_fnTiempoRestante(FECHA_EXPIRACION) AS TIEMPO_RESTANTE
    FROM CLAPP_TOKENS
    WHERE NUMCTE = @NUMCTE AND ESTATUS = 1 AND FECHA_EXPIRACION > GETDATE()
    ORDER BY FOL_TOKEN DESC
END
GO

-- A new token for the customer, good for 10 minutes; the ones it replaces stop being active.
CREATE PROCEDURE CLAPP_CrearToken
    @NUMCTE decimal(18,0),
    @PLATAFORMA varchar(50),
    @LONGITUDE varchar(30),
    @LATITUDE varchar(30)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @FOL int
    UPDATE CLAPP_TOKENS SET ESTATUS = 0 WHERE NUMCTE = @NUMCTE AND ESTATUS = 1
    INSERT INTO CLAPP_TOKENS (NUMCTE, TOKEN, FECHA_CREACION, FECHA_EXPIRACION, ESTATUS, PLATAFORMA_COMSUME, LONGITUDE, LATITUDE)
    VALUES (@NUMCTE, CAST(NEWID() AS varchar(36)), GETDATE(), DATEADD(MINUTE, 10, GETDATE()), 1, @PLATAFORMA, @LONGITUDE, @LATITUDE)
    SET @FOL = SCOPE_IDENTITY()
    SELECT FOL_TOKEN, NUMCTE, TOKEN, FECHA_CREACION, FECHA_EXPIRACION, ESTATUS, PLATAFORMA_COMSUME,
           LONGITUDE, LATITUDE, dbo.CLAPP_fnTiempoRestante(FECHA_EXPIRACION) AS TIEMPO_RESTANTE
    FROM CLAPP_TOKENS
    WHERE FOL_TOKEN = @FOL
END
GO

-- Distinct values of one level of the catalogue (marca, giro, division, depto, linea, sublinea)
-- among the articles not deleted.
CREATE PROCEDURE CLAPP_getDistinctEstrucApp
    @campo varchar(20)
AS
BEGIN
    SET NOCOUNT ON
    SELECT DISTINCT CASE UPPER(@campo) WHEN 'MARCA' THEN DesMarca WHEN 'GIRO' THEN Giro WHEN 'DIVISION' THEN Division
                    WHEN 'DEPTO' THEN Depto WHEN 'LINEA' THEN Linea WHEN 'SUBLINEA' THEN SubLinea END AS Campo
    FROM CLAPP_ARTICULOS
    WHERE Eliminado = 'N' AND UPPER(@campo) IN ('MARCA', 'GIRO', 'DIVISION', 'DEPTO', 'LINEA', 'SUBLINEA')
    ORDER BY Campo
END
GO

-- Articles not deleted under the given levels (an empty or missing level does not filter), each
-- with its first photo.
CREATE PROCEDURE CLAPP_cargaArticulosFiltros
    @marca varchar(50) = NULL,
    @giro varchar(50) = NULL,
    @division varchar(50) = NULL,
    @depto varchar(50) = NULL,
    @linea varchar(50) = NULL,
    @sublinea varchar(50) = NULL
AS
BEGIN
    SET NOCOUNT ON
    SELECT a.Base, a.Color, a.Marca, a.DesMarca, a.DesColor, a.Estilo, a.Acabado, a.Regleta, a.Corrida, a.Giro,
           a.Division, a.Depto, a.Linea, a.SubLinea, a.Descripl, a.Clase, a.FechaAlt, a.Eliminado,
           a.FECHA_MODIFICACION, f.Imagen, f.Ruta,
           (SELECT VALOR FROM CLAPP_PARAMETROS WHERE PARAMETRO = 'RootUrl') AS RootUrl
    FROM CLAPP_ARTICULOS a
    LEFT JOIN CLAPP_ARTICULOS_FOTOS f ON f.Base = a.Base AND f.Color = a.Color AND f.Num_Foto = 1
    WHERE a.Eliminado = 'N'
      AND (ISNULL(@marca, '') = '' OR a.DesMarca = @marca)
      AND (ISNULL(@giro, '') = '' OR a.Giro = @giro)
      AND (ISNULL(@division, '') = '' OR a.Division = @division)
      AND (ISNULL(@depto, '') = '' OR a.Depto = @depto)
      AND (ISNULL(@linea, '') = '' OR a.Linea = @linea)
      AND (ISNULL(@sublinea, '') = '' OR a.SubLinea = @sublinea)
    ORDER BY a.Base, a.Color
END
GO

-- The ten newest of those articles.
CREATE PROCEDURE CLAPP_cargaArticulosFiltrostop10
    @marca varchar(50) = NULL,
    @giro varchar(50) = NULL,
    @division varchar(50) = NULL,
    @depto varchar(50) = NULL,
    @linea varchar(50) = NULL,
    @sublinea varchar(50) = NULL
AS
BEGIN
    SET NOCOUNT ON
    SELECT TOP 10 a.Base, a.Color, a.Marca, a.DesMarca, a.DesColor, a.Estilo, a.Acabado, a.Regleta, a.Corrida, a.Giro,
           a.Division, a.Depto, a.Linea, a.SubLinea, a.Descripl, a.Clase, a.FechaAlt, a.Eliminado,
           a.FECHA_MODIFICACION, f.Imagen, f.Ruta,
           (SELECT VALOR FROM CLAPP_PARAMETROS WHERE PARAMETRO = 'RootUrl') AS RootUrl
    FROM CLAPP_ARTICULOS a
    LEFT JOIN CLAPP_ARTICULOS_FOTOS f ON f.Base = a.Base AND f.Color = a.Color AND f.Num_Foto = 1
    WHERE a.Eliminado = 'N'
      AND (ISNULL(@marca, '') = '' OR a.DesMarca = @marca)
      AND (ISNULL(@giro, '') = '' OR a.Giro = @giro)
      AND (ISNULL(@division, '') = '' OR a.Division = @division)
      AND (ISNULL(@depto, '') = '' OR a.Depto = @depto)
      AND (ISNULL(@linea, '') = '' OR a.Linea = @linea)
      AND (ISNULL(@sublinea, '') = '' OR a.SubLinea = @sublinea)
    ORDER BY a.FechaAlt DESC, a.Base DESC
END
GO

-- One article by base and colour: a row per photo (Repo reads the article from the first row and
-- the photos from all of them).
CREATE PROCEDURE CLAPP_getArticuloBaseColor
    @base decimal(18,0),
    @color int
AS
BEGIN
    SET NOCOUNT ON
    SELECT a.Base, a.Color, a.Marca, a.DesMarca, a.DesColor, a.Estilo, a.Acabado, a.Regleta, a.Corrida, a.Giro,
           a.Division, a.Depto, a.Linea, a.SubLinea, a.Descripl, a.Clase, a.FechaAlt, a.Eliminado,
           a.FECHA_MODIFICACION, f.Imagen, f.Ruta, f.Num_Foto,
           (SELECT VALOR FROM CLAPP_PARAMETROS WHERE PARAMETRO = 'RootUrl') AS RootUrl
    FROM CLAPP_ARTICULOS a
    LEFT JOIN CLAPP_ARTICULOS_FOTOS f ON f.Base = a.Base AND f.Color = a.Color
    WHERE a.Base = @base AND a.Color = @color
    ORDER BY f.Num_Foto
END
GO

CREATE PROCEDURE CLAPP_getTallas
    @regleta int
AS
BEGIN
    SET NOCOUNT ON
    SELECT TALLA, DESCRIPL FROM CLAPP_TALLAS WHERE REGLETA = @regleta ORDER BY TALLA
END
GO

-- Stores that have the article in that colour and size.
CREATE PROCEDURE CLAPP_getExistencias
    @base decimal(18,0),
    @color int,
    @talla int
AS
BEGIN
    SET NOCOUNT ON
    SELECT NUMALM, EXISTENCIA
    FROM CLAPP_EXISTENCIAS
    WHERE Base = @base AND Color = @color AND TALLA = @talla AND EXISTENCIA > 0
    ORDER BY NUMALM
END
GO

CREATE PROCEDURE CLAPP_GET_ALMACENES
AS
BEGIN
    SET NOCOUNT ON
    SELECT NUMALM, SEGMENTO, NOMBRE_TIENDA, DIRECCION, LATITUDE, LONGITUDE, PIN
    FROM CLAPP_ALMACENES
    WHERE ACTIVO = 1
    ORDER BY NUMALM
END
GO

-- The customer's notifications, newest first.
CREATE PROCEDURE CLAPP_getNotificaciones_usuario
    @numcte decimal(18,0)
AS
BEGIN
    SET NOCOUNT ON
    SELECT TITULO AS titulo, CUERPO AS cuerpo
    FROM CLAPP_NOTIFICACIONES
    WHERE NUMCTE = @numcte
    ORDER BY FECHA DESC, ID_NOTIFICACION DESC
END
GO

-- Marks the customer's notifications as seen; answers how many it marked.
CREATE PROCEDURE CLAPP_Notificaciones_vistas
    @numcte decimal(18,0)
AS
BEGIN
    SET NOCOUNT ON
    UPDATE CLAPP_NOTIFICACIONES SET VISTA = 1 WHERE NUMCTE = @numcte AND VISTA = 0
    SELECT @@ROWCOUNT AS MARCADAS
END
GO

CREATE PROCEDURE CLAPP_NotificacionesNoVistas
    @numcte decimal(18,0)
AS
BEGIN
    SET NOCOUNT ON
    SELECT COUNT(*) AS NO_VISTAS FROM CLAPP_NOTIFICACIONES WHERE NUMCTE = @numcte AND VISTA = 0
END
GO

-- Until when the Buen Fin bill is good: the end of the campaign running or next to come (yyyy-mm-dd).
CREATE PROCEDURE CLAPP_OBTENER_VIG_BILLETE
AS
BEGIN
    SET NOCOUNT ON
    SELECT TOP 1 CONVERT(varchar(10), FECHA_FIN, 120) AS VIGENCIA
    FROM CLAPP_BILLETE_BUEN_FIN
    WHERE FECHA_FIN >= CAST(GETDATE() AS date)
    ORDER BY FECHA_INICIO
END
GO

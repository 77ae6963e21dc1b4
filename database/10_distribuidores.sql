USE SELDARAWEB
GO
-- Distributors of the app, keyed by the full number the app sends (zone * 100000 + local number,
-- e.g. 100001 is zone 1, local distributor 1). CONDIS is the app password.
CREATE TABLE DISTRIBUIDORES (
    NUMDIS int NOT NULL PRIMARY KEY,
    NOMDIS varchar(120) NOT NULL DEFAULT '',
    DIRDIS varchar(200) NOT NULL DEFAULT '',
    TELDIS varchar(20) NOT NULL DEFAULT '',
    CELDIS varchar(20) NOT NULL DEFAULT '',
    EMAILDIS varchar(120) NOT NULL DEFAULT '',
    USRDIS int NOT NULL DEFAULT 0,
    CONDIS varchar(50) NOT NULL,
    FECNACDIS datetime NULL,
    ACEPTO_TYC int NOT NULL DEFAULT 0,
    FECTYC datetime NULL,
    BONIF varchar(20) NOT NULL DEFAULT '',
    TOKEN_FIREBASE varchar(500) NULL
)
GO
-- The app's activity log (applog): one row per event of a distributor.
CREATE TABLE APP_BITACORA (
    ID int IDENTITY(1,1) PRIMARY KEY,
    NUMDIS int NOT NULL,
    EVENTO varchar(100) NOT NULL,
    FECHA datetime NOT NULL DEFAULT GETDATE()
)
GO
-- Help videos the app lists (DISAPP_GET_VIDEOS reads it inline).
CREATE TABLE APP_VIDEOS (
    ID int IDENTITY(1,1) PRIMARY KEY,
    TITULO varchar(120) NOT NULL,
    DESCRIP varchar(500) NOT NULL DEFAULT '',
    URL varchar(300) NOT NULL
)
GO
-- Sign-in: the distributor's row when number and password match, no row otherwise.
CREATE PROCEDURE loginwebdis
    @numdis int,
    @condis varchar(50)
AS
BEGIN
    SET NOCOUNT ON
    SELECT NUMDIS, CONDIS, CELDIS, TELDIS, DIRDIS, EMAILDIS, NOMDIS, USRDIS, FECNACDIS, ACEPTO_TYC
    FROM DISTRIBUIDORES
    WHERE NUMDIS = @numdis AND CONDIS = @condis
END
GO
CREATE PROCEDURE applog
    @numdis int,
    @Evento varchar(100)
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO APP_BITACORA (NUMDIS, EVENTO, FECHA) VALUES (@numdis, @Evento, GETDATE())
END
GO
-- The distributor's profile; the zone is the leading digit of the number.
CREATE PROCEDURE webdisinfo
    @numdis int
AS
BEGIN
    SET NOCOUNT ON
    SELECT NUMDIS, CONDIS, CELDIS, TELDIS, FECNACDIS, DIRDIS, EMAILDIS, ACEPTO_TYC, NOMDIS,
           NUMDIS / 100000 AS ZONA, BONIF, USRDIS
    FROM DISTRIBUIDORES
    WHERE NUMDIS = @numdis
END
GO
CREATE PROCEDURE actualizarperfilwebdis
    @numdis int,
    @teldis varchar(20),
    @celdis varchar(20),
    @emaildis varchar(120)
AS
BEGIN
    SET NOCOUNT ON
    UPDATE DISTRIBUIDORES SET TELDIS = @teldis, CELDIS = @celdis, EMAILDIS = @emaildis
    WHERE NUMDIS = @numdis
END
GO
CREATE PROCEDURE updatepass
    @numdis int,
    @condis varchar(50)
AS
BEGIN
    SET NOCOUNT ON
    UPDATE DISTRIBUIDORES SET CONDIS = @condis WHERE NUMDIS = @numdis
END
GO
-- Accepting the terms and conditions records the birth date asked with them.
CREATE PROCEDURE updateTyC
    @numdis int,
    @fecnac datetime
AS
BEGIN
    SET NOCOUNT ON
    UPDATE DISTRIBUIDORES SET FECNACDIS = @fecnac, ACEPTO_TYC = 1, FECTYC = GETDATE()
    WHERE NUMDIS = @numdis
END
GO
CREATE PROCEDURE updateteTokenFirebase
    @numdis int,
    @token varchar(500)
AS
BEGIN
    SET NOCOUNT ON
    UPDATE DISTRIBUIDORES SET TOKEN_FIREBASE = @token WHERE NUMDIS = @numdis
END
GO

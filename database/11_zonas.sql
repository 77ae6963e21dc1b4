USE CREDITO
GO
-- The zone databases, with the tables and columns the inline statements of Repo read (micuenta,
-- cortes, tabulador, tabuladorPorZona, DISAPP_OBTENER_DATOS_VD). Zones: 1 CREDITO/SUPER,
-- 2 CREDITODGO/SUPER_DGO, 3 CREDITOSAL/SUPER_SALTILLO, 5 CREDITOCHI/SUPER_CHIHUAHUA. Distributor
-- numbers here are local to the zone (the app's number less zone * 100000).
-- Credit line of each distributor of the zone.
CREATE TABLE CLZDIST (
    NUMDIS int NOT NULL,
    ZONA int NOT NULL,
    LIMCRE decimal(12,2) NOT NULL DEFAULT 0
)
GO
-- One row per distributor and cut: the minimum payment of that cut.
CREATE TABLE ENCCORCR (
    NUMDIS int NOT NULL,
    FECCOR datetime NOT NULL,
    ABOMIN decimal(12,2) NOT NULL DEFAULT 0
)
GO
-- Cut calendar: NUMFOR 1 is the distributors' cut, CLZCOREJE 'S' once it has run.
CREATE TABLE CLZD1FOR (
    NUMFOR int NOT NULL,
    CLZFECCOR datetime NOT NULL,
    CLZCOREJE char(1) NOT NULL DEFAULT 'N'
)
GO
-- Cut detail: which distributor's customers were in each cut.
CREATE TABLE DETCORCR (
    NUMDIS int NOT NULL,
    NUMCTE decimal(12,0) NOT NULL,
    FECCOR datetime NOT NULL
)
GO
-- Commission factor by purchase range.
CREATE TABLE TabuladorFacComDist (
    id int IDENTITY(1,1) PRIMARY KEY,
    rangoInicial decimal(12,2) NOT NULL,
    rangoFinal decimal(12,2) NOT NULL,
    dia int NOT NULL,
    factor decimal(9,4) NOT NULL,
    diasTolerancia int NOT NULL,
    AplicaCargos bit NOT NULL DEFAULT 0
)
GO
USE CREDITODGO
GO
-- Credit line of each distributor of the zone.
CREATE TABLE CLZDIST (
    NUMDIS int NOT NULL,
    ZONA int NOT NULL,
    LIMCRE decimal(12,2) NOT NULL DEFAULT 0
)
GO
-- One row per distributor and cut: the minimum payment of that cut.
CREATE TABLE ENCCORCR (
    NUMDIS int NOT NULL,
    FECCOR datetime NOT NULL,
    ABOMIN decimal(12,2) NOT NULL DEFAULT 0
)
GO
-- Cut calendar: NUMFOR 1 is the distributors' cut, CLZCOREJE 'S' once it has run.
CREATE TABLE CLZD1FOR (
    NUMFOR int NOT NULL,
    CLZFECCOR datetime NOT NULL,
    CLZCOREJE char(1) NOT NULL DEFAULT 'N'
)
GO
-- Cut detail: which distributor's customers were in each cut.
CREATE TABLE DETCORCR (
    NUMDIS int NOT NULL,
    NUMCTE decimal(12,0) NOT NULL,
    FECCOR datetime NOT NULL
)
GO
-- Commission factor by purchase range.
CREATE TABLE TabuladorFacComDist (
    id int IDENTITY(1,1) PRIMARY KEY,
    rangoInicial decimal(12,2) NOT NULL,
    rangoFinal decimal(12,2) NOT NULL,
    dia int NOT NULL,
    factor decimal(9,4) NOT NULL,
    diasTolerancia int NOT NULL,
    AplicaCargos bit NOT NULL DEFAULT 0
)
GO
-- Customers of the zone.
CREATE TABLE CLZCLIENDGO (
    NUMCTE decimal(12,0) NOT NULL PRIMARY KEY,
    NOMCTE varchar(60) NOT NULL DEFAULT '',
    APPCTE varchar(60) NOT NULL DEFAULT '',
    APMCTE varchar(60) NOT NULL DEFAULT '',
    NUM_TARJETA bigint NULL
)
GO
USE CREDITOSAL
GO
-- Credit line of each distributor of the zone.
CREATE TABLE CLZDIST (
    NUMDIS int NOT NULL,
    ZONA int NOT NULL,
    LIMCRE decimal(12,2) NOT NULL DEFAULT 0
)
GO
-- One row per distributor and cut: the minimum payment of that cut.
CREATE TABLE ENCCORCR (
    NUMDIS int NOT NULL,
    FECCOR datetime NOT NULL,
    ABOMIN decimal(12,2) NOT NULL DEFAULT 0
)
GO
-- Cut calendar: NUMFOR 1 is the distributors' cut, CLZCOREJE 'S' once it has run.
CREATE TABLE CLZD1FOR (
    NUMFOR int NOT NULL,
    CLZFECCOR datetime NOT NULL,
    CLZCOREJE char(1) NOT NULL DEFAULT 'N'
)
GO
-- Cut detail: which distributor's customers were in each cut.
CREATE TABLE DETCORCR (
    NUMDIS int NOT NULL,
    NUMCTE decimal(12,0) NOT NULL,
    FECCOR datetime NOT NULL
)
GO
-- Commission factor by purchase range.
CREATE TABLE TabuladorFacComDist (
    id int IDENTITY(1,1) PRIMARY KEY,
    rangoInicial decimal(12,2) NOT NULL,
    rangoFinal decimal(12,2) NOT NULL,
    dia int NOT NULL,
    factor decimal(9,4) NOT NULL,
    diasTolerancia int NOT NULL,
    AplicaCargos bit NOT NULL DEFAULT 0
)
GO
-- Customers of the zone.
CREATE TABLE CLZCLIENSAL (
    NUMCTE decimal(12,0) NOT NULL PRIMARY KEY,
    NOMCTE varchar(60) NOT NULL DEFAULT '',
    APPCTE varchar(60) NOT NULL DEFAULT '',
    APMCTE varchar(60) NOT NULL DEFAULT '',
    NUM_TARJETA bigint NULL
)
GO
USE CREDITOCHI
GO
-- Credit line of each distributor of the zone.
CREATE TABLE CLZDIST (
    NUMDIS int NOT NULL,
    ZONA int NOT NULL,
    LIMCRE decimal(12,2) NOT NULL DEFAULT 0
)
GO
-- One row per distributor and cut: the minimum payment of that cut.
CREATE TABLE ENCCORCR (
    NUMDIS int NOT NULL,
    FECCOR datetime NOT NULL,
    ABOMIN decimal(12,2) NOT NULL DEFAULT 0
)
GO
-- Cut calendar: NUMFOR 1 is the distributors' cut, CLZCOREJE 'S' once it has run.
CREATE TABLE CLZD1FOR (
    NUMFOR int NOT NULL,
    CLZFECCOR datetime NOT NULL,
    CLZCOREJE char(1) NOT NULL DEFAULT 'N'
)
GO
-- Cut detail: which distributor's customers were in each cut.
CREATE TABLE DETCORCR (
    NUMDIS int NOT NULL,
    NUMCTE decimal(12,0) NOT NULL,
    FECCOR datetime NOT NULL
)
GO
-- Commission factor by purchase range.
CREATE TABLE TabuladorFacComDist (
    id int IDENTITY(1,1) PRIMARY KEY,
    rangoInicial decimal(12,2) NOT NULL,
    rangoFinal decimal(12,2) NOT NULL,
    dia int NOT NULL,
    factor decimal(9,4) NOT NULL,
    diasTolerancia int NOT NULL,
    AplicaCargos bit NOT NULL DEFAULT 0
)
GO
-- Customers of the zone.
CREATE TABLE CLZCLIENCHI (
    NUMCTE decimal(12,0) NOT NULL PRIMARY KEY,
    NOMCTE varchar(60) NOT NULL DEFAULT '',
    APPCTE varchar(60) NOT NULL DEFAULT '',
    APMCTE varchar(60) NOT NULL DEFAULT '',
    NUM_TARJETA bigint NULL
)
GO
USE SUPER
GO
-- Balances of each distributor of the zone: credit purchases and store (super) purchases.
CREATE TABLE distrib (
    NUM_DIS int NOT NULL,
    ZONA int NOT NULL,
    SALDO decimal(12,2) NOT NULL DEFAULT 0,
    SALDO_SUPER decimal(12,2) NOT NULL DEFAULT 0
)
GO
-- Digital vouchers of every zone (ZONA): issued to a customer (NUMCTE) for MONTO, with what is
-- left of each (SALDO); ESTATUS 0 active, 1 used up, 2 cancelled; past FECVEN an active one is expired.
CREATE TABLE VALE_DIGITAL (
    ID int IDENTITY(1,1) PRIMARY KEY,
    NUMDIS int NOT NULL,
    ZONA int NOT NULL,
    NUMCTE decimal(12,0) NOT NULL,
    MONTO decimal(12,2) NOT NULL,
    SALDO decimal(12,2) NOT NULL,
    FECHA datetime NOT NULL DEFAULT GETDATE(),
    FECVEN datetime NOT NULL,
    ESTATUS int NOT NULL DEFAULT 0
)
GO
-- Customers of zone 1.
CREATE TABLE CLZCLIEN (
    NUMCTE decimal(12,0) NOT NULL PRIMARY KEY,
    NOMCTE varchar(60) NOT NULL DEFAULT '',
    APPCTE varchar(60) NOT NULL DEFAULT '',
    APMCTE varchar(60) NOT NULL DEFAULT '',
    NUM_TARJETA bigint NULL
)
GO
-- Available credit of a distributor: the limit less both balances (NULL when unknown).
CREATE FUNCTION dbo.fnc_SaldoDis (@numdis int, @zona int)
RETURNS decimal(22,2)
AS
BEGIN
    DECLARE @saldo decimal(22,2)
    SELECT @saldo = D.LIMCRE - (DS.SALDO + DS.SALDO_SUPER)
    FROM dbo.distrib DS
    INNER JOIN CREDITO.dbo.CLZDIST D ON D.NUMDIS = DS.NUM_DIS AND D.ZONA = DS.ZONA
    WHERE DS.NUM_DIS = @numdis AND DS.ZONA = @zona
    RETURN @saldo
END
GO
USE SUPER_DGO
GO
-- Balances of each distributor of the zone: credit purchases and store (super) purchases.
CREATE TABLE distrib (
    NUM_DIS int NOT NULL,
    ZONA int NOT NULL,
    SALDO decimal(12,2) NOT NULL DEFAULT 0,
    SALDO_SUPER decimal(12,2) NOT NULL DEFAULT 0
)
GO
-- Available credit of a distributor: the limit less both balances (NULL when unknown).
CREATE FUNCTION dbo.fnc_SaldoDis (@numdis int, @zona int)
RETURNS decimal(22,2)
AS
BEGIN
    DECLARE @saldo decimal(22,2)
    SELECT @saldo = D.LIMCRE - (DS.SALDO + DS.SALDO_SUPER)
    FROM dbo.distrib DS
    INNER JOIN CREDITODGO.dbo.CLZDIST D ON D.NUMDIS = DS.NUM_DIS AND D.ZONA = DS.ZONA
    WHERE DS.NUM_DIS = @numdis AND DS.ZONA = @zona
    RETURN @saldo
END
GO
USE SUPER_SALTILLO
GO
-- Balances of each distributor of the zone: credit purchases and store (super) purchases.
CREATE TABLE distrib (
    NUM_DIS int NOT NULL,
    ZONA int NOT NULL,
    SALDO decimal(12,2) NOT NULL DEFAULT 0,
    SALDO_SUPER decimal(12,2) NOT NULL DEFAULT 0
)
GO
-- Available credit of a distributor: the limit less both balances (NULL when unknown).
CREATE FUNCTION dbo.fnc_SaldoDis (@numdis int, @zona int)
RETURNS decimal(22,2)
AS
BEGIN
    DECLARE @saldo decimal(22,2)
    SELECT @saldo = D.LIMCRE - (DS.SALDO + DS.SALDO_SUPER)
    FROM dbo.distrib DS
    INNER JOIN CREDITOSAL.dbo.CLZDIST D ON D.NUMDIS = DS.NUM_DIS AND D.ZONA = DS.ZONA
    WHERE DS.NUM_DIS = @numdis AND DS.ZONA = @zona
    RETURN @saldo
END
GO
USE SUPER_CHIHUAHUA
GO
-- Balances of each distributor of the zone: credit purchases and store (super) purchases.
CREATE TABLE distrib (
    NUM_DIS int NOT NULL,
    ZONA int NOT NULL,
    SALDO decimal(12,2) NOT NULL DEFAULT 0,
    SALDO_SUPER decimal(12,2) NOT NULL DEFAULT 0
)
GO
-- Available credit of a distributor: the limit less both balances (NULL when unknown).
CREATE FUNCTION dbo.fnc_SaldoDis (@numdis int, @zona int)
RETURNS decimal(22,2)
AS
BEGIN
    DECLARE @saldo decimal(22,2)
    SELECT @saldo = D.LIMCRE - (DS.SALDO + DS.SALDO_SUPER)
    FROM dbo.distrib DS
    INNER JOIN CREDITOCHI.dbo.CLZDIST D ON D.NUMDIS = DS.NUM_DIS AND D.ZONA = DS.ZONA
    WHERE DS.NUM_DIS = @numdis AND DS.ZONA = @zona
    RETURN @saldo
END
GO

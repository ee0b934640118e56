-- Tenant database: the users (Pfleger) with their logins, personal data, contacts and sign-in tokens.
CREATE TABLE dbo.tblPfleger (
    PflegerID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Nachname nvarchar(100) NULL,
    Vorname nvarchar(100) NULL,
    Benutzername nvarchar(128) NULL,
    TdIdentityId int NULL,
    Status smallint NOT NULL DEFAULT 0,
    PValue bigint NULL
)
GO

CREATE TABLE dbo.tblPfleger1 (
    PflegerID int NOT NULL PRIMARY KEY,
    Geburtstag datetime NULL,
    Geschlecht nvarchar(10) NULL
)
GO

CREATE TABLE dbo.tblBezugspersonen (
    BPersonID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BezugsTypID int NOT NULL,
    Nachname nvarchar(100) NULL,
    Vorname nvarchar(100) NULL,
    Anrede nvarchar(50) NULL,
    Anschrift nvarchar(200) NULL,
    Postleitzahl nvarchar(20) NULL,
    Ort nvarchar(100) NULL,
    Land nvarchar(100) NULL,
    Feld1 nvarchar(200) NULL,
    Feld2 nvarchar(200) NULL
)
GO

CREATE TABLE dbo.tblPflegerBezugspersonen (
    BezugID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PflegerID int NOT NULL,
    BPersonID int NOT NULL,
    Beziehung nvarchar(100) NULL,
    Notiz nvarchar(max) NULL
)
GO

CREATE TABLE dbo.tblBezugspersonKontakt (
    KontaktID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BPersonID int NOT NULL,
    Bezeichnung nvarchar(100) NULL,
    Kontakt nvarchar(200) NULL
)
GO

-- Sign-in tokens handed out to other programs (client tdtoken_v)
CREATE TABLE dbo.tblPflegerToken (
    Token uniqueidentifier NOT NULL PRIMARY KEY,
    PflegerID int NOT NULL,
    SeniorID int NULL,
    UseCase int NOT NULL DEFAULT 0,
    HostID int NULL,
    GueltigBis datetime NOT NULL
)
GO

CREATE FUNCTION dbo.fnTdPValue(@PflegerID int)
RETURNS bigint
AS
BEGIN
    RETURN (select PValue from tblPfleger where PflegerID = @PflegerID)
END
GO

CREATE PROCEDURE dbo.proctblPflegerTokenCheck
    @Token uniqueidentifier,
    @PflegerId int OUTPUT,
    @SeniorId int OUTPUT,
    @UseCase int OUTPUT,
    @HostId int OUTPUT
AS
    select @PflegerId = PflegerID, @SeniorId = SeniorID, @UseCase = UseCase, @HostId = HostID
    from tblPflegerToken
    where Token = @Token and GueltigBis > GETDATE()
GO

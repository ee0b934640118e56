-- Tenant database: clients (Senior) with their bookings, addresses and documentation, stations and rooms,
-- the groups and relationship names of the address file, and the program's settings.
CREATE TABLE dbo.tblSenior (
    SeniorID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Nachname nvarchar(100) NULL,
    Vorname nvarchar(100) NULL,
    Status smallint NOT NULL DEFAULT 0
)
GO

CREATE TABLE dbo.tblSenior1 (
    SeniorID int NOT NULL PRIMARY KEY REFERENCES dbo.tblSenior (SeniorID) ON DELETE CASCADE,
    Geburtstag datetime NULL,
    Geschlecht nvarchar(10) NULL
)
GO

-- Datenblatt and Anamnese entries
CREATE TABLE dbo.tblSenior2 (
    Senior2ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SeniorID int NOT NULL,
    Formular nvarchar(100) NULL,
    Inhalt nvarchar(max) NULL
)
GO

CREATE TABLE dbo.tblSeniorBezugspersonen (
    BezugID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SeniorID int NOT NULL REFERENCES dbo.tblSenior (SeniorID) ON DELETE CASCADE,
    BPersonID int NOT NULL,
    Beziehung nvarchar(100) NULL,
    Notiz nvarchar(max) NULL
)
GO

CREATE TABLE dbo.tblStation (
    Station nvarchar(50) NOT NULL PRIMARY KEY
)
GO

CREATE TABLE dbo.tblZimmer (
    Station nvarchar(50) NOT NULL,
    Zimmer nvarchar(50) NOT NULL,
    Mehrfachbelegung bit NOT NULL DEFAULT 0,
    Imaginaer bit NOT NULL DEFAULT 0,
    Abrechnung bit NULL,
    PflegePlanung bit NOT NULL DEFAULT 0,
    PRIMARY KEY (Station, Zimmer)
)
GO

CREATE TABLE dbo.tblSeniorBelegung (
    BelegungID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SeniorID int NOT NULL REFERENCES dbo.tblSenior (SeniorID) ON DELETE CASCADE,
    Station nvarchar(50) NOT NULL,
    Zimmer nvarchar(50) NOT NULL,
    vonDatum datetime NOT NULL,
    bisDatum datetime NULL
)
GO

-- Durchführungsnachweise (Status 2: deleted) and reports
CREATE TABLE dbo.tblDFN (
    DFNID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SeniorID int NOT NULL REFERENCES dbo.tblSenior (SeniorID) ON DELETE CASCADE,
    Datum datetime NULL,
    Status smallint NOT NULL DEFAULT 0
)
GO

CREATE TABLE dbo.tblBericht (
    BerichtID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SeniorID int NOT NULL,
    Datum datetime NULL,
    Bericht nvarchar(max) NULL
)
GO

CREATE TABLE dbo.tblGruppeBezugsperson (
    GruppeBPersonID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Bezeichnung nvarchar(100) NOT NULL
)
GO

CREATE TABLE dbo.tblBezugspersonGruppe (
    BPersonID int NOT NULL REFERENCES dbo.tblBezugspersonen (BPersonID) ON DELETE CASCADE,
    GruppeBPersonID int NOT NULL REFERENCES dbo.tblGruppeBezugsperson (GruppeBPersonID),
    PRIMARY KEY (BPersonID, GruppeBPersonID)
)
GO

CREATE TABLE dbo.tblBeziehungsBezeichnung (
    BeziehungID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Bezeichnung nvarchar(100) NOT NULL
)
GO

-- Settings by name and type (tdcEinstellung); PflegerID 0 for settings not kept per user; Wert may be BasPar text
CREATE TABLE dbo.tblEinstellung (
    EinstellungID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name nvarchar(100) NOT NULL,
    Typ int NOT NULL,
    PflegerID int NOT NULL DEFAULT 0,
    Wert nvarchar(max) NULL
)
GO

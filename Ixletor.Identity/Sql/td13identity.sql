-- Identity database (connections "td13identity" and "td13"): the tables of TdIdentityDbContext.
CREATE TABLE dbo.Users (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserName nvarchar(256) NOT NULL,
    UserName_Lower nvarchar(256) NOT NULL,
    PasswordHash nvarchar(400) NULL,
    TwoFactorEnabled bit NOT NULL DEFAULT 0
)
GO

CREATE TABLE dbo.Tenants (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name nvarchar(100) NOT NULL
)
GO

CREATE TABLE dbo.UserTenants (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserId int NOT NULL REFERENCES dbo.Users(Id),
    TenantId int NOT NULL REFERENCES dbo.Tenants(Id)
)
GO

CREATE TABLE dbo.Fido2Devices (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserId int NOT NULL REFERENCES dbo.Users(Id),
    CredentialId varbinary(1024) NOT NULL,
    PublicKey varbinary(1024) NOT NULL,
    UserHandle varbinary(128) NOT NULL,
    SignatureCounter bigint NOT NULL DEFAULT 0
)
GO

CREATE TABLE dbo.U2FDevices (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserId int NOT NULL REFERENCES dbo.Users(Id),
    KeyHandle varbinary(1024) NOT NULL,
    PublicKey varbinary(128) NOT NULL,
    CounterDevice bigint NOT NULL DEFAULT 0
)
GO

CREATE TABLE dbo.YubiKeys (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserId int NOT NULL REFERENCES dbo.Users(Id),
    PublicId nvarchar(16) NOT NULL
)
GO

CREATE TABLE dbo.OtpDevices (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserId int NOT NULL REFERENCES dbo.Users(Id),
    Secret varbinary(64) NOT NULL
)
GO

CREATE TABLE dbo.TenantClaims (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TenantId int NOT NULL REFERENCES dbo.Tenants(Id),
    Type nvarchar(100) NOT NULL,
    Value nvarchar(400) NOT NULL
)
GO

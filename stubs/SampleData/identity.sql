-- Sample data for the identity database td13identity (after 007_Ixletor/src/Sql/td13identity.sql, into a fresh
-- database: the ids below are the order of the inserts). Passwords: user name in lower case + "123".
INSERT INTO Tenants (Name) VALUES (N'Nord')
INSERT INTO Tenants (Name) VALUES (N'Sued')
GO

-- 1 anna: password, tenants Nord and Sued
INSERT INTO Users (UserName, UserName_Lower, PasswordHash, TwoFactorEnabled) VALUES (N'Anna', N'anna', N'100000:YiaMArO6Jq0VhQMG90kFkA==:RV7C8XljMG/oNPwhsYotmzBGi1i9COuq7Sd1pL+Wtzw=', 0)
-- 2 neu: migrated without password; its first password is its id ("2") and must be changed
INSERT INTO Users (UserName, UserName_Lower, PasswordHash, TwoFactorEnabled) VALUES (N'Neu', N'neu', NULL, 0)
-- 3 fido: second factor FIDO2 (tests register a software key for it)
INSERT INTO Users (UserName, UserName_Lower, PasswordHash, TwoFactorEnabled) VALUES (N'Fido', N'fido', N'100000:AbZi7llCgIBUcWqvgwAktg==:78WKKy/Q3tt51D8moCaZkRBzO7CNrVHNRpSO9PYaqnM=', 1)
-- 4 otto: only tenant Sued
INSERT INTO Users (UserName, UserName_Lower, PasswordHash, TwoFactorEnabled) VALUES (N'Otto', N'otto', N'100000:IVELzU1p3Dt41k/PxSzRWg==:loIngTa9g10jnty9tEegx2XeU3fNZJgiFWrsHRIT/eU=', 0)
-- 5 yuki: second factor YubiKey vvccccbcdefg (a key of stubs/YubiCloud/keys.json)
INSERT INTO Users (UserName, UserName_Lower, PasswordHash, TwoFactorEnabled) VALUES (N'Yuki', N'yuki', N'100000:5xdk+F1Qx9rQRc2HsQCNBQ==:ceWdLWR3d7sqE52u8VUHw11iHY+7L8V6BGm+n7iwS7Y=', 1)
GO

INSERT INTO UserTenants (UserId, TenantId) VALUES (1, 1)
INSERT INTO UserTenants (UserId, TenantId) VALUES (1, 2)
INSERT INTO UserTenants (UserId, TenantId) VALUES (2, 1)
INSERT INTO UserTenants (UserId, TenantId) VALUES (3, 1)
INSERT INTO UserTenants (UserId, TenantId) VALUES (4, 2)
INSERT INTO UserTenants (UserId, TenantId) VALUES (5, 1)
GO

INSERT INTO YubiKeys (UserId, PublicId) VALUES (5, N'vvccccbcdefg')
GO

-- claims that td13 tokens of tenant Nord carry
INSERT INTO TenantClaims (TenantId, Type, Value) VALUES (1, N'endpoint', N'https://localhost:5002/')
INSERT INTO TenantClaims (TenantId, Type, Value) VALUES (1, N'feature', N'pflege')
INSERT INTO TenantClaims (TenantId, Type, Value) VALUES (1, N'squirrelurl', N'https://localhost:5002/updates')
GO

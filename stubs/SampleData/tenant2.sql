-- Sample data for tenant database tenant2 (tenant "Sued"), after its DbUp scripts: Anna and Otto (identity users 1 and 4).
INSERT INTO tblPfleger (Nachname, Vorname, Benutzername, TdIdentityId, Status, PValue) VALUES (N'Muster', N'Anna', NULL, 1, 0, 4711)
INSERT INTO tblPfleger (Nachname, Vorname, Benutzername, TdIdentityId, Status, PValue) VALUES (N'Ohne', N'Otto', NULL, 4, 0, 1)
GO

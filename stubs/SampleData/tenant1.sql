-- Sample data for tenant database tenant1 (tenant "Nord"), after its DbUp scripts, into fresh tables.
-- Logins: Anna (identity user 1), Bernd (SQL login bernd / bernd123), Neumann (identity user 2, no password yet),
-- Fidel (identity user 3), Ohne (identity user 4, who has no access to Nord), Yuki (identity user 5).
INSERT INTO tblPfleger (Nachname, Vorname, Benutzername, TdIdentityId, Status, PValue) VALUES (N'Muster', N'Anna', NULL, 1, 0, 4711)
INSERT INTO tblPfleger (Nachname, Vorname, Benutzername, TdIdentityId, Status, PValue) VALUES (N'Beispiel', N'Bernd', N'bernd', NULL, 0, 42)
INSERT INTO tblPfleger (Nachname, Vorname, Benutzername, TdIdentityId, Status, PValue) VALUES (N'Neumann', N'Nina', NULL, 2, 0, 1)
INSERT INTO tblPfleger (Nachname, Vorname, Benutzername, TdIdentityId, Status, PValue) VALUES (N'Fidel', N'Fritz', NULL, 3, 0, 1)
INSERT INTO tblPfleger (Nachname, Vorname, Benutzername, TdIdentityId, Status, PValue) VALUES (N'Ohne', N'Otto', NULL, 4, 0, 1)
INSERT INTO tblPfleger (Nachname, Vorname, Benutzername, TdIdentityId, Status, PValue) VALUES (N'Kunz', N'Yuki', NULL, 5, 0, 1)
-- 7: no login
INSERT INTO tblPfleger (Nachname, Vorname, Benutzername, TdIdentityId, Status, PValue) VALUES (N'Ohnelogin', N'Olga', NULL, NULL, 0, 0)
GO

INSERT INTO tblPfleger1 (PflegerID, Geburtstag, Geschlecht) VALUES (1, '1980-05-17', N'w')
INSERT INTO tblBezugspersonen (BezugsTypID, Nachname, Vorname) VALUES (2, N'Muster', N'Anna')
INSERT INTO tblPflegerBezugspersonen (PflegerID, BPersonID, Beziehung, Notiz) VALUES (1, 1, N'selbst', NULL)
INSERT INTO tblBezugspersonKontakt (BPersonID, Bezeichnung, Kontakt) VALUES (1, N'E-Mail', N'anna.muster@example.org')
GO

-- sign-in token for client tdtoken_v (acr_values "token:0f8fad5b-d9cb-469f-a165-70867728950e db:tenant1 server:127.0.0.1,14330")
INSERT INTO tblPflegerToken (Token, PflegerID, SeniorID, UseCase, HostID, GueltigBis) VALUES ('0f8fad5b-d9cb-469f-a165-70867728950e', 1, 12, 1, 3, '2099-12-31')
GO

CREATE LOGIN [bernd] WITH PASSWORD = 'bernd123'
GO

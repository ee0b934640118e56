-- Sample data of the main app (clients, addresses, stations) for tenant database tenant1 (tenant "Nord"), after
-- tenant1.sql (address 1 is Anna Muster, related to employee 1). Ids are the order of the inserts.
INSERT INTO tblStation (Station) VALUES (N'Haus A')
INSERT INTO tblStation (Station) VALUES (N'Haus B')
INSERT INTO tblZimmer (Station, Zimmer, Mehrfachbelegung, Imaginaer, Abrechnung, PflegePlanung) VALUES (N'Haus A', N'A101', 0, 0, 1, 1)
INSERT INTO tblZimmer (Station, Zimmer, Mehrfachbelegung, Imaginaer, Abrechnung, PflegePlanung) VALUES (N'Haus B', N'B201', 1, 0, 1, 1)
GO

-- clients: 1 booked since 2024 (not deletable), 2 with a Durchführungsnachweis, 3 with a report,
-- 4 with a Datenblatt entry, 5 deletable (a booking only from 2099, its own address 2), 6 hidden (Status 2)
INSERT INTO tblSenior (Nachname, Vorname, Status) VALUES (N'Alt', N'Alma', 4)
INSERT INTO tblSenior (Nachname, Vorname, Status) VALUES (N'Berg', N'Bruno', 4)
INSERT INTO tblSenior (Nachname, Vorname, Status) VALUES (N'Cramer', N'Clara', 4)
INSERT INTO tblSenior (Nachname, Vorname, Status) VALUES (N'Dorn', N'Dora', 4)
INSERT INTO tblSenior (Nachname, Vorname, Status) VALUES (N'Engel', N'Emil', 4)
INSERT INTO tblSenior (Nachname, Vorname, Status) VALUES (N'Fuchs', N'Frida', 6)
INSERT INTO tblSenior1 (SeniorID) VALUES (1)
INSERT INTO tblSenior1 (SeniorID) VALUES (5)
INSERT INTO tblSeniorBelegung (SeniorID, Station, Zimmer, vonDatum, bisDatum) VALUES (1, N'Haus A', N'A101', '2024-01-01', NULL)
INSERT INTO tblSeniorBelegung (SeniorID, Station, Zimmer, vonDatum, bisDatum) VALUES (5, N'Haus B', N'B201', '2099-01-01', NULL)
INSERT INTO tblDFN (SeniorID, Datum, Status) VALUES (2, '2025-03-01', 0)
INSERT INTO tblDFN (SeniorID, Datum, Status) VALUES (5, '2025-03-01', 2)
INSERT INTO tblBericht (SeniorID, Datum, Bericht) VALUES (3, '2025-03-02', N'Bericht')
INSERT INTO tblSenior2 (SeniorID, Formular, Inhalt) VALUES (4, N'Datenblatt', N'Blutgruppe: A')
GO

-- addresses: 2 only of client 5, 3 of clients 1 and 5, 4 of nobody (group Ärzte), 5 of client 2
INSERT INTO tblBezugspersonen (BezugsTypID, Anrede, Nachname, Vorname, Anschrift, Postleitzahl, Ort, Land) VALUES (3, N'Frau', N'Engel', N'Erika', N'Lindenweg 2', N'28195', N'Bremen', N'Deutschland')
INSERT INTO tblBezugspersonen (BezugsTypID, Anrede, Nachname, Vorname, Anschrift, Postleitzahl, Ort, Land) VALUES (3, N'Herr', N'Alt', N'Albert', N'Ringstraße 5', N'20095', N'Hamburg', N'Deutschland')
INSERT INTO tblBezugspersonen (BezugsTypID, Anrede, Nachname, Vorname, Anschrift, Postleitzahl, Ort, Land) VALUES (3, N'Frau', N'Kurz', N'Karla', N'Am Markt 1', N'28195', N'Bremen', N'Deutschland')
INSERT INTO tblBezugspersonen (BezugsTypID, Anrede, Nachname, Vorname, Anschrift, Postleitzahl, Ort, Land) VALUES (3, N'Herr', N'Meier', N'Max', N'Praxisweg 3', N'20095', N'Hamburg', N'Deutschland')
INSERT INTO tblSeniorBezugspersonen (SeniorID, BPersonID, Beziehung) VALUES (5, 2, N'Tochter')
INSERT INTO tblSeniorBezugspersonen (SeniorID, BPersonID, Beziehung) VALUES (1, 3, N'Sohn')
INSERT INTO tblSeniorBezugspersonen (SeniorID, BPersonID, Beziehung) VALUES (5, 3, N'Sohn')
INSERT INTO tblSeniorBezugspersonen (SeniorID, BPersonID, Beziehung) VALUES (2, 5, N'Hausarzt')
INSERT INTO tblGruppeBezugsperson (Bezeichnung) VALUES (N'Ärzte')
INSERT INTO tblGruppeBezugsperson (Bezeichnung) VALUES (N'Angehörige')
INSERT INTO tblBezugspersonGruppe (BPersonID, GruppeBPersonID) VALUES (4, 1)
INSERT INTO tblBezugspersonGruppe (BPersonID, GruppeBPersonID) VALUES (5, 1)
INSERT INTO tblBezugspersonGruppe (BPersonID, GruppeBPersonID) VALUES (2, 2)
INSERT INTO tblBeziehungsBezeichnung (Bezeichnung) VALUES (N'Tochter')
INSERT INTO tblBeziehungsBezeichnung (Bezeichnung) VALUES (N'Sohn')
INSERT INTO tblBeziehungsBezeichnung (Bezeichnung) VALUES (N'Hausarzt')
INSERT INTO tblBeziehungsBezeichnung (Bezeichnung) VALUES (N'Adresse')
GO

-- default address of new clients for user 1 (Anna), setting type Benutzer (3)
INSERT INTO tblEinstellung (Name, Typ, PflegerID, Wert) VALUES (N'EinstellungVerwaltungKlientenAdresse', 3, 1, N'Anschrift=>Hauptstraße 1~PLZ=>28195~Ort=>Bremen~Land=>Deutschland~')
GO

/*
 * Creates and deletes clients in tblSenior. createNewKlient derives a status from the existing
 * clients and inserts the senior row and a tblSenior1 row with raw SQL. It then adds an address
 * person, prefilled from settings, through EF and links it back with raw SQL. Delete runs three
 * blocking checks in order and returns at the first hit. It then collects the linked persons that
 * no other senior and no Pfleger use, removes the senior and commits. Finally it returns the ids
 * and names of those persons without deleting them.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using System;
using System.Data;
using Ixletor.App.Legacy;
using Ixletor.Db;
using Ixletor.Db.Models;
using Ixletor.Db.Services;
using Ixletor.Shared.Models;

namespace Ixletor.MainApp.Services;

public class SeniorService
{
    private DataContext _dataContext;
    private ISettingService _settingService;


    public SeniorService(DataContext dataContext, ISettingService settingService)
    {
        _dataContext = dataContext;
        _settingService = settingService;
    }

    /// <summary>
    /// Returns the new SeniorID. It returns 0 when no senior key comes back or when the address
    /// person gets no key; in the second case no link row is written.
    /// </summary>
    public async Task<int> createNewKlient()
    {
        using var uow = await _dataContext.GetUow();

        // Groups by the raw Status among rows with bit 2 clear, takes the most frequent group and
        // clears bits 1 and 2. For example, if status 5 has 10 rows and status 9 has 3, the result
        // is 5 & ~3 = 4.
        string strSQL = $"SELECT top 1 Status & ~3 as domStatus FROM tblSenior where Status & 2 = 0 GROUP BY STATUS ORDER BY count(SeniorID) desc";
        var statusInUse = await uow.GetTdLock2(async (con) =>
        {
            var result = await con.QueryAsync(strSQL);
            var statusIP = result.Select(x => (int?)x.domStatus).FirstOrDefault();
            return statusIP;
        });

        // When no row matches, the query yields null, which equals default for int?, so 4 is used.
        statusInUse = statusInUse == default ? 4 : statusInUse; //4 = DFN Status
        strSQL = "INSERT INTO tblSenior (Nachname, Vorname,Status) VALUES ('@Neu','@Neu',@statusInUse)";

        // Microsoft SQL: SCOPE_IDENTITY(), wird dieser Rückgabewert aufgrund eines Seiteneffekts eines auslösenden Triggers
        // ungültig, kann mithilfe der Funktion @@IDENTITY den zuletzt eingefügten Wert im Kontext einer Verbindungssitzung
        // abgerüfen werden, unabhängig von Geltungsbereich und der auslösenden Tabelle).
        // Microsoft Access: @@Identity, gibt den zuletzt in einem Datensatz generierten automatischen Wert zurück (in jeder Sitzung).
        var senior_id = await uow.GetTdLock2(async con =>
        {
            await con.ExecuteAsync(strSQL, new { statusInUse });
            // The key is read in the same lambda as the insert so that it refers to this insert.
            var result = await con.QueryAsync<int?>("SELECT coalesce(SCOPE_IDENTITY(),@@Identity) as ID");
            return result?.FirstOrDefault();
        });


        if (senior_id == null) return 0;

        // Every new senior also gets a row in tblSenior1 that carries the same SeniorID.
        strSQL = "INSERT INTO tblSenior1 (SeniorID) VALUES (@senior_id)";
        _ = await uow.GetTdLock2(async con =>
        {
            await con.ExecuteAsync(strSQL, new { senior_id });
            return null as int?;
        });



        // These settings provide the default address values copied onto the new person below.
        var settings = await _settingService.EinstellungBasPar("EinstellungVerwaltungKlientenAdresse", tdcEinstellung.EinstProgUser);

        // BezugsTypId 1 marks this person as the client's address entry, linked below with
        // Beziehung 'Adresse'.
        TblBezugspersonen newBezPer = new TblBezugspersonen
        {
            Nachname = "@Neu",
            Vorname = "@Neu",
            BezugsTypId = 1,
        };

        // Each setting is copied only when it is non-empty. Otherwise the entity keeps its
        // property's initial value.
        string anschrift = settings.adhGetItem("Anschrift");
        if(!string.IsNullOrEmpty(anschrift))
        {
            newBezPer.Anschrift = anschrift;
        }

        string land = settings.adhGetItem("Land");
        if (!string.IsNullOrEmpty(land))
        {
            newBezPer.Land = land;
        }

        string plz = settings.adhGetItem("PLZ");
        if (!string.IsNullOrEmpty(plz))
        {
            newBezPer.Postleitzahl = plz;
        }

        string ort = settings.adhGetItem("Ort");
        if (!string.IsNullOrEmpty(ort))
        {
            newBezPer.Ort = ort;
        }

        string feld1 = settings.adhGetItem("Feld1");
        if (!string.IsNullOrEmpty(feld1))
        {
            newBezPer.Feld1 = feld1;
        }

        string feld2 = settings.adhGetItem("Feld2");
        if (!string.IsNullOrEmpty(feld2))
        {
            newBezPer.Feld2 = feld2;
        }

        uow.Context.TblBezugspersonens.Add(newBezPer);

        // SaveChangesAsync writes the person and fills BpersonId with the generated key, which is
        // read next.
        await uow.Context.SaveChangesAsync();

        int bezPerId = newBezPer.BpersonId;

        if (bezPerId == 0) return 0;

        strSQL = "INSERT INTO tblSeniorBezugspersonen (SeniorID, BPersonID,Beziehung) VALUES (@senior_id,@bezPerId,'Adresse')";
        _ = await uow.GetTdLock2(async con =>
        {
            await con.ExecuteAsync(strSQL, new { senior_id, bezPerId });
            return null as int?;
        });

        return senior_id.GetValueOrDefault();
    }


    public async Task<DeleteSeniorResponse> Delete(int id)
    {
        using var uow = await _dataContext.GetUow();

        // Step 1: Check if there is an active booking for the Senior
        string strSQL = "SELECT top 1 sb.BelegungID FROM tblSeniorBelegung sb WHERE sb.SeniorID = @id AND DateDiff(day,sb.vonDatum,GetDate()) > 0";

        var found = await uow.GetTdLock2(async c =>
        {
            var result = await c.QueryAsync(strSQL, new { id });
            if (result.Any())
            {
                // A booking exists
                return true;
            }
            return false;
            
        });

        if (found)
        {
            return new DeleteSeniorResponse
            {
                Success = false,
                ErrorMessage = $"Diese Klientin / Dieser Klient kann nicht aus der Datenbank gelöscht werden! Es ist noch eine Belegung zugeordnet.",
            };
        }

        // 2. Check if there are durchführungsnachweise / Berichte
        strSQL = "SELECT top 1 d.DFNID as ID FROM tblDFN d WHERE d.SeniorID = @id AND d.Status & 2 = 0 union SELECT top 1 b.BerichtID as ID FROM tblBericht b WHERE b.SeniorID = @id";

        found = await uow.GetTdLock2(async c =>
        {
            var result = await c.QueryAsync(strSQL, new { id });
            if (result.Any())
            {
                return true;
            }
            return false;

        });

        if (found)
        {
            return new DeleteSeniorResponse
            {
                Success = false,
                ErrorMessage = $"Diese Klientin / Dieser Klient kann nicht aus der Datenbank gelöscht werden! Es wurden bereits Durchführungsnachweise oder Berichte dokumentiert.",
            };
        }

        // 3. Check if something is in tblSenior2 (Datenblatt, Anamnese)
        strSQL = "SELECT top 1 s2.SeniorID as ID FROM tblSenior2 s2 WHERE s2.SeniorID = @id";

        found = await uow.GetTdLock2(async c =>
        {
            var result = await c.QueryAsync(strSQL, new { id });
            if (result.Any())
            {
                return true;
            }
            return false;

        });

        if (found)
        {
            return new DeleteSeniorResponse
            {
                Success = false,
                ErrorMessage = $"Diese Klientin / Dieser Klient kann nicht aus der Datenbank gelöscht werden! Es wurden bereits Daten in der Anamnese oder im Datenblatt eingetragen.",
            };
        }


        // Selects this senior's linked persons that have no Pfleger link (bp is NULL) and no link
        // to any other senior (sb1 is NULL). These are the persons that would be left without any
        // link.
        strSQL = @"SELECT sb.BPersonID FROM 
            (SELECT BPersonID FROM tblSeniorBezugspersonen WHERE SeniorID = @id) sb 
            LEFT JOIN tblPflegerBezugspersonen bp ON sb.BPersonID = bp.BPersonID 
            LEFT JOIN (SELECT BPersonID FROM tblSeniorBezugspersonen WHERE NOT SeniorID = @id) sb1 
            ON sb.BPersonID = sb1.BPersonID 
            WHERE sb1.BPersonID is NULL AND bp.BPersonID is NULL";

        // The person list is gathered before the senior is removed, so it reflects the links as
        // they stand at that point.
        var bpersons = await uow.GetTdLock2(async c =>
        {
            var result = await c.QueryAsync(strSQL, new { id });
            if (!result.Any()) return [];

           var bpers = result.Select(x => (int)x.BPersonID).ToArray();
           return bpers;

        });

        // The senior is loaded through the EF context so that Remove and Commit act on a tracked
        // entity.
        TblSenior? tblSenior = await uow.GetTdLock(async () => await uow.Context.TblSeniors.Where(x => x.SeniorId == id).SingleOrDefaultAsync());

        if (tblSenior == null)
        {
            return new DeleteSeniorResponse
            {
                Success = false,
                ErrorMessage = $"Klient konnte nicht gefunden werden!",
            };
        }

        uow.Context.Remove(tblSenior);
        await uow.Commit();

        // With no such persons, success is reported with an empty dictionary rather than null.
        if (bpersons == null || bpersons.Length == 0)
        {
            return new DeleteSeniorResponse
            {
                Success = true,
                BpersonIdsToDelete = new Dictionary<int, string>()
            };
        }

        // Maps each collected BpersonId to its Name. These persons are only reported back in
        // BpersonIdsToDelete and are not removed here.
        Dictionary<int, string> bpIdDeleteInService = await uow.GetTdLock(async () =>
        {
            var result = await uow.Context.TblBezugspersonens
            .Where(p => bpersons.Contains(p.BpersonId))
            .ToListAsync();

            var dict = result.ToDictionary(k => k.BpersonId, k => k.Name);
            return dict;
        });

        return new DeleteSeniorResponse
        {
            Success = true,
            ErrorMessage = string.Empty,
            BpersonIdsToDelete = bpIdDeleteInService ?? []
        };
    }

}

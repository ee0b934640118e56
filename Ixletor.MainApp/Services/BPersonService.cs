/*
 * Creates and deletes rows of tblBezugspersonen. Create inserts a placeholder row with raw SQL on
 * the connection handed out by the unit of work, then reads back the generated key. Delete first
 * counts the links this person has in tblSeniorbezugspersonen and tblpflegerbezugspersonen and
 * refuses while either count is nonzero. Otherwise it removes the row through the EF context and
 * commits.
 */
using System.Data;
using Ixletor.App.Legacy;
using Ixletor.Db.Models;
using Ixletor.Db.Services;
using Ixletor.Shared.Models;
using Dapper;

namespace Ixletor.MainApp.Services;

public class BPersonService
{
    private DataContext _dataContext;


    public BPersonService(DataContext dataContext)
    {
        _dataContext = dataContext;
    }

    /// <summary>
    /// Returns the key of the newly inserted placeholder person.
    /// </summary>
    public async Task<int> Create()
    {
        using var uow = await _dataContext.GetUow();

        // '@Neu' is inside quotes, so it is stored as literal text in both name columns rather
        // than bound as a parameter. BezugsTypID is fixed at 3.
        string strSQL = "INSERT INTO tblBezugspersonen (Nachname, Vorname,BezugsTypID) VALUES ('@Neu','@Neu',3)";


        // Microsoft SQL: SCOPE_IDENTITY(), wird dieser Rückgabewert aufgrund eines Seiteneffekts eines auslösenden Triggers
        // ungültig, kann mithilfe der Funktion @@IDENTITY den zuletzt eingefügten Wert im Kontext einer Verbindungssitzung
        // abgerüfen werden, unabhängig von Geltungsbereich und der auslösenden Tabelle).
        // Microsoft Access: @@Identity, gibt den zuletzt in einem Datensatz generierten automatischen Wert zurück (in jeder Sitzung).
        int id = await uow.GetTdLock2(async con =>
        {
            await con.ExecuteAsync(strSQL);
            // The key query runs in the same lambda straight after the insert, so it reads the key
            // of that insert. coalesce falls back to @@Identity when SCOPE_IDENTITY() yields null.
            var result = await con.QueryAsync<int?>("SELECT coalesce(SCOPE_IDENTITY(),@@Identity) as ID");

            if (result == null) return 0;

            var bpid = result.FirstOrDefault();

            return bpid.Value;
        });

        return id;
    }

    public async Task<ActionResponse> Delete(int id)
    {
        using var uow = await _dataContext.GetUow();

        // Returns one row with two scalar subqueries for the same @id: AnzS counts links to
        // seniors and AnzP counts links to Pfleger.
        string strSQL = "SELECT (select count(*) from tblSeniorbezugspersonen where BPersonID = @id) as AnzS, (select count(*) from tblpflegerbezugspersonen where BPersonID = @id) as AnzP";

        var relationCounts = await uow.GetTdLock2(async c =>
        {
            var result = await c.QueryAsync(strSQL, new { id });




            // Item1 carries the senior count and Item2 the Pfleger count. Only the first row is
            // used.
            return result.Select(x => new Tuple<int, int>(x.AnzS, x.AnzP)).FirstOrDefault();
        });


        // Senior links are checked first. With 2 senior links and 1 Pfleger link, only the Klient
        // message is returned.
        if (relationCounts.Item1 > 0)
        {
            return new ActionResponse
            {
                Success = false,
                ErrorMessage = $"Diese Adresse steht mit {relationCounts.Item1} Klient(en) in Beziehung. Diese Adresse kann nicht gelöscht werden, solange sie in Bezug zu einem Klienten steht",
            };
        }

        if (relationCounts.Item2 > 0)
        {
            return new ActionResponse
            {
                Success = false,
                ErrorMessage = $"Diese Adresse steht mit {relationCounts.Item2} Mitarbeiter(n) in Beziehung. Diese Adresse kann nicht gelöscht werden, solange sie in Bezug zu einem Mitarbeiter steht",
            };
        }

        // The row is loaded through the EF context rather than raw SQL, so the Remove below is
        // tracked and written by Commit.
        var bp = uow.Context.TblBezugspersonens.Where(x => x.BpersonId == id).FirstOrDefault();



        if (bp == null)
        {
            return new ActionResponse
            {
                Success = false,
                ErrorMessage = "Konnte Adresse nicht finden!",
            };
        }


        uow.Context.Remove(bp);

        await uow.Commit();


        return new ActionResponse
        {
            Success = true,
        };
    }


}

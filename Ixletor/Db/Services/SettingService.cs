using System.Security.Claims;
using Dapper;
using Ixletor.App.Legacy;

namespace Ixletor.Db.Services;

/// <summary>
/// Settings stored in tblEinstellung per name and type; the user types (Benutzer, NTUser,
/// FilterBenutzer*) are kept per signed-in user (PflegerID), the others once (PflegerID 0).
/// A setting of several items is kept as BasPar text.
/// </summary>
public class SettingService : ISettingService
{
    private readonly DataContext _dataContext;

    public SettingService(DataContext dataContext)
    {
        _dataContext = dataContext;
    }

    public async Task<T?> Einstellung<T>(string name, tdcEinstellung type)
    {
        return BasParHelper.Parse<T>(await Read(name, type) ?? string.Empty);
    }

    public async Task<BasPar?> EinstellungBasPar(string name, tdcEinstellung type)
    {
        return new BasPar(await Read(name, type) ?? string.Empty);
    }

    /// <summary>
    /// Stores value as the whole setting, or with nameOption as that item of the setting's BasPar.
    /// </summary>
    public async Task SaveEinstellung<T>(string name, tdcEinstellung type, T value, string nameOption)
    {
        string wert = $"{value}";
        if (!string.IsNullOrEmpty(nameOption))
        {
            BasPar basPar = await EinstellungBasPar(name, type);
            basPar.adhPutItem(nameOption, value);
            wert = basPar.getStringForDb();
        }

        (int typ, int pflegerId) = await Key(type);
        using UnitOfWork uow = await _dataContext.GetUow();
        await uow.GetTdLock2(async c =>
        {
            object args = new { name, typ, pflegerId, wert };
            if (await c.ExecuteAsync("UPDATE tblEinstellung SET Wert = @wert WHERE Name = @name AND Typ = @typ AND PflegerID = @pflegerId", args) == 0)
            {
                await c.ExecuteAsync("INSERT INTO tblEinstellung (Name, Typ, PflegerID, Wert) VALUES (@name, @typ, @pflegerId, @wert)", args);
            }
            return 0;
        });
    }

    private async Task<string?> Read(string name, tdcEinstellung type)
    {
        (int typ, int pflegerId) = await Key(type);
        using UnitOfWork uow = await _dataContext.GetUow();
        return await uow.GetTdLock2(c => c.QueryFirstOrDefaultAsync<string?>(
            "SELECT Wert FROM tblEinstellung WHERE Name = @name AND Typ = @typ AND PflegerID = @pflegerId",
            new { name, typ, pflegerId }));
    }

    private async Task<(int, int)> Key(tdcEinstellung type)
    {
        bool perUser = type is tdcEinstellung.Benutzer or tdcEinstellung.NTUser
            or tdcEinstellung.FilterBenutzer or tdcEinstellung.FilterBenutzer2;
        if (!perUser)
            return ((int)type, 0);
        // the subject "id&server&db" as "sub", or as NameIdentifier when a bearer token's claims were mapped
        ClaimsPrincipal user = await _dataContext.GetUser();
        Claim? sub = user?.FindFirst(ClaimsHelper.SubjectClaimType) ?? user?.FindFirst(ClaimTypes.NameIdentifier);
        return ((int)type, sub == null ? 0 : int.Parse(sub.Value.Split('&')[0]));
    }
}

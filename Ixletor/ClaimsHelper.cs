/*
 * Packs a user id, server name and database name into one subject claim joined by "&", and reads
 * them back from the first "sub" claim of a principal or claim list. GetSubject builds the text
 * and GetSubjectClaim wraps it in a claim. SplitSubject reverses this, and GetUserId keeps only
 * the id from that split. The other constants name further claim types, and GetPValue reads the
 * first "pvalue" claim as a long.
 */
using System.Security.Claims;

namespace Ixletor;

public static class ClaimsHelper {
    /// <summary>
    /// Der JWT-Subject
    /// </summary>
    public const string SubjectClaimType = "sub";

    /// <summary>
    /// Der Identifier
    /// </summary>
    public const string IdClaimType = "id";

    /// <summary>
    /// Der Session-Identifier
    /// </summary>
    public const string SessionIdClaimType = "sid";
    public const string UserChangePasswordType = "chpass";

    public const string UserIdType = "userid";
    public const string TenantType = "tenant";
    public const string PValueType = "pvalue";

    public const string HostIdType = "hostid";
    public const string SeniorIdType = "seniorid";
    public const string PflegerIdType = "pflegerid";

    /// <summary>
    /// Liest die ID aus dem Subject des Principals und gibt sie als int zurück.
    /// </summary>
    /// <param name="principal"></param>
    /// <returns></returns>
    public static int GetUserId(this ClaimsPrincipal principal) {
        // Returns 0 when the principal has no subject claim.
        return principal.SplitSubject().UserId;
    }

    /// <summary>
    /// Only the first pvalue claim counts; a missing claim, or one whose text is not a whole
    /// number, gives 0.
    /// </summary>
    public static long GetPValue(this ClaimsPrincipal principal) {
        return principal.Claims
            .Where(x => x.Type == PValueType)
            .Select(x => long.TryParse(x.Value, out var value) ? value : 0)
            .FirstOrDefault();
    }

    /// <summary>
    /// Teilt das Subject in Benutzer-Id, Server und Datenbank auf.
    /// </summary>
    /// <param name="principal"></param>
    /// <returns></returns>
    public static (int UserId, string Server, string Db) SplitSubject(this ClaimsPrincipal? principal) {
        return SplitSubject(principal?.Claims);
    }

    /// <summary>
    /// Teilt das Subject in Benutzer-Id, Server und Datenbank auf.
    /// </summary>
    /// <param name="claims"></param>
    /// <returns></returns>
    public static (int UserId, string Server, string Db) SplitSubject(this IEnumerable<Claim>? claims) {
        // A null claim list or a missing or empty subject yields the default tuple: user id 0,
        // with null server and database.
        if (claims is null) {
            return default;
        }
        var subject = claims
            .Where(x => x.Type == SubjectClaimType)
            .Select(x => x.Value)
            .FirstOrDefault();

        if (string.IsNullOrEmpty(subject)) {
            return default;
        }
        // Parts are taken by position, so "12&srv&db" gives (12, "srv", "db"); a first part that
        // is not an int makes int.Parse throw.
        var items = subject.Split("&");
        return (int.Parse(items[0]), items[1], items[2]);
    }

    /// <summary>
    /// Erstellt das Subject für den angegebenen Benutzer, Server und Datenbank.
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="server"></param>
    /// <param name="db"></param>
    /// <returns></returns>
    public static string GetSubject(int userId, string server, string db) {
        // The order id, server, database must match the positions SplitSubject reads back.
        return $"{userId}&{server}&{db}";
    }

    /// <summary>
    /// Erstellt einen Claim mit dem Subject des angegebenen Benutzers, Server und Datenbank.
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="server"></param>
    /// <param name="db"></param>
    /// <returns></returns>
    public static Claim GetSubjectClaim(int userId, string server, string db) {
        return new Claim(SubjectClaimType, GetSubject(userId, server, db));
    }
}

/*
 * Looks up a person's row in a tenant's SQL Server database and in the TdIdentity EF context,
 * checks and changes their password, and builds OpenID-style claim arrays for them. FindByUserId
 * chooses the tenant database and decides how a user is authenticated. A user with a TdIdentityId
 * is checked against a password hash and tenant membership in the identity context. A user with
 * only a Benutzername is treated as a SQL Server login, and the password is proven by opening a
 * connection with it. The claim-building methods all pass one open connection to the private
 * GetClaims, which reads the profile, pvalue and subject claims.
 */
using System.Security.Claims;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Dapper;
using Telbezo.Identity;
using Telbezo.Identity.Model;
using Telbezo.Utils.Web;

namespace Ixletor.Identity.Services
{

    public class UserStore
    {
        private ConnectionStringProvider? _connectionStringProvider;
        private TdIdentityDbContext _identityDatebase;
        private ILogger<UserStore> _logger;

        public UserStore(ConnectionStringProvider csProvider, TdIdentityDbContext tdIdentityDb, ILogger<UserStore> logger)
        {
            // TdIdentity crsp
            _connectionStringProvider = csProvider;
            // TdIdentity
            _identityDatebase = tdIdentityDb;
            _logger = logger;
        }

        /// <summary>
        /// Tenant takes precedence: db and server are used only when tenant is empty, and both must
        /// be set. If neither route applies, or the provider returns an empty connection string,
        /// the result is null. Otherwise the first matching tblPfleger row is mapped, so a missing
        /// row also gives null. A null Benutzername becomes an empty string, which callers read as
        /// having no SQL login.
        /// </summary>
        public async Task<User?> FindByUserId(int userId, string tenant = "", string db = "", string server = "")
        {
            string connectionString;
            if (!string.IsNullOrEmpty(tenant))
            {
                connectionString = GetConnectionString(tenant);

            }
            else if (!string.IsNullOrEmpty(db) && !string.IsNullOrEmpty(server))
            {
                connectionString = GetConnectionString(server, db);
            }
            else
            {
                return null;
            }

            if (string.IsNullOrEmpty(connectionString))
            {
                return null;
            }

            using (var con = new SqlConnection(connectionString))
            {
                await con.OpenAsync();

                var users =
                    (await con.QueryAsync(
                        "select p.Vorname, p.Nachname, p.Benutzername, p.TdIdentityId\n" +
                        $"from tblPfleger p\nwhere p.PflegerId = {userId}"))?.Select(x =>
                            new User
                            {
                                Id = userId,
                                Vorname = x.Vorname,
                                Nachname = x.Nachname,
                                Benutzername = x.Benutzername ?? string.Empty,
                                TdIdentityId = x.TdIdentityId
                            });

                return users?.FirstOrDefault();

            }
        }

        /// <summary>
        /// Opens its own connection to the given server and database and disposes it after the
        /// shared GetClaims has read everything.
        /// </summary>
        public async Task<Claim[]> GetClaims(int userId, string server, string db)
        {
            using (var cs = new SqlConnection(GetConnectionString(server, db)))
            {
                await cs.OpenAsync();

                return await GetClaims(userId, cs);
            }
        }

        private string GetConnectionString(string server, string db)
        {
            return _connectionStringProvider.ForDB(db, server);
        }

        private string GetConnectionString(string tenant)
        {
            return _connectionStringProvider.ForTenant(tenant);
        }

        /// <summary>
        /// The reader's ordinals 0 to 4 follow the select list: Vorname, Nachname, Geburtstag,
        /// Geschlecht and the Mail subquery. The LEFT JOIN leaves columns 2 and 3 as NULL when
        /// there is no tblPfleger1 row, which is why each column is checked with IsDBNull before it
        /// is read.
        /// </summary>
        private async Task<Claim[]> GetClaims(int userId, SqlConnection connection)
        {
            List<Claim> claims = new List<Claim>();

            // Picks at most one non-empty contact whose Bezeichnung contains "mail", taken from
            // related persons with BezugsTypID 2. With several matches, TOP 1 without ORDER BY
            // leaves the chosen row unspecified.
            string subQ = @"(select top 1 bk.Kontakt
from [tblPflegerBezugspersonen] pb 
inner join tblBezugspersonen b on pb.BPersonID = b.BPersonID 
inner join tblBezugspersonKontakt bk on pb.BPersonID = bk.BPersonID and bk.Bezeichnung like '%mail%' and not bk.Kontakt is null and bk.Kontakt != ''
where b.BezugsTypID = 2 and pb.PflegerID = p.PflegerID) as Mail";
            string query = $@"select p.Vorname, p.Nachname, p1.Geburtstag, p1.Geschlecht
,{subQ}
from tblPfleger p LEFT JOIN tblPfleger1 p1 on p.PflegerID = p1.PflegerID 
where p.PflegerID={userId}";

            using (var command = new SqlCommand(query, connection))
            using (var reader = await command.ExecuteReaderAsync())
            {
                // When no row matches, no profile claims are added, but pvalue and sub are still
                // appended below.
                if (await reader.ReadAsync())
                {
                    if (!reader.IsDBNull(0))
                    {
                        var givenName = reader.GetString(0);
                        if (givenName != null && !string.IsNullOrEmpty(givenName))
                            claims.Add(new Claim("given_name", givenName));
                    }
                    if (!reader.IsDBNull(1))
                    {
                        var familyName = reader.GetString(1);
                        if (familyName != null && !string.IsNullOrEmpty(familyName))
                            claims.Add(new Claim("family_name", familyName));
                    }

                    // FirstOrDefault yields null for a missing part, and null concatenates as
                    // empty. For example, only "Anna" gives "Anna " and trims to "Anna". With
                    // neither name the result is " ", which trims to empty, so no name claim is
                    // added.
                    var fullname = claims.Where(x => x.Type == "given_name").Select(x => x.Value).FirstOrDefault() + " " +
                                   claims.Where(x => x.Type == "family_name").Select(x => x.Value).FirstOrDefault();
                    fullname = fullname.Trim();
                    if (!string.IsNullOrEmpty(fullname))
                        claims.Add(new Claim("name", fullname));


                    if (!reader.IsDBNull(2))
                    {
                        var bd = reader.GetDateTime(2);
                        // Dates up to the year 1900 are left out. For example, 1985-03-07 becomes
                        // the claim "1985-03-07", while 1900-01-01 produces no claim.
                        if (bd.Year > 1900)
                            claims.Add(new Claim("birthdate", $"{bd:yyyy-MM-dd}"));
                    }
                    if (!reader.IsDBNull(3))
                    {
                        var gender = reader.GetString(3);
                        if (gender != null && !string.IsNullOrEmpty(gender))
                            claims.Add(new Claim("gender", gender));
                    }
                    if (!reader.IsDBNull(4))
                    {
                        var email = reader.GetString(4);
                        if (email != null && !string.IsNullOrEmpty(email))
                            claims.Add(new Claim("email", email));
                    }
                }

                // The reader must be closed first, because a SqlConnection cannot run the next
                // command while a reader is open on it unless MARS is enabled.
                await reader.CloseAsync();

                claims.Add(await GetPValueClaim(userId, connection));

                // The subject claim is built from the user id and the DataSource and Database of
                // this connection, so it depends on which server and database were opened.
                claims.Add(ClaimsHelper.GetSubjectClaim(userId, connection.DataSource, connection.Database));

                // Drops claims with empty values. This is how a pvalue claim with an empty value,
                // from a non-long result, disappears from the output.
                List<Claim> vm = new List<Claim>();
                vm.AddRange(claims.Where(x => !string.IsNullOrEmpty(x.Value)));

                return vm.ToArray();
            }
        }

        /// <summary>
        /// Expects the scalar function to return a bigint. A NULL or any other type, seen as DBNull
        /// or another CLR type, falls through to the empty-valued claim.
        /// </summary>
        private async Task<Claim> GetPValueClaim(int userId, SqlConnection connection)
        {
            string q = $@"select dbo.fnTdPValue({userId})";

            using (var command = new SqlCommand(q, connection))
            {
                var o = await command.ExecuteScalarAsync();
                if (o is long l)
                {
                    return new Claim("pvalue", $"{l}");
                }
            }

            return new Claim("pvalue", "");
        }

        /// <summary>
        /// The tenant name selects both the tenant database used to find the person and the
        /// TdIdentity tenant row whose membership is checked. Because &amp;&amp; binds tighter than
        /// ||, the first test reads: the user is missing, or the user has neither a username nor a
        /// TdIdentityId.
        /// </summary>
        public async Task<CredentialValidateResult> ValidateCredentials(int userId, string password, string tenant)
        {
            User? user = await FindByUserId(userId, tenant);
            if (user == null || string.IsNullOrEmpty(user?.Benutzername) && !user.TdIdentityId.HasValue)
            {
                return CredentialValidateResult.UserNotFound;
            }
            else
            {
                if (user.TdIdentityId.HasValue)
                {
                    // Check Tenant
                    var tenantDB = _identityDatebase.Tenants.FirstOrDefault(x => x.Name == tenant);

                    // Tenants and Fido2Devices are loaded eagerly because both are checked below
                    // without going back to the database.
                    var tdi_user = _identityDatebase.Users.Include(x => x.Tenants).Include(x => x.Fido2Devices).FirstOrDefault(x => x.Id == user.TdIdentityId);

                    if (tenantDB == null || tdi_user == null)
                    {
                        return CredentialValidateResult.UserNotFound;
                    }
                    else
                    {
                        // Find TenantTd in UserTenant
                        if (!tdi_user.Tenants.Where(x => x.TenantId == tenantDB.Id).Any())
                        {
                            // User zu Tenant nicht vorhanden
                            return CredentialValidateResult.NoAccess;
                        }
                        else
                        {
                            // Prüfen, ob UserTd ein Passwort hat, Passwort NULL ist Fehler vom Migrieren der alten Datenbank

                            if (tdi_user.PasswordHash == null)
                            {
                                if (password == tdi_user.Id.ToString())
                                {
                                    return CredentialValidateResult.NewPassword;
                                }
                            }

                            if (!PasswordHash.ValidatePassword(password, tdi_user.PasswordHash))
                            {
                                return CredentialValidateResult.WrongPassword;
                            }

                            // The Fido result is returned only after the password has matched,
                            // when at least one FIDO2 device is registered for the user.
                            if (tdi_user.Fido2Devices.Any())
                            {
                                return CredentialValidateResult.Fido;
                            }


                            return CredentialValidateResult.Success;
                        }

                    }
                }
                else
                {
                    // Starts from the tenant's connection string and replaces its credentials with
                    // the person's SQL login. A successful OpenAsync is therefore the whole
                    // password check.
                    var cs = new SqlConnectionStringBuilder(_connectionStringProvider.ForTenant(tenant));

                    cs.IntegratedSecurity = false;
                    cs.TrustServerCertificate = true;
                    cs.UserID = user.Benutzername;
                    cs.Password = password ?? string.Empty;

                    var cstring = cs.ConnectionString;

                    using (var con = new SqlConnection(cstring))
                    {
                        try
                        {
                            await con.OpenAsync();
                            return CredentialValidateResult.Success;
                        }
                        catch (SqlException ex)
                        {
                            // Login failures are recognised by the German or English text of the
                            // server message. Any other SqlException, such as the server being
                            // unreachable, is reported as Failed.
                            if (ex.Message.StartsWith("Fehler bei der Anmeldung für den Benutzer")
                            || ex.Message.StartsWith("Login failed for user"))
                            {
                                return CredentialValidateResult.WrongPassword;
                            }
                            else
                            {
                                return CredentialValidateResult.Failed;
                            }
                        }
                        catch
                        {
                            return CredentialValidateResult.Failed;
                        }
                    }

                }

            }


        }

        /// <summary>
        /// Builds claims over a SQL-authenticated connection to the tenant database. Any exception
        /// is logged and turned into an empty array, so callers cannot tell a failure apart from a
        /// user who has no claims.
        /// </summary>
        public async Task<Claim[]> GetIdentityClaims(int userId, string tenant)
        {
            _logger.LogDebug($"GetIdentityClaims");

            try
            {
                var cs = new SqlConnectionStringBuilder(_connectionStringProvider.ForTenant(tenant));
                cs.IntegratedSecurity = false;
                var cstring = cs.ConnectionString;

                using (var con = new SqlConnection(cstring))
                {
                    await con.OpenAsync();
                    var claims = await GetClaims(userId, con);
                    await con.CloseAsync();

                    // random sid
                    string r = $"{Guid.NewGuid()}";
                    claims = [..claims, new Claim("sid", r), new Claim("id", r)];

                    return claims;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GetIdentityClaims");
                return [];
            }

        }

        /// <summary>
        /// Guid.Parse throws a FormatException for a token that is not a GUID, before any claims
        /// are built.
        /// </summary>
        public async Task<Claim[]> ValidateTokenAndReturnIdentityClaims(string token, string connectionstring)
        {

            List<Claim> result = new List<Claim>();

            using (var cs = new SqlConnection(connectionstring))
            {
                await cs.OpenAsync();

                using var command = new SqlCommand()
                {
                    Connection = cs,
                    CommandType = System.Data.CommandType.StoredProcedure,
                    CommandText = "proctblPflegerTokenCheck"
                };

                // The stored procedure reports its results only through the four output
                // parameters. Any parameter it does not set reads back as DBNull, which the type
                // checks below skip.
                command.Parameters.AddWithValue("@Token", Guid.Parse(token));
                command.Parameters.Add("@PflegerId", System.Data.SqlDbType.Int);
                command.Parameters["@PflegerId"].Direction = System.Data.ParameterDirection.Output;
                command.Parameters.Add("@SeniorId", System.Data.SqlDbType.Int);
                command.Parameters["@SeniorId"].Direction = System.Data.ParameterDirection.Output;
                command.Parameters.Add("@UseCase", System.Data.SqlDbType.Int);
                command.Parameters["@UseCase"].Direction = System.Data.ParameterDirection.Output;
                command.Parameters.Add("@HostId", System.Data.SqlDbType.Int);
                command.Parameters["@HostId"].Direction = System.Data.ParameterDirection.Output;

                command.ExecuteScalar();

                var v = command.Parameters["@PflegerId"].Value;
                // Profile claims, plus a fresh sid and id, are added only for a positive
                // PflegerId. A hostid or seniorid can still be returned on its own.
                if (v is int)
                {
                    int id = (int)v;
                    if (id > 0)
                    {
                        result.AddRange(await GetClaims(id, cs));
                        string r = $"{Guid.NewGuid()}";
                        result.Add(new Claim("sid", r));
                        result.Add(new Claim("id", r));
                    }
                }
                v = command.Parameters["@HostId"].Value;
                if (v is int)
                {
                    int id = (int)v;
                    if (id > 0)
                    {
                        result.Add(new Claim("hostid", $"{id}"));
                    }
                }
                v = command.Parameters["@SeniorId"].Value;
                if (v is int)
                {
                    int id = (int)v;
                    if (id > 0)
                    {
                        result.Add(new Claim("seniorid", $"{id}"));
                    }
                }
                return result.ToArray();
            }

        }

        /// <summary>
        /// Returns null when no identity user has this id. Fido2Devices are included so their
        /// credentials can be read without another query.
        /// </summary>
        public async Task<Telbezo.Identity.Model.User> GetTdIdentityUserWithFido2(int TdIdentityId)
        {
            return await _identityDatebase // TdIdentity
            .Users
            .Where(x => x.Id == TdIdentityId)
            .Include(x => x.Fido2Devices)
            .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Matches the credential id bytes exactly and returns null when no device has them.
        /// </summary>
        public async Task<Fido2Device> GetFido2DeviceById(byte[] fido2Id)
        {
            return await _identityDatebase.Fido2Devices.Where(x => x.CredentialId == fido2Id).FirstOrDefaultAsync();
        }
        /// <summary>
        /// The new counter is saved only if this same context tracks the device, as it does for a
        /// device loaded through GetFido2DeviceById.
        /// </summary>
        public async Task SetCounterOfFidoDevice(Fido2Device device, uint newCounter)
        {
            device.SignatureCounter = newCounter;
            await _identityDatebase.SaveChangesAsync();
        }

        /// <summary>
        /// Shared result codes for ValidateCredentials and ChangePassword. NewPassword is produced
        /// only by ValidateCredentials, and Fido only after a correct password.
        /// </summary>
        public enum CredentialValidateResult { Failed, WrongPassword, NewPassword, NoAccess, UserNotFound, Fido, Success }

        /// <summary>
        /// Follows the same two routes as ValidateCredentials, but finds the person by database and
        /// server. For TdIdentity users, the tenant name is then recovered from that database and
        /// server.
        /// </summary>
        public async Task<CredentialValidateResult> ChangePassword(int userId, string db, string server, string oldPassword, string newPassword)
        {
            var user = await FindByUserId(userId, "", db, server);
            if (user == null || string.IsNullOrEmpty(user?.Benutzername) && !user.TdIdentityId.HasValue)
            {
                return CredentialValidateResult.UserNotFound;
            }
            else
            {

                if (user.TdIdentityId.HasValue)
                {
                    // The tenant name obtained here must match a TdIdentity Tenants.Name, or the
                    // result is UserNotFound.
                    string tenant = _connectionStringProvider.getTenantFromDb(db, server);
                    // Check Tenant
                    var tenantDB = _identityDatebase.Tenants.Where(x => x.Name == tenant).FirstOrDefault();

                    var tdi_user = _identityDatebase.Users.Where(x => x.Id == user.TdIdentityId).Include(x => x.Tenants).Include(x => x.Fido2Devices).FirstOrDefault();

                    if (tenantDB == null || tdi_user == null)
                    {
                        return CredentialValidateResult.UserNotFound;
                    }
                    else
                    {
                        // Find TenantTd in UserTenant
                        if (!tdi_user.Tenants.Where(x => x.TenantId == tenantDB.Id).Any())
                        {
                            // User zu Tenant nicht vorhanden
                            return CredentialValidateResult.NoAccess;
                        }
                        else
                        {
                            // Passwort des Logins prüfen, Ggf Fehler

                            if (tdi_user.PasswordHash != null)
                            {
                                if (!PasswordHash.ValidatePassword(oldPassword, tdi_user.PasswordHash))
                                {
                                    return CredentialValidateResult.WrongPassword;
                                }
                            }
                            else if (oldPassword != tdi_user.Id.ToString())
                            {
                                return CredentialValidateResult.WrongPassword;
                            }

                            // Neues Passwort hashen und setzen

                            tdi_user.PasswordHash = PasswordHash.CreateHash(newPassword);
                            // SaveChanges persists the new hash on the tracked user entity loaded
                            // above.
                            _identityDatebase.SaveChanges();

                            return CredentialValidateResult.Success;
                        }

                    }
                }
                else
                {
                    // Connects as the person's own SQL login using the old password, so a wrong
                    // old password fails at OpenAsync before any statement runs.
                    var cs = new SqlConnectionStringBuilder(_connectionStringProvider.ForDB(db, server));

                    cs.IntegratedSecurity = false;
                    cs.TrustServerCertificate = true;
                    cs.UserID = user.Benutzername;
                    cs.Password = oldPassword ?? string.Empty;

                    var cstring = cs.ConnectionString;

                    using (var con = new SqlConnection(cstring))
                    {
                        try
                        {
                            await con.OpenAsync();

                            var sqlCommand = new SqlCommand("", con);
                            // ALTER LOGIN cannot take parameters for these values, so the login
                            // name is bracket-quoted with ] doubled, and both passwords are quoted
                            // with ' doubled. OLD_PASSWORD makes the server check the old password
                            // again.
                            sqlCommand.CommandText = $"ALTER LOGIN [{user.Benutzername.Replace("]", "]]")}] WITH PASSWORD = '{newPassword?.Replace("'", "''")}' OLD_PASSWORD = '{oldPassword?.Replace("'", "''")}'";
                            sqlCommand.CommandType = System.Data.CommandType.Text;
                            await sqlCommand.ExecuteNonQueryAsync();

                            return CredentialValidateResult.Success;
                        }
                        catch (SqlException ex)
                        {
                            // Uses the same language-dependent message matching as
                            // ValidateCredentials. Any other SqlException, including a rejected
                            // new password, is reported as Failed.
                            if (ex.Message.StartsWith("Fehler bei der Anmeldung für den Benutzer")
                            || ex.Message.StartsWith("Login failed for user"))
                            {
                                return CredentialValidateResult.WrongPassword;
                            }
                            else
                            {
                                return CredentialValidateResult.Failed;
                            }
                        }
                        catch
                        {
                            return CredentialValidateResult.Failed;
                        }
                    }

                }

            }
        }

    }
}

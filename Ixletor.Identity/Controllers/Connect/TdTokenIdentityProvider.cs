/*
 * Resolves a connection string for the given database and server, then has the user store validate
 * the token against it and return its identity claims.
 */
using System.Security.Claims;
using System.Threading.Tasks;
using Ixletor.Identity.Services;

namespace Ixletor.Identity.Controllers.Connect
{
    public class TdTokenIdentityProvider
    {
        private UserStore _userStore;
        private ConnectionStringProvider _connectionStringProvider;

        public TdTokenIdentityProvider(UserStore userStore, ConnectionStringProvider connectionStringProvider)
        {
            _userStore = userStore;
            _connectionStringProvider = connectionStringProvider;
        }

        public async Task<Claim[]> GetClaims(string token, string db, string server)
        {
            string connectionString = _connectionStringProvider.ForDB(db, server);
            // A null result from the store becomes an empty array, so callers never get null.
            return await _userStore.ValidateTokenAndReturnIdentityClaims(token, connectionString)
                   ?? Array.Empty<Claim>();
        }
    }
}

using Ixletor.Identity.Services;
using Telbezo.Utils.Web;
using static Ixletor.Identity.Services.UserStore.CredentialValidateResult;

namespace Ixletor.Identity.Tests;

public class ConnectionStringProviderTests
{
    readonly ConnectionStringProvider provider = new(
        new() { ["tenant1"] = "Server=sql1;Database=tenant1", ["td13identity"] = "Server=sql1;Database=td13identity" },
        [new Tenant { Name = "Nord", DB = "tenant1" }]);

    [Theory]
    [InlineData("Nord", "Server=sql1;Database=tenant1")]
    [InlineData("Sued", "")]
    public void ForTenant(string tenant, string expected) => Assert.Equal(expected, provider.ForTenant(tenant));

    [Theory]
    [InlineData("tenant1", "", "Server=sql1;Database=tenant1")]
    [InlineData("tenant1", "SQL1", "Server=sql1;Database=tenant1")]
    [InlineData("tenant1", "sql2", "")]
    [InlineData("tenant2", "", "")]
    public void ForDB_ChecksTheServerWhenGiven(string db, string server, string expected) => Assert.Equal(expected, provider.ForDB(db, server));

    [Theory]
    [InlineData("r_db_tenant1", "Server=sql1;Database=tenant1")]
    [InlineData("r_td", "")]
    public void ForResource(string resource, string expected) => Assert.Equal(expected, provider.ForResource(resource));

    [Fact]
    public void TenantFromDb() => Assert.Equal("Nord", provider.getTenantFromDb("tenant1", "sql1"));
}

[Collection("identity")]
public class UserStoreTests(IdentityServerFixture fixture)
{
    // the paths that no sign-in test takes, tenant "Nord" (tenant1): 5 Otto (no access to Nord), a wrong password of
    // 3 Nina (no password yet, identity id 2) and of 2 Bernd (SQL login)
    [Theory]
    [InlineData(5, "otto123", NoAccess)]
    [InlineData(3, "falsch", WrongPassword)]
    [InlineData(2, "wrong", WrongPassword)]
    public async Task ValidateCredentials(int userId, string password, UserStore.CredentialValidateResult expected)
        => Assert.Equal(expected, await fixture.GetService<UserStore>().ValidateCredentials(userId, password, "Nord"));
}

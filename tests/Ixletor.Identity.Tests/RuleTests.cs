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

public class PasswordHashTests
{
    [Theory]
    [InlineData("geheim", true)]
    [InlineData("Geheim", false)]
    [InlineData("", false)]
    public void ValidatePassword_AcceptsOnlyThePasswordOfTheHash(string password, bool expected)
        => Assert.Equal(expected, PasswordHash.ValidatePassword(password, PasswordHash.CreateHash("geheim")));

    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("100000:nosalt")]
    [InlineData("x:AAAA:AAAA")]
    [InlineData("1000:%%%:AAAA")]
    public void ValidatePassword_RefusesMissingOrMalformedHashes(string? hash) => Assert.False(PasswordHash.ValidatePassword("geheim", hash));

    [Fact]
    public void CreateHash_SaltsEachHash() => Assert.NotEqual(PasswordHash.CreateHash("geheim"), PasswordHash.CreateHash("geheim"));
}

[Collection("identity")]
public class UserStoreTests(IdentityServerFixture fixture)
{
    // tenant "Nord" (tenant1): 1 Anna, 2 Bernd (SQL login), 3 Nina (no password yet, identity id 2),
    // 4 Fritz (FIDO2 key), 5 Otto (no access to Nord), 7 Olga (no login)
    [Theory]
    [InlineData(1, "anna123", Success)]
    [InlineData(1, "wrong", WrongPassword)]
    [InlineData(3, "2", NewPassword)]
    [InlineData(4, "fido123", Fido)]
    [InlineData(5, "otto123", NoAccess)]
    [InlineData(7, "", UserNotFound)]
    [InlineData(2, "bernd123", Success)]
    [InlineData(2, "wrong", WrongPassword)]
    public async Task ValidateCredentials(int userId, string password, UserStore.CredentialValidateResult expected)
        => Assert.Equal(expected, await fixture.GetService<UserStore>().ValidateCredentials(userId, password, "Nord"));
}

namespace Ixletor.Identity.Tests;

[Collection("identity")]
public class TokenTests(IdentityServerFixture fixture)
{
    const string RedirectUri = "https://localhost:5002/signin-oidc";

    // also when another user is signed in here (Otto of tenant "Sued")
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task TdToken_SignsInWithTheTokenOfTheTenantDb(bool signedIn)
    {
        var client = fixture.CreateClient();
        if (signedIn) await Bravizo.Login(client, "Sued", 2, "otto123");
        var server = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(fixture.Sql.ConnectionString("tenant1")).DataSource;
        var acr = Uri.EscapeDataString($"token:0f8fad5b-d9cb-469f-a165-70867728950e db:tenant1 server:{server}");

        var code = await client.GetAsync(IdentityServerFixture.AuthorizeUrl("tdtoken_v", RedirectUri, extra: "&acr_values=" + acr));
        var tokens = await IdentityServerFixture.RedeemCode(client, code, "tdtoken_v", "tdtoken-v-secret", RedirectUri);

        Assert.Equal($"1&{server}&tenant1", IdentityServerFixture.Payload(tokens.GetProperty("access_token").GetString()!).GetProperty("sub").GetString());
    }

    [Fact]
    public async Task ClientCredentials_GiveATokenForTheScopesResources()
    {
        var client = fixture.CreateClient();
        var response = await client.PostAsync("/i/connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "client_credentials", ["client_id"] = "c_brabevio_swagger",
            ["client_secret"] = "brabevio-swagger-secret", ["scope"] = "s_db_tenant2",
        }));

        var json = System.Text.Json.JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        var payload = IdentityServerFixture.Payload(json.GetProperty("access_token").GetString()!);
        Assert.Equal("c_brabevio_swagger", payload.GetProperty("sub").GetString());
        Assert.Equal("r_db_tenant2", payload.GetProperty("aud").GetString());
    }
}

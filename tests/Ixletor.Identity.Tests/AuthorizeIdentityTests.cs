/*
 * Integration tests that sign a user in, run the authorization code flow for one client, and check
 * the token claims the identity server builds for that client. Signing in goes either through the
 * Bravizo helper or through the td13 login form posted by hand; the fixture helpers then build the
 * authorize URL, redeem the code and decode a token's payload.
 */
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Ixletor.Identity.Tests;

/// <summary>The identity AuthorizeController builds for each kind of client.</summary>
[Collection("identity")]
public class AuthorizeIdentityTests(IdentityServerFixture fixture)
{
    // the swagger client also keeps its code flow beside its client credentials
    [Theory]
    [InlineData("c_brabevio_id", null)]
    [InlineData("c_brabevio_swagger", "brabevio-swagger-secret")]
    public async Task Td45Client_KeepsOnlyTheDbResourceOfTheSubject(string clientId, string? secret)
    {
        const string redirectUri = "https://localhost:5010/callback";
        var client = fixture.CreateClient();
        // Signing in first makes the authorize request below answer with a code rather than a
        // login page.
        await Bravizo.Login(client, "Nord", 1, "anna123");

        var code = await client.GetAsync(IdentityServerFixture.AuthorizeUrl(clientId, redirectUri, "openid profile s_brabevio"));
        // The first client is redeemed without a secret, the swagger client with its secret.
        var tokens = await IdentityServerFixture.RedeemCode(client, code, clientId, secret, redirectUri);

        var access = IdentityServerFixture.Payload(tokens.GetProperty("access_token").GetString()!);
        Assert.Equal("r_db_tenant1", access.GetProperty("aud").GetString());
        // The subject has the user id 1 first and the tenant last, joined with &.
        Assert.Matches("^1&.+&tenant1$", access.GetProperty("sub").GetString());
    }

    [Fact]
    public async Task Td13Client_AddsTheTenantClaims()
    {
        const string redirectUri = "https://localhost:5003/signin-oidc";
        var client = fixture.CreateClient();
        var authorize = IdentityServerFixture.AuthorizeUrl("td13c", redirectUri, "openid profile");
        // The authorize request and then connect/login are followed by hand, because each answers
        // with a redirect.
        var login = await client.GetAsync((await client.GetAsync(authorize)).Headers.Location);
        var pageUrl = login.Headers.Location!.OriginalString;
        Assert.StartsWith("/i/td13/login?", pageUrl);

        var page = await client.GetStringAsync(pageUrl);
        // The form fields carry the name, password and tenant as a, b and c, together with the
        // client id and the authorize URL to return to.
        var posted = await client.PostAsync(pageUrl, new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["_handler"] = "LoginForm", ["__RequestVerificationToken"] = IdentityServerFixture.AntiforgeryToken(page),
            ["Data.a"] = "Anna", ["Data.b"] = "anna123", ["Data.c"] = "Nord",
            ["Data.clientId"] = "td13c", ["Data.returnUrl"] = authorize, ["command"] = "Anmelden",
        }));
        // EndsWith is used because the Location may put a prefix before the authorize URL.
        Assert.EndsWith(authorize, posted.Headers.Location!.OriginalString);

        // Now that the user is signed in, a second authorize request yields the code.
        var tokens = await IdentityServerFixture.RedeemCode(client, await client.GetAsync(authorize), "td13c", null, redirectUri);
        var id = IdentityServerFixture.Payload(tokens.GetProperty("id_token").GetString()!);
        Assert.Equal("Nord", id.GetProperty("ltenant").GetString());
        Assert.Equal("pflege", id.GetProperty("feature").GetString());
        Assert.Equal("https://localhost:5002/", id.GetProperty("endpoint").GetString());
        Assert.Equal("Anna", id.GetProperty("name").GetString());
    }
}

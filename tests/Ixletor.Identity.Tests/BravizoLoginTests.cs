/*
 * Integration tests of the Bravizo login pages on the shared identity server. The main flow
 * follows the code-flow redirects by hand to the bravizo login page, posts its fragment endpoints
 * with the page's antiforgery token, reads the HX-Redirect of the sign-in, redeems the code and
 * checks userinfo. The other tests post failing sign-ins and read the error page the redirect
 * names, run with a configuration reduced to one tenant, or log out and check that authorize asks
 * for a login again. Bravizo and IdentityServerFixture supply the sign-in, post and token helpers.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace Ixletor.Identity.Tests;

[Collection("identity")]
public class BravizoLoginTests(IdentityServerFixture fixture)
{
    const string RedirectUri = "https://localhost:5002/signin-oidc";

    [Fact]
    public async Task CodeFlow_SignsInThroughBravizo_AndUserInfoHasTheUsersClaims()
    {
        var client = fixture.CreateClient();
        var authorize = IdentityServerFixture.AuthorizeUrl("transdok_v", RedirectUri);

        var challenge = await client.GetAsync(authorize);
        // Without a sign-in, authorize sends the client to connect/login first.
        Assert.StartsWith("/i/connect/login", challenge.Headers.Location!.PathAndQuery);
        var login = await client.GetAsync(challenge.Headers.Location);
        var pageUrl = login.Headers.Location!.OriginalString;
        Assert.StartsWith("/i/bravizo/login?", pageUrl);

        var page = await client.GetStringAsync(pageUrl);
        // Nord is preselected, with Sued as the second option.
        Assert.Contains("<option selected>Nord</option><option>Sued</option>", page);
        var token = IdentityServerFixture.AntiforgeryToken(page);
        // The return URL sits HTML-encoded in the page, with & as &amp;, so it is decoded before
        // being compared with the authorize URL.
        var returnUrl = System.Web.HttpUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Match(page, "name=\"returnUrl\" type=\"text\" value=\"([^\"]*)\"").Groups[1].Value);
        Assert.Equal(authorize, returnUrl);

        // The account list depends on the posted tenant: Sued lists Ohne Otto but not Beispiel
        // Bernd.
        var logins = await (await Bravizo.Post(client, "/i/bravizo/logins", token, ("Tenant", "Sued"))).Content.ReadAsStringAsync();
        Assert.Contains(">Ohne Otto</option>", logins);
        Assert.DoesNotContain("Beispiel Bernd", logins);
        logins = await (await Bravizo.Post(client, "/i/bravizo/logins", token, ("Tenant", "Nord"))).Content.ReadAsStringAsync();
        Assert.Contains("value=\"1\">Muster Anna</option>", logins);
        // Ohnelogin, a person without a login, is not offered.
        Assert.DoesNotContain("Ohnelogin", logins);

        var password = await (await Bravizo.Post(client, "/i/bravizo/enterpassword", token, ("userId", "1"))).Content.ReadAsStringAsync();
        Assert.Contains("hx-post=\"bravizo/loginuser\"", password);

        // loginuser gets no user id, so the user picked with enterpassword above must still be
        // known to the server between requests.
        var signedIn = await Bravizo.Post(client, "/i/bravizo/loginuser", token, ("a", "anna123"), ("clientId", "transdok_v"), ("returnUrl", returnUrl));
        // A successful sign-in answers with an HX-Redirect back to the authorize URL.
        Assert.Equal(authorize, Bravizo.HxRedirect(signedIn));

        var code = await client.GetAsync(authorize);
        // Being signed in now, authorize goes straight to the redirect URI with a code.
        Assert.StartsWith(RedirectUri + "?code=", code.Headers.Location!.OriginalString);
        var tokens = await IdentityServerFixture.RedeemCode(client, code, "transdok_v", "transdok-v-secret", RedirectUri);

        var request = new HttpRequestMessage(HttpMethod.Get, "/i/connect/userinfo");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", tokens.GetProperty("access_token").GetString());
        var userInfo = JsonDocument.Parse(await (await client.SendAsync(request)).Content.ReadAsStringAsync()).RootElement;
        Assert.Equal("Anna Muster", userInfo.GetProperty("name").GetString());
        Assert.Equal("Muster", userInfo.GetProperty("family_name").GetString());
        Assert.Equal("4711", userInfo.GetProperty("pvalue").GetString());
        Assert.Equal("anna.muster@example.org", userInfo.GetProperty("email").GetString());
        Assert.Matches("^1&.+&tenant1$", userInfo.GetProperty("sub").GetString());
    }

    [Fact]
    public async Task OneTenant_TakesThePlaceOfAnOldTenantCookie()
    {
        using var factory = fixture.Factory.WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) =>
        {
            // Every key starting with Tenants:1 is dropped, which leaves Nord as the only tenant.
            var settings = c.Build().AsEnumerable().Where(x => !x.Key.StartsWith("Tenants:1")).ToList();
            // The sources are replaced by this snapshot so the dropped keys cannot come back from
            // another source.
            c.Sources.Clear();
            c.AddInMemoryCollection(settings);
        }));
        var client = factory.CreateClient(new() { AllowAutoRedirect = false, BaseAddress = new Uri("https://localhost/") });
        // Alt is no configured tenant; the page must select the single tenant Nord instead.
        client.DefaultRequestHeaders.Add("Cookie", "Tenant=Alt");

        var page = await client.GetStringAsync("/i/bravizo/Login?client_id=transdok_v");

        Assert.Contains("<option selected>Nord</option>", page);
    }

    [Fact]
    public async Task WrongPassword_LandsOnErrorPage_WithMessageAndOkLink()
    {
        var client = fixture.CreateClient();
        // The return URL given to the failed sign-in becomes the href of the error page's OK link.
        var response = await Bravizo.Login(client, "Nord", 1, "wrong", "/i/connect/authorize?client_id=transdok_v");

        var error = new Uri(Bravizo.HxRedirect(response));
        Assert.Equal("/i/error", error.AbsolutePath);
        var page = await client.GetStringAsync(error.PathAndQuery);
        Assert.Contains("Anmeldung fehlgeschlagen. (Benutzername oder Kennwort falsch)", page);
        Assert.Contains("<a id=\"ok\" class=\"btn btn-primary m-5 w-80\" href=\"/i/connect/authorize?client_id=transdok_v\"", page);
    }

    [Fact]
    public async Task NoUserChosen_GivesItsMessage()
    {
        var client = fixture.CreateClient();
        // A null user id stands for no user chosen.
        var response = await Bravizo.Login(client, "Nord", null, "anna123");

        // The page is decoded because the message contains a character the page HTML-encodes.
        var page = WebUtility.HtmlDecode(await client.GetStringAsync(new Uri(Bravizo.HxRedirect(response)).PathAndQuery));
        Assert.Contains("Es wurde kein Benutzer gewählt!", page);
    }

    [Fact]
    public async Task NoTenant_AsWhenTheSessionTimedOut_GivesItsMessage()
    {
        // a client that sends only the antiforgery cookie: no session, so neither tenant nor user
        var client = fixture.Factory.CreateClient(new() { HandleCookies = false, AllowAutoRedirect = false, BaseAddress = new Uri("https://localhost/") });
        var page = await client.GetAsync("/i/bravizo/Login?client_id=transdok_v");
        // Only the name=value part before the first ';' of Set-Cookie is sent back.
        var antiforgeryCookie = page.Headers.GetValues("Set-Cookie").Single(x => x.StartsWith(".AspNetCore.Antiforgery")).Split(';')[0];
        var token = IdentityServerFixture.AntiforgeryToken(await page.Content.ReadAsStringAsync());
        var request = new HttpRequestMessage(HttpMethod.Post, "/i/bravizo/loginuser")
        {
            Content = new FormUrlEncodedContent([new("a", "anna123"), new("clientId", "transdok_v"), new("__RequestVerificationToken", token)]),
        };
        request.Headers.Add("Cookie", antiforgeryCookie);
        var response = await client.SendAsync(request);

        var error = new HttpRequestMessage(HttpMethod.Get, new Uri(Bravizo.HxRedirect(response)).PathAndQuery);
        // The error page is requested with the session cookie that the failed post set, so it gets
        // that post's session.
        error.Headers.Add("Cookie", response.Headers.GetValues("Set-Cookie").Single(x => x.StartsWith(".AspNetCore.Session")).Split(';')[0]);
        Assert.Contains("Es wurde kein Mandant angegeben!", await (await client.SendAsync(error)).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Logout_EndsTheSignIn()
    {
        var client = fixture.CreateClient();
        await Bravizo.Login(client, "Nord", 1, "anna123");
        var authorize = IdentityServerFixture.AuthorizeUrl("transdok_v", RedirectUri);
        // Signed in, authorize goes straight to the redirect URI.
        Assert.StartsWith(RedirectUri, (await client.GetAsync(authorize)).Headers.Location!.OriginalString);

        var logout = await client.GetAsync("/i/connect/logout?client_id=transdok_v&post_logout_redirect_uri=" +
                                           Uri.EscapeDataString("https://localhost:5002/signout-callback-oidc"));
        Assert.Equal(HttpStatusCode.Found, logout.StatusCode);
        Assert.StartsWith("https://localhost:5002/signout-callback-oidc", logout.Headers.Location!.OriginalString);

        // After logout, the same authorize request is sent to connect/login again.
        Assert.StartsWith("/i/connect/login", (await client.GetAsync(authorize)).Headers.Location!.PathAndQuery);
    }
}

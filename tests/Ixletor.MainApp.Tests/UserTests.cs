/*
 * Checks sign-in and sign-out of the main app at the HTTP level. An anonymous page request is sent
 * to the identity server's authorize endpoint as client transdok_v. API calls read the user's name
 * from a bearer token and accept only the resource r_td. The frontend endpoints come from
 * settings, and logout clears the cookie and redirects to the logout endpoint.
 */
using System.Net;
using System.Net.Http.Json;

namespace Ixletor.MainApp.Tests;

[Collection(nameof(MainApp))]
public class UserTests(MainApp app)
{
    [Fact]
    public async Task A_page_sends_an_anonymous_user_to_the_identity_server_as_transdok_v()
    {
        // The client has no token and does not follow redirects, so the redirect response itself
        // is checked.
        HttpResponseMessage response = await app.Client().GetAsync("/v/Klient/Name/1");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        string location = response.Headers.Location!.ToString();
        Assert.StartsWith(MainApp.IdSrv + "connect/authorize?", location);
        Assert.Contains("client_id=transdok_v", location);
        Assert.Contains("redirect_uri=https%3A%2F%2Flocalhost%2Fsignin-oidc", location);
    }

    [Fact]
    public async Task User_name_comes_from_the_name_claim()
    {
        string name = await app.Client(MainApp.Token(1, "tenant1")).GetStringAsync("api/User/name");

        Assert.Equal("Anna Muster", name);
    }

    [Fact]
    public async Task A_token_for_another_resource_is_refused()
    {
        // The token is signed with the right key and differs only in its audience, r_db_tenant1,
        // so the audience alone causes the 401.
        HttpResponseMessage response = await app.Client(MainApp.Token(1, "tenant1", "r_db_tenant1")).GetAsync("api/User/name");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task Frontend_endpoints_come_from_the_settings()
    {
        string[]? urls = await app.Client().GetFromJsonAsync<string[]>(".well-known/frontend-endpoints");

        Assert.Equal(["https://localhost/navigation-items.json"], urls);
    }

    // POST from the bar's form, GET from a framed page that lands on not-logged-in
    [Theory]
    [InlineData("POST")]
    [InlineData("GET")]
    public async Task Logout_signs_out_of_the_cookie_and_the_identity_server(string method)
    {
        HttpClient client = app.Client(MainApp.Token(1, "tenant1"));

        // Both methods must give the same redirect. A Set-Cookie with an empty .AspNetCore.Cookies
        // value clears the sign-in cookie.
        HttpResponseMessage response = await client.SendAsync(new HttpRequestMessage(new HttpMethod(method), "logout"));

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.StartsWith(MainApp.IdSrv + "connect/logout?", response.Headers.Location!.ToString());
        Assert.Contains("post_logout_redirect_uri=https%3A%2F%2Flocalhost%2Fsignout-callback-oidc", response.Headers.Location!.ToString());
        Assert.Contains(response.Headers.GetValues("Set-Cookie"), x => x.StartsWith(".AspNetCore.Cookies=;"));
    }
}

/*
 * Integration tests of the api45 endpoints on the identity server shared through
 * IdentityServerFixture in the identity collection. Each test takes a fresh client from the
 * fixture, whose cookies carry the sign-in state from one call to the next. The helpers Login,
 * ChangePassword and SignInState post or get the JSON models and turn the answers into results or
 * into a three-way state text. Tests that change a password restore the sample data in finally,
 * because the other tests in the collection rely on the original passwords.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Fido2NetLib.Cbor;
using Ixletor.Identity.Client.Models;
using Microsoft.EntityFrameworkCore;
using Telbezo.Identity.Model;

using static Ixletor.Identity.Tests.IdentityServerFixture;

namespace Ixletor.Identity.Tests;

/// <summary>The api45 endpoints that the WebAssembly login (/wasm/Login, /wasm/ChangePassword) calls.</summary>
[Collection("identity")]
public class Api45Tests(IdentityServerFixture fixture)
{
    [Fact]
    public async Task Tenants_AreTheSettingsTenants()
    {
        Assert.Equal(["Nord", "Sued"], await fixture.CreateClient().GetFromJsonAsync<string[]>("/i/api45/Tenant"));
    }

    [Theory]
    [InlineData("Nord", "1 Muster Anna,2 Beispiel Bernd,3 Neumann Nina,4 Fidel Fritz,5 Ohne Otto,6 Kunz Yuki")]
    [InlineData("Sued", "1 Muster Anna,2 Ohne Otto")]
    [InlineData("Nirgends", "")]
    public async Task TenantLogins_AreTheTenantsUsersWithALogin(string tenant, string expected)
    {
        var logins = await fixture.CreateClient().GetFromJsonAsync<Entry[]>($"/i/api45/Tenant/{tenant}");
        // Sorting by Id makes the check independent of the order the endpoint returns.
        Assert.Equal(expected, string.Join(",", logins!.OrderBy(x => x.Id).Select(x => $"{x.Id} {x.Name}")));
    }

    [Theory]
    [InlineData(1, "anna123", "Success", "signed in")]
    [InlineData(1, "falsch", "WrongPassword", "none")]
    [InlineData(3, "2", "NewPassword", "password change")]
    [InlineData(4, "fido123", "Fido2Login", "none")]
    [InlineData(7, "", "failed", "none")]
    public async Task Login_AnswersTheOutcome_AndSetsTheSignInState(int userId, string password, string outcome, string state)
    {
        var client = fixture.CreateClient();

        var result = await Login(client, userId, password);

        // The first true flag wins, in the order Fido2Login, NewPassword, Success, WrongPassword;
        // user 3, for example, has both Success and NewPassword set and counts as NewPassword.
        Assert.Equal(outcome, result.Fido2Login ? "Fido2Login" : result.NewPassword ? "NewPassword" : result.Success ? "Success" : result.WrongPassword ? "WrongPassword" : "failed");
        Assert.Equal(outcome is "Success" or "NewPassword" or "Fido2Login", result.Success);
        // Null options make the right side null > 0, which is false, so Fido2Login must be false
        // exactly when no credential is offered.
        Assert.Equal(result.Fido2Login, result.Fido2AssertionOptions?.AllowCredentials.Count > 0);
        Assert.Equal(state, await SignInState(client));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Fido2Assertion_SignsIn_OnlyWithTheRegisteredKey(bool registeredKey)
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var credentialId = RandomNumberGenerator.GetBytes(16);
        // With registeredKey false, a second, unrelated key is registered, so the signature made
        // with key below cannot verify.
        await fixture.AddFido2Device(credentialId, registeredKey ? key : ECDsa.Create(ECCurve.NamedCurves.nistP256));
        var client = fixture.CreateClient();
        var options = (await Login(client, 4, "fido123")).Fido2AssertionOptions!;

        // The assertion is signed over the challenge and relying party id the login answer handed
        // out.
        var (clientData, authData, signature) = SignAssertion(key, Base64Url(options.Challenge), options.RpId!);
        var assertion = new
        {
            id = Base64Url(credentialId), rawId = Base64Url(credentialId), type = "public-key", clientExtensionResults = new { },
            response = new { authenticatorData = Base64Url(authData), signature = Base64Url(signature), clientDataJSON = Base64Url(clientData) },
        };
        var result = await (await client.PostAsJsonAsync("/i/api45/user/assertion", assertion)).Content.ReadFromJsonAsync<LoginResult>();

        Assert.Equal(registeredKey, result!.Success);
        Assert.Equal(registeredKey ? null : "Fehler beim überprüfen der Assertion!", result.ErrorMessage);
        Assert.Equal(registeredKey ? "signed in" : "none", await SignInState(client));
        // a challenge answers once
        result = await (await client.PostAsJsonAsync("/i/api45/user/assertion", assertion)).Content.ReadFromJsonAsync<LoginResult>();
        Assert.Equal("Challenge wurde nicht gefunden!", result!.ErrorMessage);
    }

    [Theory]
    [InlineData(1, "anna123", 1)] // identity-DB user
    [InlineData(3, "2", 2)] // identity-DB user due a new password: the first password is the identity id
    [InlineData(2, "bernd123", null)] // SQL login: ALTER LOGIN
    public async Task ChangePassword_NeedsTheOldPassword_ThenTheNewOneSignsIn(int userId, string password, int? identityId)
    {
        // The stored hash is saved before the change so finally can put it back; it is used only
        // when identityId is set.
        var hash = (await fixture.GetService<TdIdentityDbContext>().Users.FirstOrDefaultAsync(x => x.Id == identityId))?.PasswordHash;
        var client = fixture.CreateClient();
        await Login(client, userId, password);
        try
        {
            // The wrong old password is tried first, so the refusal happens while the original
            // password is still in place.
            Assert.Equal("Falsches Passwort!", (await ChangePassword(client, "falsch", "neu-456")).ErrorText);
            Assert.True((await ChangePassword(client, password, "neu-456")).Succeeded);
            Assert.Equal("signed in", await SignInState(client));

            // A new client without the first client's cookies proves the new password itself signs
            // in.
            Assert.True((await Login(fixture.CreateClient(), userId, "neu-456")).Success);
        }
        finally
        {
            // the sample data stays as it was for the other tests
            if (identityId != null)
            {
                var db = fixture.GetService<TdIdentityDbContext>();
                (await db.Users.FirstAsync(x => x.Id == identityId)).PasswordHash = hash;
                await db.SaveChangesAsync();
            }
            else
            {
                // A SQL login has no identity row to reset, so the password is changed back
                // through the still signed-in client.
                await ChangePassword(client, "neu-456", password);
            }
        }
    }

    [Theory]
    [InlineData(true, "", "Neues Passwort kann nicht leer sein!")]
    [InlineData(false, "neu-456", "Nutzer ist nicht angemeldet!")]
    public async Task ChangePassword_IsRefused_WithoutNewPasswordOrSignIn(bool signedIn, string newPassword, string error)
    {
        var client = fixture.CreateClient();
        if (signedIn)
        {
            await Login(client, 1, "anna123");
        }

        // The old password is right in both rows, so the refusal comes only from the empty new
        // password or the missing sign-in.
        var result = await ChangePassword(client, "anna123", newPassword);

        Assert.False(result.Succeeded);
        Assert.Equal(error, result.ErrorText);
    }

    [Fact]
    public async Task Api13User_ServesTheSameUsers()
    {
        var client = fixture.CreateClient();
        // The api13 calls need the antiforgery token from the bravizo login page, sent as a header
        // on this client.
        client.DefaultRequestHeaders.Add("RequestVerificationToken", IdentityServerFixture.AntiforgeryToken(await client.GetStringAsync("/i/bravizo/Login")));
        Assert.Equal("ok", await (await client.PostAsJsonAsync("/i/api13/user/login", new { Username = "anna" })).Content.ReadAsStringAsync());
        await Login(client, 1, "anna123");
        // The api45 sign-in two lines above is what the api13 state check sees as logged in.
        Assert.True((await client.GetFromJsonAsync<UserLoginInfo>("/i/api13/user/checkSignInState"))!.IsLoggedIn);

        Assert.Equal("Falsches Passwort!", (await ChangePassword(client, "falsch", "neu-456", "api13")).ErrorText);
        Assert.True((await ChangePassword(client, "anna123", "neu-456", "api13")).Succeeded);
        // Changing back restores anna123 for the other tests.
        Assert.True((await ChangePassword(client, "neu-456", "anna123", "api13")).Succeeded);
    }

    static async Task<LoginResult> Login(HttpClient client, int userId, string password)
    {
        // Every login here posts tenant Nord.
        var response = await client.PostAsJsonAsync("/i/api45/user/login", new LoginPostModel { UserId = userId, Password = password, Tenant = "Nord" });
        return (await response.Content.ReadFromJsonAsync<LoginResult>())!;
    }

    static async Task<ChangePasswordResult> ChangePassword(HttpClient client, string oldPassword, string newPassword, string api = "api45")
    {
        var response = await client.PostAsJsonAsync($"/i/{api}/user/ChangePassword", new ChangePasswordPostModel { OldPassword = oldPassword, NewPassword = newPassword });
        return (await response.Content.ReadFromJsonAsync<ChangePasswordResult>())!;
    }

    static async Task<string> SignInState(HttpClient client)
    {
        var info = (await client.GetFromJsonAsync<UserLoginInfo>("/i/api45/user/checkSignInState"))!;
        // A signed-in user counts as signed in even if a password change is also flagged.
        return info.IsLoggedIn ? "signed in" : info.DefaultPasswordChange ? "password change" : "none";
    }
}

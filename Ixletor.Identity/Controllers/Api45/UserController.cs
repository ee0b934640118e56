/*
 * Provides the JSON login API on the "Cookies" scheme: password login, a FIDO2 second step,
 * sign-in state queries and password change. Login checks the password through UserStore and then
 * signs in, signs in with a "chpass" claim that marks a required password change, or returns FIDO2
 * assertion options. For those options the challenge is cached for five minutes together with
 * tenant and user id. VerifyAssertion finds that entry by the challenge echoed in the client data,
 * removes it, verifies the signature against the stored device and signs in the cached user.
 * CheckSignInState and ChangePassword read the cookie, and a successful change reissues it without
 * "chpass".
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using System.Security.Claims;
using System.Text.Json;
using System.Threading;

using Ixletor.Identity.Client.Models;
using Fido2NetLib;
using static Fido2NetLib.Fido2;
using Ixletor.Identity.Services;
using Fido2NetLib.Objects;
using Microsoft.EntityFrameworkCore;

using OpenIddict.Validation.AspNetCore;
using OpenIddict.Abstractions;
using static OpenIddict.Abstractions.OpenIddictConstants;

using Microsoft.Extensions.Primitives;
using System.Globalization;
using System.Collections.Immutable;


// For more information on enabling Web API for empty projects, visit https://go.microsoft.com/fwlink/?LinkID=397860

namespace Ixletor.Identity.Controllers.Api45
{
  [Route("api45/[controller]")]
  [ApiController]
  public class UserController : ControllerBase
  {
    /// <summary>
    /// Cache entry tying a challenge to the options sent and to the user and tenant who asked for
    /// them.
    /// </summary>
    private class AssertionStore
    {
      public string Tenant { get; set; } = string.Empty;
      public int UserId { get; set; }
      public AssertionOptions assertionOptions { get; set; }
    }

    private UserStore UserStore;
    private IFido2 Fido2;
    private IMemoryCache MemoryCache;

    public UserController(UserStore userStore, IFido2 Fido2, IMemoryCache MemoryCache)
    {
      this.UserStore = userStore;
      this.Fido2 = Fido2;
      this.MemoryCache = MemoryCache;
    }

    /// <summary>
    /// Answers every path with a LoginResult; the flags tell the client whether to finish, start a
    /// FIDO2 assertion or ask for a new password.
    /// </summary>
    [HttpPost, Route("login")]
    public async Task<LoginResult> Login([FromBody] LoginPostModel loginModel, CancellationToken cancellationToken)
    {
      // A user id of 0 is rejected before model validation and before any store call.
      if (loginModel.UserId == 0)
      {
        return new LoginResult() { Success = false };
      }

      // Invalid models, and outcomes not handled in the switch, end in the plain failure at the
      // end.
      if (ModelState.IsValid)
      {
        var credentialValidationResult = await UserStore.ValidateCredentials(loginModel.UserId, loginModel.Password ?? string.Empty, loginModel.Tenant);

        switch (credentialValidationResult)
        {
          case UserStore.CredentialValidateResult.Success:
            {
              var signIn = await SignInUser(loginModel.UserId, loginModel.Tenant, false);

              if (signIn)
              {
                return new LoginResult() { Success = true };
              }

              // A correct password for a user without claims falls through to the failure result.
              break;
            }

          case UserStore.CredentialValidateResult.WrongPassword:
            {
              return new LoginResult() { Success=false, WrongPassword=true };
            }

          case UserStore.CredentialValidateResult.Fido:
            {
              // Fido2Login tells the client to run the assertion with these options; they are null
              // when the user has no linked identity or no registered device.
              var loginResult = new LoginResult() { Success = true, Fido2Login = true };
              loginResult.Fido2AssertionOptions = await GetAssertionOptionsUser(loginModel.Tenant, loginModel.UserId);

              return loginResult;
            }

          case UserStore.CredentialValidateResult.NewPassword:
            {
              // The chpass claim makes CheckSignInState report DefaultPasswordChange until
              // ChangePassword reissues the cookie.
              await SignInUser(loginModel.UserId, loginModel.Tenant, true);
              return new LoginResult() { Success = true, NewPassword = true };
            }
        }
      }

      return new LoginResult() { Success = false };
    }

    /// <summary>
    /// Each registered device of the linked identity becomes an allowed credential with USB and NFC
    /// transports, and user verification is not demanded.
    /// </summary>
    private async Task<AssertionOptions> GetAssertionOptionsUser(string tenant, int userId)
    {
      var user = await UserStore.FindByUserId(userId, tenant, "", "");

      if (user == null || user.TdIdentityId == null)
      {
        return null;
      }

      var tdUser = await UserStore.GetTdIdentityUserWithFido2(user.TdIdentityId.Value);

      if (tdUser == null || tdUser.Fido2Devices.Count == 0)
      {
        return null;
      }

      var setTransports = new AuthenticatorTransport[] { AuthenticatorTransport.Usb, AuthenticatorTransport.Nfc };
      var registeredFidoKeys = new List<PublicKeyCredentialDescriptor>();

      foreach (var fido2 in tdUser.Fido2Devices)
      {
        registeredFidoKeys.Add(new PublicKeyCredentialDescriptor(PublicKeyCredentialType.PublicKey, fido2.CredentialId, setTransports));
      }

      var options = Fido2.GetAssertionOptions(new GetAssertionOptionsParams { AllowedCredentials = registeredFidoKeys, UserVerification = UserVerificationRequirement.Discouraged });

      //save options for 5 Minute, because that's enough time to process the auhtentification
      _ = MemoryCache.Set(new string(options.Challenge.Select(b => (char)b).ToArray()), new AssertionStore() { Tenant = tenant, UserId = userId, assertionOptions = options }, TimeSpan.FromMinutes(5));
      // The cache key maps each challenge byte to the char with the same code, e.g. bytes {65, 66}
      // give "AB", so the challenge echoed later finds the same entry.
      return options;
    }

    [HttpPost, Route("assertion")]
    public async Task<LoginResult> VerifyAssertion([FromBody] AuthenticatorAssertionRawResponse clientResponse, CancellationToken cancellationToken)
    {
      try
      {
        // The client data JSON is parsed here only to read the echoed challenge;
        // MakeAssertionAsync checks it in full.
        var authenticatorResponse = JsonSerializer.Deserialize<AuthenticatorResponse>(clientResponse.Response.ClientDataJson);

        if (authenticatorResponse == null)
        {
          return new LoginResult() { Success = false, ErrorMessage = "Authentication Response war ungültig!" };
        }


        //get the options we sent the client
        var key = new string(authenticatorResponse.Challenge.Select(b => (char)b).ToArray());

        // A missing, expired or already consumed challenge ends here; removing the entry below
        // makes each challenge usable once, even if verification then throws.
        if (!MemoryCache.TryGetValue(key, out AssertionStore? options) || options == null)
        {
          return new LoginResult() { Success = false, ErrorMessage = "Challenge wurde nicht gefunden!" };
        }

        //remove cached options
        MemoryCache.Remove(key);

        // The device is looked up by the raw credential id from the response, so its stored public
        // key and counter feed the check.
        var fido2Device = await UserStore.GetFido2DeviceById(clientResponse.RawId);

        if (fido2Device == null)
        {
          return new LoginResult() { Success = false, ErrorMessage = "Fido2 Device konnte nicht gefunden werden!" };
        }

        // A failed check throws and ends in the generic error of the catch; the stored counter
        // lets the library compare it with the counter in the response.
        var res = await Fido2.MakeAssertionAsync(new MakeAssertionParams { AssertionResponse = clientResponse, OriginalOptions = options.assertionOptions, StoredPublicKey = fido2Device.PublicKey, StoredSignatureCounter = fido2Device.SignatureCounter, IsUserHandleOwnerOfCredentialIdCallback = UserHandleOwnerOfCredentialIdAsync }, cancellationToken);
        // The new counter is saved so the next assertion with this device is compared against it.
        await UserStore.SetCounterOfFidoDevice(fido2Device, res.SignCount);

        // The user and tenant come from the cached entry, not from the request.
        var signIn = await SignInUser(options.UserId, options.Tenant, false);

        if (signIn)
        {
          return new LoginResult() { Success = true };
        }
      }
      catch (Exception ex)
      {
        return new LoginResult() { Success = false, ErrorMessage = "Fehler beim überprüfen der Assertion!" };
      }

      // Reached when the cached user has no claims; a default LoginResult is returned.
      return new LoginResult();
    }

    static async Task<bool> UserHandleOwnerOfCredentialIdAsync(IsUserHandleOwnerOfCredentialIdParams args, CancellationToken cancellationToken)
    {
      return false;
    }

    /// <summary>
    /// With changePassword the claims gain a trailing "chpass", e.g. 5 become 6; a user without
    /// claims gets no cookie and false.
    /// </summary>
    private async Task<bool> SignInUser(int userId, string tenant, bool changePassword = false)
    {
      //get the claims
      var claims = await UserStore.GetIdentityClaims(userId, tenant);

      if (claims != null && claims.Length > 0)
      {
        //sign in the user
        if (changePassword == true)
        {
          //concat the array with a single element as a new array with the size of original array + 1
          claims = [.. claims, new Claim("chpass", "true")];
        }


        ClaimsIdentity identity = new ClaimsIdentity("Cookies", "name", "role");

        identity.AddClaims(claims);

        // Stored as Unix seconds, formatted in invariant culture and typed Integer64.
        long timeSinceEpoch = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var value = timeSinceEpoch.ToString(CultureInfo.InvariantCulture);

        identity.AddClaim(new Claim("auth_time", value, ClaimValueTypes.Integer64));
        await HttpContext.SignInAsync("Cookies", new ClaimsPrincipal(identity));

        return true;
      }

      return false;
    }

    [HttpGet, Route("checkSignInState")]
    public async Task<UserLoginInfo> CheckSignInState()
    {
      var cookieAuth = await HttpContext.AuthenticateAsync("Cookies");

      // A failed or unauthenticated cookie yields an empty result, meaning neither signed in nor
      // pending a password change.
      if (cookieAuth == null || !cookieAuth.Succeeded || !(cookieAuth.Principal.Identity?.IsAuthenticated ?? false))
      {
        return new UserLoginInfo();
      }
      else if(cookieAuth.Principal.Claims.Any(x => x.Type == "chpass"))
      {
        // "chpass" is checked before "sub", so a pending password change is never reported as a
        // normal login.
        return new UserLoginInfo { DefaultPasswordChange=true, Name = cookieAuth.Principal.Identity.Name ?? string.Empty };
      }
      else if (cookieAuth.Principal.Claims.Any(x => x.Type == "sub"))
      {
        return new UserLoginInfo { IsLoggedIn = true, Name = cookieAuth.Principal.Identity.Name ?? string.Empty };
      }
      else
      {
        return new UserLoginInfo();
      }
    }

    [HttpPost, Route("ChangePassword")]
    public async Task<ChangePasswordResult> ChangePassword([FromBody] ChangePasswordPostModel model, CancellationToken cancellationToken)
    {
      // An empty new password is refused before the cookie is read.
      if (string.IsNullOrEmpty(model.NewPassword))
      {
        return new ChangePasswordResult() { ErrorText = "Neues Passwort kann nicht leer sein!" };
      }

      var cookieAuth = await HttpContext.AuthenticateAsync("Cookies");

      // Even a login pending a password change qualifies here, as long as its cookie carries a
      // "sub" claim.
      if (cookieAuth == null || !cookieAuth.Succeeded || !(cookieAuth.Principal.Identity?.IsAuthenticated ?? false)
        || !cookieAuth.Principal.Claims.Any(x => x.Type == "sub"))
      {
        return new ChangePasswordResult() { ErrorText = "Nutzer ist nicht angemeldet!" };
      }

      var sub = cookieAuth.Principal.Claims.FirstOrDefault(x => x.Type == "sub")?.Value;

      try
      {
        var split = ClaimsHelper.SplitSubject(cookieAuth.Principal);

        // The parts of the subject identify the user, database and server for the store;
        // exceptions from splitting or changing surface as their message.
        var result = await UserStore.ChangePassword(split.UserId, split.Db, split.Server, model.OldPassword, model.NewPassword);

        switch(result)
        {
          case UserStore.CredentialValidateResult.WrongPassword:
            {
              return new ChangePasswordResult() { ErrorText = "Falsches Passwort!" };
            }

          case UserStore.CredentialValidateResult.Success:
            {
              // Only a cookie with "chpass" is reissued; a normal login keeps its cookie
              // unchanged.
              if (cookieAuth.Principal.Claims.Any(x => x.Type == "chpass"))
              {
                // RemoveClaims copies every other claim of the request's User into a new identity
                // whose claims fill the reissued cookie.
                var newPrinciple = User.RemoveClaims("chpass");

                ClaimsIdentity principle = new ClaimsIdentity("Cookies", "name", "role");

                principle.AddClaims(newPrinciple.Claims);

                //create and sign in new principle
                await HttpContext.SignInAsync("Cookies", new ClaimsPrincipal(principle));
              }

              return new ChangePasswordResult() { Succeeded = true };
            }
        }
      }
      catch (Exception ex)
      {
        return new ChangePasswordResult() { ErrorText = ex.Message };
      }

      // Results other than Success and WrongPassword end here.
      return new ChangePasswordResult() { ErrorText = "Unerwarteter Fehler" };
    }
  }
}

/*
 * Exposes JSON endpoints for a FIDO2 sign-in, a sign-in state check and a password change, all
 * built on the "Cookies" authentication scheme. GetAssertionOptionsUser builds assertion options
 * from a user's registered devices and caches them for five minutes under a key made from the
 * challenge bytes. VerifyAssertion rebuilds that key from the client data, takes and removes the
 * cached entry, verifies the response with Fido2 and then signs the user in through SignInUser.
 * SignInUser writes the user's claims into the cookie, and CheckSignInState and ChangePassword
 * read them back. A "chpass" claim marks a session that must change its password, and
 * ChangePassword removes it after a successful change.
 */
using Fido2NetLib;
using Fido2NetLib.Objects;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using OpenIddict.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Telbezo.Identity.Model;
using Ixletor.Identity.Client.Models;
using Ixletor.Identity.Services;

namespace Ixletor.Identity.Controllers.Api13
{
	[Route("api13/[controller]")]
	[ApiController]
	public class UserController : ControllerBase
	{
		private UserStore userStore;
		private IFido2 Fido2;
		/// <summary>
		/// In-memory cache that carries pending assertion options from the options step to
		/// VerifyAssertion, keyed by challenge string.
		/// </summary>
		private IMemoryCache Memory;
		public UserController(UserStore userStore, IFido2 Fido2, IMemoryCache MemoryCache)
		{
			this.userStore = userStore;
			this.Fido2 = Fido2;
			this.Memory = MemoryCache;
		}

		[HttpPost("login")]
		[RequireAntiforgeryToken(true)]
		public async Task<IActionResult> Login([FromBody] LoginPostModel loginModel, CancellationToken cancellationToken)
		{
			return Ok("ok");
		}

		/// <summary>
		/// Returns null when the user is not found in the tenant, has no linked identity or has no
		/// FIDO2 devices; otherwise the allowed credentials hold one entry for each registered
		/// device.
		/// </summary>
		private async Task<AssertionOptions> GetAssertionOptionsUser(string tenant, int userId)
		{
			var user = await userStore.FindByUserId(userId, tenant);
			if (user == null || !user.TdIdentityId.HasValue)
			{
				return null;
			}

			var userIdentity = await userStore.GetTdIdentityUserWithFido2(user.TdIdentityId.Value);
			if (userIdentity == null || userIdentity.Fido2Devices.Count == 0)
			{
				return null;
			}

			// 3. Create options
			var authenticationTransports = new[] { AuthenticatorTransport.Usb, AuthenticatorTransport.Nfc };
			// Each stored credential is offered with USB and NFC transports, so the browser can
			// match any of the user's keys.
			var existingCredentials = new List<PublicKeyCredentialDescriptor>();
			foreach (var credential in userIdentity!.Fido2Devices!)
			{
				existingCredentials.Add(new PublicKeyCredentialDescriptor(PublicKeyCredentialType.PublicKey, credential.CredentialId, authenticationTransports));
			}

			var extensions = new AuthenticationExtensionsClientInputs() { UserVerificationMethod = true, Extensions = true };
			// UserVerification is Discouraged, so the authenticator is not asked to check a PIN or
			// biometric.
			var options = Fido2.GetAssertionOptions(new GetAssertionOptionsParams
			{
				AllowedCredentials = existingCredentials,
				UserVerification = UserVerificationRequirement.Discouraged
			});

			// 4. Temporarily store options, session/in-memory cache/redis/db
			var stringChallenge = new string(options.Challenge.Select(b => (char)b).ToArray());
			// The key turns each challenge byte into one char (byte 0x41 becomes 'A'), so the same
			// bytes read from the client data in VerifyAssertion give the same key.
			Memory.Set(stringChallenge, new AssertionStore()
			{
				Tenant = tenant,
				UserId = userId,
				assertionOptions = options
			}, TimeSpan.FromMinutes(5));

			// 5. Return options to client
			return options;
		}


		/// <summary>
		/// Cache entry that ties a challenge to the options it was issued with and to the tenant
		/// and user to sign in once the assertion checks out.
		/// </summary>
		class AssertionStore
		{
			public AssertionOptions assertionOptions { get; set; }
			public int UserId { get; set; }
			public string Tenant { get; set; } = string.Empty;
		}

		/// <summary>
		/// Verifcation der Assertion Response (zweiter Schritt beim Login mit Fido2)
		/// </summary>
		/// <param name="clientResponse"></param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		[HttpPost("assertion")]
		public async Task<LoginResult> VerifyAssertion([FromBody] AuthenticatorAssertionRawResponse clientResponse, CancellationToken cancellationToken)
		{
			// Any exception from parsing, lookup, verification or sign-in ends in the catch below
			// and yields one generic failure message.
			try
			{
				// 1. Finde die Informationen die man für das überprüfen der Assertion benötigt
				var authenticatorResponse = JsonSerializer.Deserialize<AuthenticatorResponse>(clientResponse.Response.ClientDataJson);
				// ClientDataJson carries the challenge the browser signed, and that challenge is
				// the only link back to the cached entry.
				if (authenticatorResponse == null)
				{
					return new LoginResult() { Success = false, ErrorMessage = "Authentication Response war ungültig!" };
				}

				var stringChallenge = new string(authenticatorResponse.Challenge.Select(b => (char)b).ToArray());
				// A missing entry means the challenge was never issued here, has expired after
				// five minutes or was already used.
				if (!Memory.TryGetValue<AssertionStore>(stringChallenge, out var options) == true || options == null)
				{
					return new LoginResult() { Success = false, ErrorMessage = "Challenge wurde nicht gefunden!" };
				}

				// The entry is removed before the device lookup and verification, so each
				// challenge can be used once even when the later checks fail.
				Memory.Remove(stringChallenge);

				// The device is found by the raw credential id that the client sent.
				var fido2Device = await userStore.GetFido2DeviceById(clientResponse.RawId);
				if (fido2Device == null)
				{
					return new LoginResult() { Success = false, ErrorMessage = "Fido2 Device konnte nicht gefunden werden!" };
				}

				// MakeAssertionAsync checks the signature against the stored public key, the
				// challenge in the original options and the stored signature counter.
				var res = await Fido2.MakeAssertionAsync(new MakeAssertionParams
				{
					AssertionResponse = clientResponse,
					OriginalOptions = options.assertionOptions,
					StoredPublicKey = fido2Device.PublicKey,
					StoredSignatureCounter = fido2Device.SignatureCounter,
					IsUserHandleOwnerOfCredentialIdCallback = UserHandleOwnerOfCredentialIdAsync
				}, cancellationToken);

				// Saving the new counter lets the next assertion be compared against the latest
				// value.
				await userStore.SetCounterOfFidoDevice(fido2Device, res.SignCount);
				var result = await SignInUser(options.UserId, options.Tenant);
				if (result)
				{
					return new LoginResult() { Success = true };
				}
			}
			catch (Exception)
			{
				return new LoginResult() { Success = false, ErrorMessage = "Fehler beim überprüfen der Assertion!" };
			}

			// Reached when SignInUser finds no claims for the cached user and tenant.
			return new LoginResult();
		}

		private static async Task<bool> UserHandleOwnerOfCredentialIdAsync(IsUserHandleOwnerOfCredentialIdParams args, CancellationToken cancellationToken)
		{
			return false;
		}

		/// <summary>
		/// Returns false without writing a cookie when the store yields null or no claims;
		/// changePassword adds the chpass claim that CheckSignInState and ChangePassword look for.
		/// </summary>
		private async Task<bool> SignInUser(int userId, string tenant, bool changePassword = false)
		{
			var claims = await userStore.GetIdentityClaims(userId, tenant);
			if (claims != null && claims.Length > 0)
			{
				if (changePassword)
				{
					claims = [.. claims, new Claim("chpass", "true")];
				}

				// Name and role claim types are set to the OpenIddict names, so Identity.Name
				// reads the name claim.
				var identity = new ClaimsIdentity("Cookies", OpenIddictConstants.Claims.Name, OpenIddictConstants.Claims.Role);
				identity.AddClaims(claims);
				// The authentication time is stored as Unix seconds formatted with invariant
				// culture, typed as a 64-bit integer.
				identity.AddClaim(new Claim(OpenIddictConstants.Claims.AuthenticationTime,
					DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(System.Globalization.CultureInfo.InvariantCulture),
					ClaimValueTypes.Integer64));

				await this.HttpContext.SignInAsync("Cookies", new ClaimsPrincipal(identity));
				return true;
			}

			return false;
		}

		[HttpGet("checkSignInState")]
		public async Task<UserLoginInfo> CheckSignInState()
		{
			var cookieAuth = await HttpContext.AuthenticateAsync("Cookies");
			if (cookieAuth != null
				&& cookieAuth.Succeeded
				&& cookieAuth.Principal.Identity?.IsAuthenticated == true)
			{
				// The chpass check comes first, so such a session reports DefaultPasswordChange
				// and not IsLoggedIn even when it also has a subject claim.
				if (cookieAuth.Principal.Claims.Any(x => x.Type == "chpass"))
				{
					return new UserLoginInfo()
					{
						DefaultPasswordChange = true,
						Name = cookieAuth.Principal.Identity.Name??string.Empty 
					};
				} 
				else if (cookieAuth.Principal.Claims.Any(x => x.Type == OpenIddictConstants.Claims.Subject))
				{
					return new UserLoginInfo()
					{
						IsLoggedIn = true,
						Name = cookieAuth.Principal.Identity.Name??string.Empty
					};
				}
			}

			// An unauthenticated request, or a session with neither chpass nor subject claims,
			// gets default info.
			return new UserLoginInfo();
		}

		[HttpPost("ChangePassword")]
		public async Task<ChangePasswordResult> ChangePassword([FromBody] ChangePasswordPostModel model, CancellationToken cancellationToken)
		{
			// Checked before authentication, so an empty new password never reaches the store.
			if (string.IsNullOrEmpty(model.NewPassword))
			{
				return new ChangePasswordResult() { ErrorText = "Neues Passwort kann nicht leer sein!" };
			}

			var cookieAuth = await HttpContext.AuthenticateAsync("Cookies");
			// Requires an authenticated cookie with a subject claim, because SplitSubject below
			// derives the user from the principal.
			if (cookieAuth == null || !cookieAuth.Succeeded || cookieAuth.Principal.Identity?.IsAuthenticated != true || !cookieAuth.Principal.Claims.Any(x => x.Type == OpenIddictConstants.Claims.Subject))
			{
				return new ChangePasswordResult() { ErrorText = "Nutzer ist nicht angemeldet!" };
			}

			var subject = cookieAuth.Principal.Claims.FirstOrDefault(x => x.Type == OpenIddictConstants.Claims.Subject)?.Value;
			try
			{
				var splitted = ClaimsHelper.SplitSubject(cookieAuth.Principal);
				var res = await userStore.ChangePassword(splitted.Item1, splitted.Item3, splitted.Item2, model.OldPassword, model.NewPassword);
				switch (res)
				{
					case UserStore.CredentialValidateResult.Success:
						if (cookieAuth.Principal.Claims.Any(x => x.Type == "chpass"))
						{
							// The chpass claim is removed and the cookie reissued, so
							// CheckSignInState then reports IsLoggedIn; sessions without the claim
							// keep their cookie unchanged.
							var claims = User.RemoveClaims("chpass");
							var identity = new ClaimsIdentity("Cookies", OpenIddictConstants.Claims.Name, OpenIddictConstants.Claims.Role);
							identity.AddClaims(claims.Claims);
							await HttpContext.SignInAsync("Cookies", new ClaimsPrincipal(identity));
						}

						return new ChangePasswordResult() { Succeeded = true };
					case UserStore.CredentialValidateResult.WrongPassword:
						return new ChangePasswordResult() { ErrorText = "Falsches Passwort!" };
				}
			}
			catch (Exception ex)
			{
				// The store's exception message is passed back to the client as the error text.
				return new ChangePasswordResult() { ErrorText = ex.Message };
			}

			// Any result other than Success or WrongPassword falls through the switch to this
			// generic error.
			return new ChangePasswordResult() { ErrorText = "Unerwarteter Fehler" };
		}
	}
}

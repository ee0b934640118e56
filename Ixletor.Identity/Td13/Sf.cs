/*
 * Runs the second-factor step of a login at /td13/sf, offering an OTP form and a hardware-token
 * form. On a GET, OnParametersSetAsync reads a serialized second-factor requirement from the
 * session key "Result", saves its SubjectId under "SubjectId", decides which forms to show and
 * gets token assertion options from LoginManager, which BuildRenderTree places in hidden elements.
 * On the POST, the submitted form's handler, LoginOtp or LoginFido2, takes the SubjectId through
 * GetSubjectId, which also empties the session. Each handler then redirects to a same-origin
 * return URL on success or cancel, or to /error with a session message.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Fido2NetLib;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Telbezo.Identity.Login;

namespace Ixletor.Identity.Td13
{
    [Route("/td13/sf")]
    public class Sf : ComponentBase
    {
        [Inject]
        private NavigationManager navigationManager { get; set; } = default!;

        [Inject]
        private ILogger<Sf> logger { get; set; } = default!;

        [Inject]
        private IHttpContextAccessor httpContextAccessor { get; set; } = default!;

        [Inject]
        private LoginManager loginManager { get; set; } = default!;

        /// <summary>
        /// Read from the "client_id" query value, passed to LoginManager and written back into each
        /// form as a hidden field.
        /// </summary>
        [SupplyParameterFromQuery(Name = "client_id")]
        public string ClientId { get; set; } = string.Empty;

        [SupplyParameterFromQuery]
        public string ReturnUrl { get; set; } = string.Empty;

        /// <summary>
        /// Filled from the posted form, where the field named "Data.Answer" sets Answer; it stays
        /// empty on a GET.
        /// </summary>
        [SupplyParameterFromForm]
        public LoginFormData Data { get; set; } = new LoginFormData();

        public bool HasOTP { get; set; }
        public bool HasFido2 { get; set; }

        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Base64 of the UTF-8 option strings from LoginManager, empty when there are none; a
        /// non-empty value makes its start button and hidden element render.
        /// </summary>
        public string AssertionOptionsU2f { get; set; } = string.Empty;
        public string AssertionOptionsFido2 { get; set; } = string.Empty;

        /// <summary>
        /// Handles the token form: the Answer is "cancelled" or the Base64 of a UTF-8 JSON
        /// assertion, which is decoded, deserialized and checked by LoginManager for the stored
        /// subject.
        /// </summary>
        async Task LoginFido2()
        {
            // Hole die SubjectId aus der Session
            int subjectId = GetSubjectId();
            // Zero means the session held no SubjectId; GetSubjectId has already redirected, so
            // nothing more is done here.
            if (subjectId == 0)
            {
                return;
            }

            if (!string.IsNullOrEmpty(Data.Answer))
            {
                // "cancelled" is a sentinel value, not an assertion, and leads back to the return
                // URL without a login attempt.
                if (Data.Answer == "cancelled")
                {
                    logger.LogInformation("Abbruch");
                    navigationManager.NavigateTo(GetLocalReturnUrl());
                    return;
                }

                logger.LogDebug("FidoResponse {info}", Data.Answer);

                string json = Encoding.UTF8.GetString(Convert.FromBase64String(Data.Answer));
                logger.LogDebug("json: {json}", json);

                AuthenticatorAssertionRawResponse response = JsonSerializer.Deserialize<AuthenticatorAssertionRawResponse>(json);

                LoginResult result = await loginManager.FidoAuthenticateUser(httpContextAccessor.HttpContext, ClientId, subjectId, response);

                // Login successful
                if (result is SucceededLoginResult)
                {
                    logger.LogInformation("success");
                    navigationManager.NavigateTo(GetLocalReturnUrl());
                }

                else if (result is FailedLoginResult failed)
                {
                    httpContextAccessor.HttpContext?.Session.SetString("message", failed.Message);

                    // Only the path part is swapped, case-insensitively, so the query string
                    // carries over, e.g. ".../td13/sf?client_id=a" becomes
                    // ".../error?client_id=a".
                    navigationManager.NavigateTo(navigationManager.Uri.Replace("/td13/sf", "/error", StringComparison.InvariantCultureIgnoreCase));
                }

                else
                {
                    httpContextAccessor.HttpContext?.Session.SetString("message", "Unbekannter Fehler bei der Anmeldung mit Token.");
                    navigationManager.NavigateTo(navigationManager.Uri.Replace("/td13/sf", "/error", StringComparison.InvariantCultureIgnoreCase));
                }
            }
        }


        /// <summary>
        /// Takes the SubjectId saved during the GET and returns it, or returns 0 after redirecting
        /// to the return URL when the session no longer has it.
        /// </summary>
        private int GetSubjectId()
        {
            logger.LogInformation("SfResponse");

            int? subjectId = httpContextAccessor.HttpContext?.Session.GetInt32("SubjectId");

            // Clearing removes every session key, including "Result" and "SubjectId", so a
            // repeated POST finds no subject; the "message" keys set afterwards by the handlers
            // stay.
            httpContextAccessor.HttpContext?.Session.Clear();

            logger.LogInformation("SfResponse: {subjectId}, {returnUrl}", subjectId, ReturnUrl);

            // Session timed out
            if (!subjectId.HasValue)
            {
                logger.LogError("SubjectId is not defined.");

                // RedirectUri setzen.
                navigationManager.NavigateTo(GetLocalReturnUrl());

                return 0;
            }

            return subjectId.Value;
        }

        private string GetLocalReturnUrl()
        {
            Uri baseUri = new Uri(navigationManager.BaseUri);

            // A relative or empty ReturnUrl resolves under the base URI, so an empty value yields
            // the base itself.
            if (Uri.TryCreate(baseUri, ReturnUrl ?? string.Empty, out Uri? target)
                && Uri.Compare(target, baseUri, UriComponents.SchemeAndServer, UriFormat.UriEscaped, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return target.AbsoluteUri;
            }

            return navigationManager.BaseUri;
        }

        /// <summary>
        /// Handles the OTP form: an empty answer goes to the error page, "cancelled" back to the
        /// return URL, any other text is checked by LoginManager for the stored subject.
        /// </summary>
        async Task LoginOtp()
        {
            // Hole die SubjectId aus der Session
            int subjectId = GetSubjectId();
            if (subjectId == 0)
            {
                return;
            }

            if (string.IsNullOrEmpty(Data.Answer))
            {
                httpContextAccessor.HttpContext?.Session.SetString("message", "Es wurde kein Wert angegeben!");
                navigationManager.NavigateTo(navigationManager.Uri.Replace("/td13/sf", "/error", StringComparison.InvariantCultureIgnoreCase));

            }
            else if (Data.Answer == "cancelled")
            {
                logger.LogInformation("Abbruch");
                navigationManager.NavigateTo(GetLocalReturnUrl());
            }
            else
            {
                LoginResult result = await loginManager.OtpAuthenticateUser(httpContextAccessor.HttpContext, ClientId, subjectId, Data.Answer);

                // Login successful
                if (result is SucceededLoginResult)
                {
                    navigationManager.NavigateTo(GetLocalReturnUrl());
                }

                else if (result is FailedLoginResult failed)
                {
                    httpContextAccessor.HttpContext?.Session.SetString("message", failed.Message);

                    navigationManager.NavigateTo(navigationManager.Uri.Replace("/td13/sf", "/error", StringComparison.InvariantCultureIgnoreCase));
                }

                // Unbekannter Fehler
                else
                {
                    httpContextAccessor.HttpContext?.Session.SetString("message", "Unbekannter Fehler bei der Anmeldung mit Token.");
                    navigationManager.NavigateTo(navigationManager.Uri.Replace("/td13/sf", "/error", StringComparison.InvariantCultureIgnoreCase));
                }
            }
        }


        /// <summary>
        /// Prepares the page before each render; with no HttpContext nothing is set up and neither
        /// form renders.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            HttpContext? httpContext = httpContextAccessor.HttpContext;

            if (httpContext == null)
            {
                return;
            }

            // Beim Speichern ist POST gesetzt.
            // Hier ist der Wert nicht auswertbar.
            if (httpContext.Request.Method.Equals("post", StringComparison.InvariantCultureIgnoreCase))
            {
                // Both forms are rendered on a POST so the posted form's FormName can be matched
                // to its EditForm and its handler runs.
                HasOTP = true;
                HasFido2 = true;

                return;
            }

            // RequiresSecondFactorLoginResult

            string? result = httpContext?.Session.GetString("Result");

            // Without a stored result neither flag is set and only the cancel button shows.
            if (!string.IsNullOrEmpty(result))
            {
                RequiresSecondFactorLoginResult? requiresSecondFactor = JsonSerializer.Deserialize<RequiresSecondFactorLoginResult>(result);

                if (requiresSecondFactor != null)
                {
                    // SubjectId in Session sichern

                    httpContext?.Session.SetInt32("SubjectId", requiresSecondFactor.SubjectId);

                    // OTP and YubiKey entries share the text form; FIDO2 and U2F entries share the
                    // token section.
                    HasOTP = requiresSecondFactor.Otps.Length != 0 || requiresSecondFactor.YubiKeys.Length != 0;
                    HasFido2 = requiresSecondFactor.Fido2s.Length != 0 || requiresSecondFactor.U2fs.Length != 0;

                    // Options are only requested when no answer was posted with this request.
                    if (string.IsNullOrEmpty(Data.Answer))
                    {
                        (string u2fOptions, string fido2Options) = loginManager.StartFidoAuthentication(requiresSecondFactor);

                        // A null option string becomes empty, so BuildRenderTree skips that start
                        // button.
                        AssertionOptionsU2f = u2fOptions != null ? Convert.ToBase64String(Encoding.UTF8.GetBytes(u2fOptions)) : string.Empty;
                        AssertionOptionsFido2 = fido2Options != null ? Convert.ToBase64String(Encoding.UTF8.GetBytes(fido2Options)) : string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the page with fixed sequence numbers; each helper call opens its own region, so
        /// the numbers inside the helpers restart at 0 without clashing with these.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Second Factor")));
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "bg-white h-screen");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex flex-col justify-center items-center h-full");

            // Empty error and info boxes, hidden at first, for the page script to fill.
            builder.AddMarkupContent(6, "<div id=\"error\" class=\"alert alert-danger hidden \"></div>\n\n        <div id=\"info\" class=\"alert alert-info hidden \"></div>");

            if (HasOTP)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "border-2 border-secondary p-5 rounded");
                // The visible OTP form posts under the name "OtpForm"; its text input fills
                // Data.Answer.
                BuildForm(builder, 9, "OTPResponse", "OtpForm", LoginOtp, false,
                    "<label class=\"block\"><span class=\"text-gray-700\">OTP:</span>\n                        <input id=\"otp\" name=\"Data.Answer\" type=\"text\" placeholder=\"otp\" title=\"otp\" class=\"form-input block w-full\" autofocus></label>");
                builder.CloseElement();
            }

            if (HasFido2)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "id", "start");

                if (!string.IsNullOrEmpty(AssertionOptionsU2f))
                {
                    BuildAssertionOptions(builder, 12,
                        "<button id=\"startUtf\" class=\"btn btn-primary  mt-2\">Anmeldung mit U2F-Token starten</button>",
                        "assertionOptionsU2f", AssertionOptionsU2f);
                }

                if (!string.IsNullOrEmpty(AssertionOptionsFido2))
                {
                    BuildAssertionOptions(builder, 13,
                        "<button id=\"startFido2\" class=\"btn btn-primary  mt-2\">Anmeldung mit Token starten</button>",
                        "assertionOptionsFido2", AssertionOptionsFido2);
                }

                // The token form is hidden and its only answer field is a hidden input, so the
                // answer has to be set into "FidoResponse" and the form submitted from the page.
                BuildForm(builder, 14, "SignResponse", "FidoForm", LoginFido2, true,
                    "<input name=\"Data.Answer\" id=\"FidoResponse\" type=\"hidden\">");

                builder.CloseElement();
            }

            // A plain button, not part of either form.
            builder.AddMarkupContent(15, "<button id=\"cancel\" class=\"btn btn-secondary mt-2\">Anmeldung abbrechen</button>");

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(16, "\n\n<script src=\"td13/Sf.razor.js\"></script>");
        }

        /// <summary>
        /// Emits an EditForm that posts back to the current URL with Data as model, so its
        /// "Data.Answer" field binds on the POST and the given handler runs when FormName matches.
        /// </summary>
        private void BuildForm(RenderTreeBuilder builder, int sequence, string id, string formName, Func<Task> onSubmit, bool hidden, string answerMarkup)
        {
            builder.OpenRegion(sequence);

            builder.OpenComponent<EditForm>(0);
            builder.AddComponentParameter(1, "id", id);
            builder.AddComponentParameter(2, "method", "post");
            builder.AddComponentParameter(3, nameof(EditForm.Model), Data);
            builder.AddComponentParameter(4, nameof(EditForm.OnSubmit), EventCallback.Factory.Create<EditContext>(this, onSubmit));
            builder.AddComponentParameter(5, nameof(EditForm.FormName), formName);

            // Adds a "hidden" attribute to the rendered form element; only the token form uses it.
            if (hidden)
            {
                builder.AddComponentParameter(6, "hidden", true);
            }

            // Each form carries the current ReturnUrl and ClientId as hidden fields ahead of the
            // caller's answer markup.
            builder.AddComponentParameter(7, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenElement(0, "input");
                form.AddAttribute(1, "name", "ReturnUrl");
                form.AddAttribute(2, "value", ReturnUrl);
                form.AddAttribute(3, "type", "hidden");
                form.CloseElement();

                form.OpenElement(4, "input");
                form.AddAttribute(5, "name", "ClientId");
                form.AddAttribute(6, "value", ClientId);
                form.AddAttribute(7, "type", "hidden");
                form.CloseElement();

                form.AddMarkupContent(8, answerMarkup);
            }));
            builder.CloseComponent();

            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a start button plus a hidden paragraph whose id names the option set and whose
        /// text is the Base64 options.
        /// </summary>
        private static void BuildAssertionOptions(RenderTreeBuilder builder, int sequence, string buttonMarkup, string id, string options)
        {
            builder.OpenRegion(sequence);

            builder.AddMarkupContent(0, buttonMarkup);

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "hidden");

            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "id", id);
            builder.AddContent(5, options);
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Form model holding the one posted value, the OTP, the token answer or "cancelled".
        /// </summary>
        public record LoginFormData
        {
            public string Answer { get; set; } = string.Empty;
        }
    }
}

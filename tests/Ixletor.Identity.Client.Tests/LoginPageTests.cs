/*
 * bUnit tests that render the Login and ChangePassword pages against a fake HTTP handler instead
 * of a server. The constructor registers the services the pages inject and gives them an
 * HttpClient whose handler is Api. Api records every request that has a body into the shared posts
 * list and answers with fixed JSON chosen by path: tenants A and B, with accounts Anna and Bert.
 * Each test clicks or submits in the rendered markup, then checks the DOM, the recorded posts or
 * the navigation URI.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Blazored.LocalStorage;
using Bunit;
using Bunit.TestDoubles;
using Fido2.BlazorWebAssembly;
using Ixletor.Identity.Client.Pages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components;

namespace Ixletor.Identity.Client.Tests;

public class LoginPageTests : BunitContext, IAsyncLifetime
{
    // the posted requests as "path body"; the fake API answers each path with its JSON
    readonly List<string> posts = [];

    public LoginPageTests()
    {
        // Loose mode answers any JS interop call with a default value, so the pages' browser calls
        // need no setup and do not fail the tests.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddFluentUIComponents();
        Services.AddWebAuthn();
        Services.AddBlazoredLocalStorage();
        // With this base address, relative page calls such as api45/Tenant reach Api as
        // /api45/Tenant, the paths its switch matches.
        Services.AddSingleton(new HttpClient(new Api(posts)) { BaseAddress = new Uri("http://localhost/") });
    }

    [Fact]
    public void Switching_tenant_drops_the_chosen_account()
    {
        var cut = Render<Login>();
        // The first account of tenant A is Anna; choosing it is what enables the login button.
        cut.Find("#logins fluent-option").Click();
        Assert.False(cut.Find("#loginbtn").HasAttribute("disabled"));

        // Index 1 of the tenant select is B; its accounts come from a second async request, so the
        // test waits for the list to show Bert.
        cut.FindAll("fluent-select fluent-option")[1].Click();
        cut.WaitForAssertion(() => Assert.Equal("Bert", cut.Find("#logins fluent-option").TextContent));
        Assert.True(cut.Find("#loginbtn").HasAttribute("disabled"));
    }

    [Fact]
    public void Clicking_the_submit_button_posts_the_login_once()
    {
        var cut = Render<Login>();
        cut.Find("#logins fluent-option").Click();
        cut.Find("#loginbtn").Click();
        cut.Find("#Password").Change("geheim");

        // the browser runs the button's click and then, for a submit button, submits its form
        var (form, button) = (cut.Find("#loginform"), cut.Find("#submitPassword"));
        button.Click();
        if (button.GetAttribute("type") == "submit") form.Submit();

        // Exactly one post is expected, although both the click and the form submit fired: userId
        // 1 is Anna, tenant A, and returnUrl is empty because the page URL has none.
        Assert.Equal(["/api45/user/login {\"userId\":1,\"password\":\"geheim\",\"returnUrl\":\"\",\"tenant\":\"A\"}"], posts);
    }

    [Theory]
    [InlineData("https://other.example/", "http://localhost/wasm/ChangePassword?ReturnUrl=https://other.example/")]
    [InlineData("/i/connect/authorize?client_id=c", "http://localhost/i/connect/authorize?client_id=c")]
    public void Password_change_returns_only_to_this_origin(string returnUrl, string last)
    {
        var nav = Services.GetRequiredService<BunitNavigationManager>();
        nav.NavigateTo("wasm/ChangePassword?ReturnUrl=" + returnUrl);
        // The ReturnUrl query set just before rendering is the one the page reads; Api answers the
        // change post with succeeded = true from its default branch.
        var cut = Render<ChangePassword>();
        for (var i = 0; i < 3; i++)
            cut.FindAll("input[type=password]")[i].Change("neu");
        cut.Find("form").Submit();

        Assert.Single(posts);
        // The external URL is not followed and navigation stays on the change page with its query,
        // while the same-origin path is followed as given.
        Assert.Equal(last, nav.Uri);
    }

    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;
    /// <summary>
    /// xUnit calls this after each test, so the bUnit context is disposed asynchronously.
    /// </summary>
    Task IAsyncLifetime.DisposeAsync() => DisposeAsync().AsTask();

    class Api(List<string> posts) : HttpMessageHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage r, CancellationToken c)
        {
            var path = r.RequestUri!.AbsolutePath;
            // Only requests with content are recorded, so the GETs for tenants and accounts never
            // show up in posts.
            if (r.Content != null) posts.Add($"{path} {await r.Content.ReadAsStringAsync(c)}");
            object body = path switch {
                "/api45/Tenant" => new[] { "A", "B" },
                "/api45/Tenant/A" => new[] { new { id = 1, name = "Anna" } },
                "/api45/Tenant/B" => new[] { new { id = 2, name = "Bert" } },
                "/api45/user/login" => new { success = false, wrongPassword = true },
                "/api45/user/checkSignInState" => new { isLoggedIn = true, name = "Anna" },
                _ => new { succeeded = true },
            };
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json") };
        }
    }
}

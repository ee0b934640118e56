/*
 * Loads one tenant's logins and renders them as a multi-select list box that uses htmx. During
 * initialization, the tenant's connection string comes from the injected provider, and
 * LoginsProvider.GetEntries("*") is called to fill Logins, mapping each Id as text to its Name.
 * BuildRenderTree reads that dictionary afterwards. If the tenant is empty, no connection string
 * is found, or loading throws, Logins stays empty and no markup is rendered.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Ixletor.Db.Services;
using Ixletor.Identity.Services;

namespace Ixletor.Identity.Bravizo;

public class LoginsComponent: ComponentBase
{
    Dictionary<string, string> Logins{ get; set; } = new ();

	[Parameter]
    public string Tenant { get; set; } = string.Empty;

    [Inject]
    ConnectionStringProvider? csProvider { get; set; }

    [Inject]
	ILogger<LoginsComponent>? logger { get; set; }

	protected override async Task OnInitializedAsync()
	{
        if (!string.IsNullOrEmpty(this.Tenant))
        {
            var cs = csProvider?.ForTenant(this.Tenant);
            if (!string.IsNullOrEmpty(cs))
            {
                    LoginsProvider provider = new LoginsProvider(cs); 
                    try
                    {
                        var logins = await provider.GetEntries("*");
						// ToDictionary throws if two entries share an Id; the catch below handles
						// that, so Logins stays empty.
						Logins = logins.ToDictionary(x => x.Id.ToString(), x => x.Name);
                    }
                    catch (Exception ex)
                    {
                        // The method name serves as the log message, and the error is not
                        // rethrown, so rendering continues with no list.
                        logger?.LogError(ex, nameof(OnInitializedAsync));
                    }
            }
        }
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        if (Logins.Count > 0)
        {
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "id", "userId");
            builder.AddAttribute(2, "name", "userId");
            builder.AddAttribute(3, "multiple");
            builder.AddAttribute(4, "autofocus");
            builder.AddAttribute(5, "class", "w-full select select-bordered h-fit");
            // The row count covers the blank option plus every login, capped at 15 rows: 3 logins
            // give 4 rows, 20 logins give 15.
            builder.AddAttribute(6, "size", Math.Min(15, Logins.Count + 1));
            builder.AddAttribute(7, "hx-on:keydown", "OnListBoxKey(this, event)");

            // prevent selection of the first item on the listbox
            builder.OpenElement(8, "option");
            builder.AddAttribute(9, "selected");
            builder.CloseElement();

            foreach (var login in Logins)
            {
                builder.OpenElement(10, "option");
                builder.AddAttribute(11, "hx-on:dblclick", "ShowEnterPassword()");
                builder.AddAttribute(12, "class", "p-1 text-lg");
                builder.AddAttribute(13, "value", login.Key);
                builder.AddContent(14, login.Value);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}

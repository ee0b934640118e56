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
						Logins = logins.ToDictionary(x => x.Id.ToString(), x => x.Name);
                    }
                    catch (Exception ex)
                    {
                        logger?.LogError(ex, nameof(OnInitializedAsync));
                    }
            }
        }
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (Logins.Count > 0)
        {
            __builder.OpenElement(0, "select");
            __builder.AddAttribute(1, "id", "userId");
            __builder.AddAttribute(2, "name", "userId");
            __builder.AddAttribute(3, "multiple");
            __builder.AddAttribute(4, "autofocus");
            __builder.AddAttribute(5, "class", "w-full select select-bordered h-fit");
            __builder.AddAttribute(6, "size", Math.Min(15, Logins.Count + 1));
            __builder.AddAttribute(7, "hx-on:keydown", "OnListBoxKey(this, event)");

            // prevent selection of the first item on the listbox
            __builder.OpenElement(8, "option");
            __builder.AddAttribute(9, "selected");
            __builder.CloseElement();

            foreach (var login in Logins)
            {
                __builder.OpenElement(10, "option");
                __builder.AddAttribute(11, "hx-on:dblclick", "ShowEnterPassword()");
                __builder.AddAttribute(12, "class", "p-1 text-lg");
                __builder.AddAttribute(13, "value", login.Key);
                __builder.AddContent(14, login.Value);
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }
    }
}

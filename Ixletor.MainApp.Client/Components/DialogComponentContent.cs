/*
 * Dialog content for a component type T. Once the rendered instance is stored as Content,
 * Configuration is applied to it.
 */
using Microsoft.AspNetCore.Components;

namespace Ixletor.MainApp.Client.Components;

public class DialogComponentContent<T> : DialogContent where T : ComponentBase
{
    public new T Content => (T)base.Content;
    public Action<T> Configuration { get; init; }

    protected override void AfterSetContent()
    {
        Configuration?.Invoke(Content);
    }
}

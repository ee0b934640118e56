/*
 * A positional record bundling an id, a name and an IsHighlighted flag.
 */
using Microsoft.AspNetCore.Components;

namespace Ixletor.MainApp.Client.Services
{
    public record ApplicationNavigationItem(int Id, string Name, bool IsHighlighted);
}

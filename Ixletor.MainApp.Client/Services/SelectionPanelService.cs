/*
 * Holds the show or hide state of the selection panel and tells subscribers through OnChange when
 * it changes. Toggle always raises the event, while Close raises it only when the panel was open,
 * so repeated Close calls stay quiet.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using System.Diagnostics.CodeAnalysis;

namespace Ixletor.MainApp.Client.Services;

public class SelectionPanelService : ISelectionPanelService
{
    public bool ShowAuswahl { get; private set; } = false;

    public event Action? OnChange;

    public void Toggle()
    {
        ShowAuswahl = !ShowAuswahl;
        OnChange?.Invoke();
    }

    public void Close()
    {
        if (ShowAuswahl)
        {
            ShowAuswahl = false;
            OnChange?.Invoke();
        }
    }
}

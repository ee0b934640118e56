/*
 * Contracts for the client's services: navigation state and actions, navigation item resolution,
 * message exchange with the main and dialog frames, error toasts, and the selection panel's
 * visibility.
 */
using System.Collections.ObjectModel;
using Ixletor.MainApp.Client.Components;
using Ixletor.Shared.Models;

namespace Ixletor.MainApp.Client.Services;

public interface IApplicationNavigationFacade
{
    Task Initialize();
    string CurrentArea { get; }
    string[] Areas { get; }
    string[] Features { get; }
    /// <summary>
    /// Selection values are plain objects that consumers pattern-match, for example to an int id.
    /// </summary>
    ReadOnlyDictionary<SelectionType, object> CurrentSelections { get; }
    ApplicationNavigationItem[] Items { get; }
    string FrontendUri { get; }
    void ApplySelection(params KeyValuePair<SelectionType, object>[] selection);
    bool TryToApplyView(string area, string itemName, params KeyValuePair<SelectionType, object>[] selection);
    void ApplyArea(string area);
    void ApplyItem(int? id);
}

public interface INavigationItemsProvider
{
    Task<NavigationItem[]> Resolve();
}

public interface IMessageService
{
    event EventHandler<object>? OnMessageReceivedFromMainIFrame;
    /// <summary>
    /// Dialog-frame messages carry the dialog they came from as the second argument.
    /// </summary>
    event Action<object, DialogManagerDialog>? OnMessageReceivedFromDialogIFrame;
    Task SendMessageToMainIFrame(object data);
    Task SendMessageToDialogIFrame(DialogManagerDialog dialog, object data);
}

public interface IToastService
{
    void ShowError(string message);
}

public interface ISelectionPanelService
{
    bool ShowAuswahl { get; }
    event Action? OnChange;
    void Toggle();
    void Close();
}

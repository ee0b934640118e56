/*
 * Records exchanged between the shell and its framed pages. They open text or URL dialogs, close a
 * dialog with a result, show address selection, announce changed address or client selections,
 * return data, switch to an address, drop one entry from a selection and navigate.
 */
using Ixletor.Shared.Models;

namespace Ixletor.Shared.Messages;

// messages between the shell and its framed pages (sent as { type: <record name>, data: <record> })
public record ShowTextDialogMsg(string Text, DialogResult ResultOptions, Guid? DialogId = null, string? Width = null, string? Height = null);

public record ShowUrlDialogMsg(string DialogUrl, DialogResult ResultOptions, Guid? DialogId = null, string? DialogWidth = null, string? DialogHeight = null, bool DialogNoPadding = false);

public record DialogCloseSelfMsg(DialogResult Result);

public record DialogResultMsg(Guid DialogId, DialogResult Result);

public record ShowAddrSelectMsg(bool Show);

/// <summary>
/// Arrays, so a single message can carry several selected ids.
/// </summary>
public record SelectedAddrChangedMsg(int[] AddressIds);

public record SelectedSeniorChangedMsg(int[] SeniorIds);

public record ReturnDataMsg(Guid Id, string Type, string? Data = null);

public record ChangeToAddressMsg(int AddressId);

public record RemoveEntryFromSelectionMsg(SelectionType Type, int EntryId);

public record NavToMsg(string Url);

/*
 * Keeps the loaded lists of seniors, addresses and Pfleger entries, their filters, and the
 * multi-selected seniors and addresses. The current single selection is not stored here: it is
 * read from and written to the navigation facade's CurrentSelections. The load methods fetch ids,
 * then names, then a second column from ApiService, and report failures as error toasts. Messages
 * from the main iframe replace the address selection, answer requests for selected ids, show the
 * address picker, navigate, or drop entries. Notify methods send selections back when the matching
 * feature flag is on. Create and delete methods call the API, patch the local list and then change
 * the view or the selection.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using OneOf;
using OneOf.Types;
using Ixletor.MainApp.Client.Components;
using Ixletor.MainApp.Client.Models;
using Ixletor.Shared.Models;
using Ixletor.Shared.Messages;

namespace Ixletor.MainApp.Client.Services;

public class SelectionListService {
  private readonly IApplicationNavigationFacade _navigationFacade;
  private readonly ApiService _apiService;
  private readonly IMessageService _messageService;
  private readonly IToastService _toastService;
  private readonly IDialogManager _dialogService;
  /// <summary>
  /// Raised with the requested visibility when the main iframe sends ShowAddrSelectMsg.
  /// </summary>
  public EventHandler<bool>? OnAddrSelectShow;
  /// <summary>
  /// Raised after SelectedAddresses is rebuilt from an iframe message or after an address entry is
  /// removed.
  /// </summary>
  public EventHandler? OnAddrSelectedIdsChanged;
  /// <summary>
  /// Multi-selection lists, separate from the single current selection that SelectedSenior and
  /// SelectedAddress resolve through the facade.
  /// </summary>
  public List<ListEntry> SelectedSeniors { get; private set; } = new();
  public List<ListEntry> SelectedAddresses { get; private set; } = new();
  /// <summary>
  /// The load methods assign new list instances here, so a reference a caller keeps from before a
  /// reload no longer reflects the service.
  /// </summary>
  public List<ListEntry> SeniorListEntries { get; private set; } = new();
  public List<ListEntry> AddressListEntries { get; private set; } = new();
  public List<ListEntry> PflegerListEntries { get; private set; } = new();
  public SeniorFilters SeniorFilters { get; private set; } = new();
  public AddressFilters AddressFilters { get; private set; } = new();

  public SelectionListService(IApplicationNavigationFacade navigationFacade,
      ApiService apiService, IMessageService messageService,
      IToastService toastService, IDialogManager dialogService) {
    _navigationFacade = navigationFacade;
    _apiService = apiService;
    _messageService = messageService;
    _toastService = toastService;
    _dialogService = dialogService;
    // This subscription drives every iframe-triggered change handled below.
    _messageService.OnMessageReceivedFromMainIFrame +=
        MessageServiceOnOnMessageReceivedFromMainIFrame;
  }

  private void MessageServiceOnOnMessageReceivedFromMainIFrame(object? sender,
      object e) {
    switch (e) {
      // Only ids already present in AddressListEntries end up in SelectedAddresses, but the first
      // id always becomes the current address, and an empty message applies 0. Example: ids [7, 3]
      // with only 3 loaded gives SelectedAddresses [3] and current id 7, for which SelectedAddress
      // returns null.
      case SelectedAddrChangedMsg msg: {
          SelectedAddresses.Clear();
          SelectedAddresses.AddRange(AddressListEntries.Where(x =>
              msg.AddressIds.Contains(x.Id)).ToList());
          OnAddrSelectedIdsChanged?.Invoke(this, EventArgs.Empty);
          SetAddress(msg.AddressIds.FirstOrDefault());
          break;
        }
      // The request name arrives in Type. The reply reuses msg.Id so the sender can match it, and
      // carries the ids as JSON together with the array's runtime type name. Unknown Type values
      // get no reply.
      case ReturnDataMsg msg: {
          switch (msg.Type) {
            case "GetSelectedSeniorsMsg": {
                var ids = SelectedSeniors.Select(x => x.Id).ToArray();
                var returnMsg = new ReturnDataMsg(msg.Id, ids.GetType().Name,
                    JsonSerializer.Serialize(ids));
                _messageService.SendMessageToMainIFrame(returnMsg);
                break;
              }
            case "GetSelectedAddressesMsg": {
                var ids = SelectedAddresses.Select(x => x.Id).ToArray();
                var returnMsg = new ReturnDataMsg(msg.Id, ids.GetType().Name,
                    JsonSerializer.Serialize(ids));
                _messageService.SendMessageToMainIFrame(returnMsg);
                break;
              }
          }

          break;
        }
      case ShowAddrSelectMsg msg:
        OnAddrSelectShow?.Invoke(this, msg.Show);
        break;
      // Opens the address view with the given address preselected.
      case ChangeToAddressMsg msg: {
          _navigationFacade.TryToApplyView("Adresse", "Name",
              [new KeyValuePair<SelectionType, object>(SelectionType.AddressId,
                  msg.AddressId)]);
          break;
        }
      case RemoveEntryFromSelectionMsg msg: {
          switch (msg.Type) {
            case SelectionType.SeniorId:
              SelectedSeniors.RemoveAll(x => x.Id == msg.EntryId);

              // SelectedSenior looks its id up in SeniorListEntries, so this check must run before
              // the entry is removed from that list; in the other order it would return null and
              // the selection would stay.
              if (SelectedSenior?.Id == msg.EntryId) {
                SetSeniorEntry(null);
              }
              SeniorListEntries.RemoveAll(x => x.Id == msg.EntryId);

              break;
            case SelectionType.AddressId:
              SelectedAddresses.RemoveAll(x => x.Id == msg.EntryId);

              if (SelectedAddress?.Id == msg.EntryId) {
                SetAddressEntry(null);
              }
              AddressListEntries.RemoveAll(x => x.Id == msg.EntryId);
              // Only the address branch raises a change event.
              OnAddrSelectedIdsChanged?.Invoke(this, EventArgs.Empty);

              break;
          }

          break;
        }
    }
  }

  /// <summary>
  /// Returns null when no senior id is selected, when the stored value is not an int, or when the
  /// id is not in the loaded list.
  /// </summary>
  public ListEntry? SelectedSenior {
    get {
      if (_navigationFacade.CurrentSelections.TryGetValue(
        SelectionType.SeniorId,
        out object? idEntry))
        if (idEntry is int idInt)
          return SeniorListEntries.FirstOrDefault(x => x.Id == idInt);

      return null;
    }
  }

  /// <summary>
  /// Same lookup as SelectedSenior, for addresses.
  /// </summary>
  public ListEntry? SelectedAddress {
    get {
      if (_navigationFacade.CurrentSelections.TryGetValue(
        SelectionType.AddressId,
        out object? idEntry))
        if (idEntry is int idInt)
          return AddressListEntries.FirstOrDefault(x => x.Id == idInt);

      return null;
    }
  }

  /// <summary>
  /// Same lookup, against the Pfleger list.
  /// </summary>
  public ListEntry? SelectedPfleger {
    get {
      if (_navigationFacade.CurrentSelections.TryGetValue(
        SelectionType.Pfleger,
        out object? idEntry))
        if (idEntry is int idInt)
          return PflegerListEntries.FirstOrDefault(x => x.Id == idInt);

      return null;
    }
  }

  /// <summary>
  /// In the API results, T0 is the error and T1 the value. On success the filter values are
  /// overwritten without raising their change events; on failure the previous values stay.
  /// </summary>
  public async Task UpdateSeniorFilters() {
    var result = await _apiService.GetSeniorFilters();
    if (result.IsT1) {
      SeniorFilters.SetValuesWithNoEventTrigger(result.AsT1);
    } else {
      _toastService.ShowError(
          "Fehler beim Laden der Klientenfilter! \n" + result.AsT0.Message);
    }
  }

  public async Task UpdateAddressFilters() {
    var result = await _apiService.GetAddressFilters();
    if (result.IsT1) {
      AddressFilters.SetValuesWithNoEventTrigger(result.AsT1);
    } else {
      _toastService.ShowError(
          "Fehler beim Laden der Adressenfilter! \n" + result.AsT0.Message);
    }
  }

  /// <summary>
  /// Three requests: ids matching the filters, names for those ids, then second-column values. An
  /// error or empty result in the first two steps leaves an empty list. An error in the third keeps
  /// the named rows with Spalte2 null.
  /// </summary>
  public async Task LoadSeniorEntries(SeniorFilters filters) {
    var resultIds = await _apiService.GetIdsOfKlient(filters);
    if (resultIds.IsT0) {
      _toastService.ShowError("Fehler beim Laden der Klienten! \n" +
          resultIds.AsT0.Message);
      SeniorListEntries = new List<ListEntry>();
      return;
    }

    var ids = resultIds.AsT1;

    if (ids.Length == 0) {
      SeniorListEntries = new List<ListEntry>();
      return;
    }

    var resultNames = await _apiService.GetNameOfKlient(ids);
    if (resultNames.IsT0) {
      _toastService.ShowError("Fehler beim Laden der Klienten! \n" +
          resultNames.AsT0.Message);
      SeniorListEntries = new List<ListEntry>();
      return;
    }

    var names = resultNames.AsT1;

    if (names.Count == 0) {
      SeniorListEntries = new List<ListEntry>();
      return;
    }

    // Names come back keyed by id, and each key becomes one row.
    SeniorListEntries = names
      .Select(x => new ListEntry { Id = x.Key, Name = x.Value, Spalte2 = null })
      .ToList();

    var resultSpalte2 = await _apiService.GetSpalte2OfKlient(ids);
    if (resultSpalte2.IsT0) {
      _toastService.ShowError("Fehler beim Laden der Klienten! \n" +
          resultSpalte2.AsT0.Message);
    } else {
      if (resultSpalte2.AsT1.Length > 0) {
        // ReSharper disable once SuggestVarOrType_Elsewhere
        foreach (var entry in resultSpalte2.AsT1) {
          // The last row with this id takes the value if its Spalte2 is empty. Otherwise a copy
          // with the same name is inserted before it, so an id with several values gets several
          // rows. Example: id 5 with "A" then "B" fills the row with "A", then inserts "B" in
          // front, giving rows B, A. Values whose id has no row are dropped.
          var entryToLeftJoinWith = SeniorListEntries.Where(x =>
              x.Id == entry.Item1).ToList().LastOrDefault();
          if (entryToLeftJoinWith != null &&
            String.IsNullOrEmpty(entryToLeftJoinWith.Spalte2)) {
            entryToLeftJoinWith.Spalte2 = entry.Item2;
          } else if (entryToLeftJoinWith != null &&
            !String.IsNullOrEmpty(entryToLeftJoinWith.Spalte2)) {
            SeniorListEntries.Insert(SeniorListEntries.IndexOf(
                    entryToLeftJoinWith),
                new ListEntry {
                  Id = entry.Item1,
                  Name = entryToLeftJoinWith.Name,
                  Spalte2 = entry.Item2,
                });
          }
        }
      }
    }
  }

  /// <summary>
  /// Skips ApplySelection when this senior is already the current one. A null senior applies id 0.
  /// </summary>
  public void SetSeniorEntry(ListEntry? senior) {
    if (_navigationFacade.CurrentSelections.TryGetValue(
      SelectionType.SeniorId,
      out object? idEntry))
      if (idEntry is int id) {
        if (senior?.Id == id) return;
      }

    _navigationFacade.ApplySelection(
    [
      new KeyValuePair<SelectionType, object>(
        SelectionType.SeniorId,
        senior?.Id ??
        0)
    ]);
  }

  /// <summary>
  /// Applies the selection unconditionally, without the unchanged check used for seniors.
  /// </summary>
  public void SetPflegerEntry(ListEntry pfleger) {
    _navigationFacade.ApplySelection(
    [
      new KeyValuePair<SelectionType, object>(SelectionType.Pfleger, pfleger.Id)
    ]);
  }

  /// <summary>
  /// A single request returning (id, name) pairs; Pfleger entries have no second column.
  /// </summary>
  public async Task LoadPflegerEntries() {
    var result = await _apiService.GetNameOfPfleger();
    if (result.IsT0) {
      _toastService.ShowError("Fehler beim Laden der Mitarbeiter! \n" +
          result.AsT0.Message);
      PflegerListEntries = new List<ListEntry>();
      return;
    }

    PflegerListEntries = result.AsT1
      .Select(x => new ListEntry { Id = x.Item1, Name = x.Item2, Spalte2 = null })
      .ToList();
  }

  public void SetAddressEntry(ListEntry? address) {
    SetAddress(address?.Id ?? 0);
  }

  /// <summary>
  /// Shared by SetAddressEntry and the iframe handler. Does nothing if the id is already selected,
  /// including 0 when nothing is selected as 0.
  /// </summary>
  private void SetAddress(int addrId) {
    if (_navigationFacade.CurrentSelections.TryGetValue(
      SelectionType.AddressId, out object? idEntry))
      if (idEntry is int id) {
        if (addrId == id) return;
      }

    _navigationFacade.ApplySelection(
    [
      new KeyValuePair<SelectionType, object>(SelectionType.AddressId, addrId)
    ]);
  }

  /// <summary>
  /// Same three-step load as LoadSeniorEntries. It reads the stored AddressFilters instead of
  /// taking a parameter, and the names arrive as (id, name) tuples.
  /// </summary>
  public async Task LoadAddressEntries() {
    var resultIds = await _apiService.GetIdsOfAddress(AddressFilters);
    if (resultIds.IsT0) {
      _toastService.ShowError("Fehler beim Laden der Adressen! \n" +
          resultIds.AsT0.Message);
      AddressListEntries = new List<ListEntry>();
      return;
    }

    var ids = resultIds.AsT1;

    if (ids.Length == 0) {
      AddressListEntries = new List<ListEntry>();
      return;
    }

    var resultNames = await _apiService.GetNameOfAddress(ids);
    if (resultNames.IsT0) {
      _toastService.ShowError("Fehler beim Laden der Adressen! \n" +
          resultNames.AsT0.Message);
      AddressListEntries = new List<ListEntry>();
      return;
    }

    var names = resultNames.AsT1;

    if (names.Length == 0) {
      AddressListEntries = new List<ListEntry>();
      return;
    }

    AddressListEntries = names.Select(x =>
      new ListEntry { Id = x.Item1, Name = x.Item2, Spalte2 = null }
    ).ToList();

    var resultSpalte2 = await _apiService.GetSpalte2OfAddress(ids);
    if (resultSpalte2.IsT0) {
      _toastService.ShowError("Fehler beim Laden der Adressen! \n" +
          resultSpalte2.AsT0.Message);
    } else {
      if (resultSpalte2.AsT1.Length > 0) {
        // ReSharper disable once SuggestVarOrType_Elsewhere
        foreach (var entry in resultSpalte2.AsT1) {
          // Same join rule as in LoadSeniorEntries.
          var entryToLeftJoinWith = AddressListEntries.Where(x =>
              x.Id == entry.Item1).ToList().LastOrDefault();
          if (entryToLeftJoinWith != null &&
            String.IsNullOrEmpty(entryToLeftJoinWith.Spalte2)) {
            entryToLeftJoinWith.Spalte2 = entry.Item2;
          } else if (entryToLeftJoinWith != null &&
            !String.IsNullOrEmpty(entryToLeftJoinWith.Spalte2)) {
            AddressListEntries.Insert(AddressListEntries.IndexOf(
                    entryToLeftJoinWith),
                new ListEntry {
                  Id = entry.Item1,
                  Name = entryToLeftJoinWith.Name,
                  Spalte2 = entry.Item2,
                });
          }
        }
      }
    }
  }

  /// <summary>
  /// Sends only when the facade's features contain this exact flag; otherwise it does nothing.
  /// </summary>
  public void NotifyOverSelectedAddresses() {
    if (_navigationFacade.Features.Any(x => x == "send-address-selected")) {
      var msg =
          new SelectedAddrChangedMsg(SelectedAddresses.Select(x => x.Id).
              ToArray());
      _messageService.SendMessageToMainIFrame(msg);
    }
  }

  public void NotifyOverSelectedSeniors() {
    if (_navigationFacade.Features.Any(x => x == "send-senior-selected")) {
      var msg =
          new SelectedSeniorChangedMsg(SelectedSeniors.Select(x => x.Id).ToArray());
      _messageService.SendMessageToMainIFrame(msg);
    }
  }

  /// <summary>
  /// The new record gets a placeholder row at the top until the next reload, then the senior view
  /// opens with it selected.
  /// </summary>
  public async Task CreateSenior() {
    var resultId = await _apiService.CreateSenior();
    if (resultId.IsT0) {
      _toastService.ShowError("Klient konnte nicht erstellt werden!\n" +
          resultId.AsT0.Message);
      return;
    }

    var id = resultId.AsT1;
    var entry = new ListEntry { Id = id, Name = "@Neu @Neu", Spalte2 = "" };
    SeniorListEntries.Insert(0, entry);

    _navigationFacade.TryToApplyView("Klient", "Name",
        [new KeyValuePair<SelectionType, object>(SelectionType.SeniorId,
            entry.Id)]);
  }

  /// <summary>
  /// Acts on the current senior only and returns quietly when there is none.
  /// </summary>
  public async Task DeleteSenior() {
    if (SelectedSenior == null) return;

    // ReSharper disable once StringLiteralTypo
    var dialogResult = await _dialogService.Show(new DialogTextContent($"Wollen Sie den Klient {SelectedSenior.Name} wirklich löschen?"),
        DialogResult.Yes | DialogResult.No);

    if (dialogResult != DialogResult.Yes) {
      return;
    }

    var id = SelectedSenior.Id;

    // A transport error shows a toast, and a refusal from the server (Success false) shows its
    // message in a dialog. In both cases the list and the selection stay unchanged.
    var resultRes = await _apiService.DeleteSenior(id);
    if (resultRes.IsT0) {
      _toastService.ShowError(resultRes.AsT0.Message);
      return;
    }

    var res = resultRes.AsT1;

    if (!res.Success) {
      await _dialogService.Show(new DialogTextContent(res.ErrorMessage!),
          DialogResult.Ok);

      return;
    }

    SeniorListEntries.RemoveAll(x => x.Id == id);
    // Applying id 0 clears the current senior.
    _navigationFacade.ApplySelection(
    [
      new KeyValuePair<SelectionType, object>(SelectionType.SeniorId, 0)
    ]);

    // When the server returns related persons in BpersonIdsToDelete, a further dialog with
    // AdressDeleteComponent is shown and given those ids.
    if (res is { Success: true, BpersonIdsToDelete.Count: 0 }) {
      return;
    }

    // ReSharper disable once SuggestVarOrType_BuiltInTypes
    var dialogContent =
        new DialogComponentContent<AdressDeleteComponent> {
          Configuration = (v) => {
            v.Bezugspersonen = res.BpersonIdsToDelete;
          },
        };

    await _dialogService.Show(dialogContent);
  }

  public async Task CreateAddress() {
    var resultId = await _apiService.CreateAddress();
    if (resultId.IsT0) {
      _toastService.ShowError("Adresse konnte nicht erstellt werden!\n" +
          resultId.AsT0.Message);
      return;
    }

    var id = resultId.AsT1;
    var entry = new ListEntry { Id = id, Name = "@Neu @Neu", Spalte2 = "" };
    AddressListEntries.Insert(0, entry);

    _navigationFacade.TryToApplyView("Adresse", "Name",
        [new KeyValuePair<SelectionType, object>(SelectionType.AddressId,
            entry.Id)]);
  }

  /// <summary>
  /// Same confirm-and-delete flow as DeleteSenior, without the follow-up dialog for related
  /// persons.
  /// </summary>
  public async Task DeleteAddress() {
    if (SelectedAddress == null) return;

    // ReSharper disable once StringLiteralTypo
    var dialogResult = await _dialogService.Show(new DialogTextContent($"Wollen Sie die Adresse {SelectedAddress.Name} wirklich löschen?"),
        DialogResult.Yes | DialogResult.No);

    if (dialogResult != DialogResult.Yes) {
      return;
    }

    var id = SelectedAddress.Id;
    var resultRes = await _apiService.DeleteAddress(id);

    if (resultRes.IsT0) {
      _toastService.ShowError(resultRes.AsT0.Message);
      return;
    }

    var res = resultRes.AsT1;

    if (!res.Success) {
      await _dialogService.Show(new DialogTextContent(res.ErrorMessage!),
          DialogResult.Ok);

      return;
    }

    AddressListEntries.RemoveAll(x => x.Id == id);
    _navigationFacade.ApplySelection(
    [
      new KeyValuePair<SelectionType, object>(SelectionType.AddressId, 0)
    ]);
  }
}

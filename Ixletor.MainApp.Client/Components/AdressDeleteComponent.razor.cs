/*
 * Deletes a user-chosen set of addresses from inside a dialog. Ids are toggled one by one or all
 * taken from the Bezugspersonen keys. On confirm, each id gets its own API delete call, failures
 * are shown as message dialogs, and the dialog then closes with DialogResult.Cancel.
 */
using Microsoft.AspNetCore.Components;

namespace Ixletor.MainApp.Client.Components
{
    public partial class AdressDeleteComponent : ComponentBase
    {
        [CascadingParameter]
        public IDialogCloseEventHandler DialogHandler { get; set; }
        [Inject]
        public IDialogManager DialogService { get; set; }
        [Inject]
        private Services.ApiService ApiService { get; set; }

        public List<int> SelectedIds { get; set; } = [];

        public Dictionary<int, string> Bezugspersonen { get; set; } = [];

        private void toggleIdSelection(int id)
        {
            if (SelectedIds.Contains(id))
            {
                SelectedIds.Remove(id);
            }
            else
            {
                SelectedIds.Add(id);
            }
            StateHasChanged();
        }

        private void selectAll()
        {
            SelectedIds.Clear();
            // Clearing first keeps ids that were already selected from being added twice.
            SelectedIds.AddRange(Bezugspersonen.Keys);
        }

        private async Task CloseDialogDeleteBperson()
        {
            if (SelectedIds.Count == 0)
            {
                DialogHandler.Close(Shared.Messages.DialogResult.Cancel);
                return;
            }
            // Deletes run one after another, and each error dialog is awaited before the next id
            // is tried.
            foreach (var id in SelectedIds)
            {
                var apiResult = await ApiService.DeleteAddress(id);
                // IsT0 carries a result with a Message, while AsT1 carries a Success flag and an
                // ErrorMessage.
                if (apiResult.IsT0)
                {
                    await DialogService.Show(new DialogTextContent(apiResult.AsT0.Message), Shared.Messages.DialogResult.Cancel);
                }
                else if (!apiResult.AsT1.Success)
                {
                    await DialogService.Show(new DialogTextContent(apiResult.AsT1.ErrorMessage), Shared.Messages.DialogResult.Cancel);
                }
            }
            DialogHandler.Close(Shared.Messages.DialogResult.Cancel);
        }
    }

}

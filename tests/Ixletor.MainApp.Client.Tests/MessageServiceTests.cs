/*
 * Checks how MessageService turns the JSON text of a framed page's message into a typed message
 * record and raises it as an event. FromMainFrame wraps a string in an IframeMessage, feeds it to
 * ReceiveMessageFromMainIFrame and returns whatever OnMessageReceivedFromMainIFrame delivered, so
 * a null result means the event did not fire. The dialog-frame path is checked on its own, since
 * its event also carries the DialogManagerDialog the message came from.
 */
using BlazorFrame;
using Ixletor.MainApp.Client.Components;
using Ixletor.MainApp.Client.Services;
using Ixletor.Shared.Messages;
using Ixletor.Shared.Models;

namespace Ixletor.MainApp.Client.Tests;

public class MessageServiceTests
{
    /// <summary>
    /// A new service per call means no handler or earlier message carries over. The result is read
    /// right after the call, so this helper relies on the event being raised synchronously inside
    /// ReceiveMessageFromMainIFrame.
    /// </summary>
    static object? FromMainFrame(string data)
    {
        var service = new MessageService();
        object? received = null;
        service.OnMessageReceivedFromMainIFrame += (_, msg) => received = msg;
        service.ReceiveMessageFromMainIFrame(new IframeMessage { Data = data });
        return received;
    }

    [Fact]
    public void A_framed_page_message_becomes_its_record()
    {
        var id = Guid.NewGuid();
        // The envelope holds a type name and a camel-case data object. resultOptions 3 is expected
        // to read as DialogResult.OkCancel, and the Guid must round-trip through its string form.
        var msg = FromMainFrame($$$"""{"type":"ShowUrlDialogMsg","data":{"dialogUrl":"https://localhost/v/D","resultOptions":3,"dialogId":"{{{id}}}","dialogNoPadding":true}}""");
        Assert.Equal(new ShowUrlDialogMsg("https://localhost/v/D", DialogResult.OkCancel, id, DialogNoPadding: true), msg);
    }

    [Theory]
    [InlineData("""{"type":"ShowTextDialogMsg","data":{"text":"Hallo","resultOptions":12}}""", typeof(ShowTextDialogMsg))]
    [InlineData("""{"type":"DialogCloseSelfMsg","data":{"result":1}}""", typeof(DialogCloseSelfMsg))]
    [InlineData("""{"type":"ShowAddrSelectMsg","data":{"show":true}}""", typeof(ShowAddrSelectMsg))]
    [InlineData("""{"type":"SelectedAddrChangedMsg","data":{"addressIds":[1,2]}}""", typeof(SelectedAddrChangedMsg))]
    [InlineData("""{"type":"ReturnDataMsg","data":{"id":"8f9b3a5e-7c1d-4b8e-9a0f-123456789abc","type":"GetSelectedSeniorsMsg"}}""", typeof(ReturnDataMsg))]
    [InlineData("""{"type":"ChangeToAddressMsg","data":{"addressId":4}}""", typeof(ChangeToAddressMsg))]
    [InlineData("""{"type":"RemoveEntryFromSelectionMsg","data":{"type":2,"entryId":4}}""", typeof(RemoveEntryFromSelectionMsg))]
    [InlineData("""{"type":"SomethingElse","data":{}}""", typeof(IframeMessage))]
    public void Each_message_type_is_read_and_an_unknown_one_is_passed_on_as_it_came(string data, Type type)
    {
        // For an unknown type name, the raised object is the incoming IframeMessage itself rather
        // than a record.
        Assert.IsType(type, FromMainFrame(data));
    }

    [Theory]
    [InlineData("""["type","data"]""")]
    [InlineData("""{"data":{}}""")]
    [InlineData("""{"type":"ShowAddrSelectMsg"}""")]
    public void A_message_without_type_and_data_is_dropped(string data)
    {
        // A JSON array, a missing type and a missing data field each raise no event, and no
        // exception reaches the test.
        Assert.Null(FromMainFrame(data));
    }

    [Fact]
    public void A_dialog_frame_message_names_its_dialog()
    {
        var service = new MessageService();
        var dialog = new DialogManagerDialog();
        (object, DialogManagerDialog)? received = null;
        // The dialog event hands over the message first and the dialog second.
        service.OnMessageReceivedFromDialogIFrame += (msg, d) => received = (msg, d);

        service.ReceivedMessageFromDialogFrame(new IframeMessage { Data = """{"type":"DialogCloseSelfMsg","data":{"result":2}}""" }, dialog);

        // Here result 2 is expected to read as DialogResult.Cancel.
        Assert.Equal((new DialogCloseSelfMsg(DialogResult.Cancel), dialog), received);
    }
}

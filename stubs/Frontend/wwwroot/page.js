// Stand-in for a framed front-end page: the message channel to the shell (window.parent.postMessage).
const $ = id => document.getElementById(id);
const post = (type, data) => window.parent.postMessage({ type, data }, "*");
const ids = s => s.split(",").map(x => parseInt(x, 10)).filter(x => !isNaN(x));

$("url").textContent = location.href;
$("dialogUrl").value = location.origin + "/v/Dialog/Beispiel";
$("sendText").onclick = () => post("ShowTextDialogMsg", { text: $("text").value, resultOptions: +$("textResult").value, dialogId: crypto.randomUUID() });
$("sendUrl").onclick = () => post("ShowUrlDialogMsg", { dialogUrl: $("dialogUrl").value, resultOptions: +$("urlResult").value, dialogId: crypto.randomUUID() });
$("sendClose").onclick = () => post("DialogCloseSelfMsg", { result: +$("closeResult").value });
$("sendAddrSelect").onclick = () => post("ShowAddrSelectMsg", { show: true });
$("sendAddrChanged").onclick = () => post("SelectedAddrChangedMsg", { addressIds: ids($("addrIds").value) });
$("sendChangeToAddr").onclick = () => post("ChangeToAddressMsg", { addressId: parseInt($("addrId").value, 10) });
$("sendRemove").onclick = () => post("RemoveEntryFromSelectionMsg", { type: +$("removeType").value, entryId: parseInt($("removeId").value, 10) });
$("sendReturn").onclick = () => post("ReturnDataMsg", { id: crypto.randomUUID(), type: $("returnType").value });
window.addEventListener("message", e => {
    if (e.source !== window.parent) return;
    $("log").textContent += JSON.stringify(e.data) + "\n";
});

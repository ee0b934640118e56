/*
 * Forwards error, warning and info messages to a ToastManager assigned after construction; calls
 * made before it is set are silently dropped.
 */
using Ixletor.MainApp.Client.Components;

namespace Ixletor.MainApp.Client.Services;

public class ToastServiceOwn : IToastService {

  public ToastManager? ToastManager { private get; set; }
  public void ShowError(string message) {
    ToastManager?.ShowToast(ToastManager.ToastType.Error, message);
  }

  public void ShowWarning(string message) {
    ToastManager?.ShowToast(ToastManager.ToastType.Warning, message);
  }

  public void ShowInfo(string message) {
    ToastManager?.ShowToast(ToastManager.ToastType.Info, message);
  }
}

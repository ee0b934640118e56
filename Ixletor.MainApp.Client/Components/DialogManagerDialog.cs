/*
 * Renders one modal dialog described by a DialogManager.Dialog and reports the user's choice by
 * completing that dialog's Closed result. The component passes itself down as a cascading value so
 * the dialog content can call Close. It then draws a dimmed overlay, a sized panel holding the
 * content and, unless the type is None, a footer of buttons chosen from the dialog type. Each
 * button's click calls Close with that button's own result. The extension methods wrap a component
 * type or a plain string as content and pass it to IDialogManager.Show.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;
using Ixletor.Shared.Messages;

namespace Ixletor.MainApp.Client.Components;

public class DialogManagerDialog : ComponentBase, IDialogCloseEventHandler
{
    [Parameter] public DialogManager.Dialog dialog { get; set; }

    /// <summary>
    /// Calls SetResult on dialog.Closed with the chosen result. Both the footer buttons and content
    /// components that receive the cascaded instance reach it here.
    /// </summary>
    public void Close(DialogResult result)
    {
        dialog.Closed.SetResult(result);
    }

    /// <summary>
    /// Gives the inner content height as a CSS style. It is empty when no Height is set and the
    /// full Height when NoPadding is set. Otherwise it subtracts 8rem when a button footer is shown
    /// and 2.75rem when none is shown. For example, Height "600px" with type Ok gives
    /// "height:calc(600px - 8rem);".
    /// </summary>
    private string ContentHeightStyle()
    {
        if (string.IsNullOrEmpty(dialog.Height))
        {
            return string.Empty;
        }

        if (dialog.NoPadding)
        {
            return $"height:{dialog.Height};";
        }

        if (dialog.Type != DialogResult.None)
        {
            return $"height:calc({dialog.Height} - 8rem);";
        }

        return $"height:calc({dialog.Height} - 2.75rem);";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Cascades this instance with BuildDialog as the child content, so any component inside
        // the content can receive it as a cascading parameter.
        builder.OpenComponent<CascadingValue<DialogManagerDialog>>(0);
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildDialog);
        builder.CloseComponent();
    }

    private void BuildDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "fixed z-100 inset-0");
        builder.AddAttribute(5, "aria-labelledby", "modal-title");
        builder.AddAttribute(6, "role", "dialog");
        builder.AddAttribute(7, "aria-modal", "true");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "flex justify-center p-4 text-center items-center w-full h-full");
        builder.AddMarkupContent(10, "<div class=\"fixed inset-0 bg-gray-500/75 transition-opacity\" aria-hidden=\"true\"></div>\n\n            ");
        builder.AddMarkupContent(11, "<span class=\"hidden\" aria-hidden=\"true\">&#8203;</span>\n\n            ");

        var paddingClass = dialog.NoPadding ? "overflow-hidden" : "px-4 pt-5 pb-4 xl:p-6";
        // The 7xl cap applies only when neither FullWidth nor an explicit Width is given.
        var maxWidthClass = !dialog.FullWidth && string.IsNullOrEmpty(dialog.Width) ? "sm:max-w-7xl" : "";
        var widthStyle = !string.IsNullOrEmpty(dialog.Width) ? $"width: {dialog.Width};" : "";
        var heightStyle = !string.IsNullOrEmpty(dialog.Height) ? $"height: {dialog.Height};" : "";

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "role", "dialog");
        builder.AddAttribute(14, "aria-modal", "true");
        builder.AddAttribute(15, "class", $"z-101 align-bottom bg-white rounded-lg text-left shadow-xl transition-all max-h-full flex flex-col xl:my-8 xl:align-middle {paddingClass} {maxWidthClass}");
        builder.AddAttribute(16, "style", $"{widthStyle} {heightStyle}");

        builder.OpenElement(17, "div");
        // Content uses max-h-full only without a Height, because ContentHeightStyle sets an
        // explicit height otherwise.
        builder.AddAttribute(18, "class", (string.IsNullOrEmpty(dialog.Height) ? "max-h-full" : "") + " ");
        builder.AddAttribute(19, "style", ContentHeightStyle());
        builder.AddContent(20, dialog.Content);
        builder.CloseElement();

        // The dialog type both toggles the footer and selects its buttons; combined types such as
        // OkCancel add two buttons.
        if (dialog.Type != DialogResult.None)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "mt-auto pt-5 grid grid-cols-2 gap-1");

            if (dialog.Type == DialogResult.Cancel || dialog.Type == DialogResult.OkCancel)
            {
                AddButton(builder, 23, DialogResult.Cancel, "tdbtn2", "Abbruch");
            }

            if (dialog.Type == DialogResult.Ok || dialog.Type == DialogResult.OkCancel)
            {
                AddButton(builder, 28, DialogResult.Ok, "tdbtn1", "Ok");
            }

            if (dialog.Type == DialogResult.No || dialog.Type == DialogResult.YesNo)
            {
                AddButton(builder, 33, DialogResult.No, "tdbtn1", "Nein");
            }

            if (dialog.Type == DialogResult.Yes || dialog.Type == DialogResult.YesNo)
            {
                AddButton(builder, 38, DialogResult.Yes, "tdbtn1", "Ja");
            }

            if (dialog.Type == DialogResult.Close)
            {
                AddButton(builder, 43, DialogResult.Close, "tdbtn1", "Schließen");
            }

            builder.CloseElement();
        }

        // Closes the panel, the centering wrapper and the outer dialog root, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence numbers from sequence to sequence+4, so the calls in BuildDialog start five
    /// apart (23, 28, 33, 38, 43). A button spans both grid columns only when it is the sole
    /// button, meaning its result equals the type. With type Ok, the Ok button spans both columns;
    /// with OkCancel, neither button does.
    /// </summary>
    private void AddButton(RenderTreeBuilder builder, int sequence, DialogResult result, string buttonClass, string label)
    {
        builder.OpenElement(sequence, "button");
        builder.AddAttribute(sequence + 1, "type", "button");
        builder.AddAttribute(sequence + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Close(result)));
        builder.AddAttribute(sequence + 3, "class", buttonClass + " " + (dialog.Type == result ? "col-span-2" : ""));
        builder.AddContent(sequence + 4, label);
        builder.CloseElement();
    }
}

public static class IDialogManagerExtensions
{
    /// <summary>
    /// Shows a dialog whose content is a new instance of component T.
    /// </summary>
    public static Task<DialogResult> Show<T>(this IDialogManager dm, DialogResult type) where T : ComponentBase
    {
        return dm.Show(new DialogComponentContent<T>(), type, false);
    }

    /// <summary>
    /// Shows a dialog whose content is the given text.
    /// </summary>
    public static Task<DialogResult> Show(this IDialogManager dm, string content, DialogResult type)
    {
        return dm.Show(new DialogTextContent(content), type, false);
    }
}

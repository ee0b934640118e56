/*
 * Dialog content holding plain text, returned as a typed string Content.
 */
namespace Ixletor.MainApp.Client.Components;

public class DialogTextContent : DialogContent
{
    public DialogTextContent(string content)
    {
        base.Content = content;
    }

    public new string Content => (string)base.Content;
}

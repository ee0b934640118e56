/*
 * Base for dialog content. Each assignment to Content runs AfterSetContent, so subclasses can
 * react to it.
 */
namespace Ixletor.MainApp.Client.Components;

public abstract class DialogContent
{
    private Object _content;
    public Object Content
    {
        get => _content;
        set
        {
            _content = value;
            AfterSetContent();
        }
    }

    protected virtual void AfterSetContent()
    {
    }
}

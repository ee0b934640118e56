/*
 * Renders a fixed htmx form that posts the entered password to bravizo/loginuser, adding the
 * clientId, returnUrl and anti-forgery token values from elements that come before it.
 */
using Microsoft.AspNetCore.Components;

namespace Ixletor.Identity.Bravizo;

public class EnterPasswordComponent: ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // The post fires when the input with id a raises a change event or when the Ok button is
        // clicked, and removePassword() runs before each request.
        builder.AddMarkupContent(0, "<form hx-post=\"bravizo/loginuser\" id=\"enterPassword\" hx-trigger=\"changed from:#a, click from:#submit\" hx-on::before-request=\"removePassword()\" hx-include=\"previous [name=\'clientId\'],previous [name=\'returnUrl\'],previous [name=\'__RequestVerificationToken\']\" b-qnmz31tnyn><input id=\"a\" name=\"a\" type=\"text\" placeholder=\"Kennwort\" class=\"input txtPassword\" autofocus autocomplete=\"off\" b-qnmz31tnyn>\n\n    <button id=\"submit\" class=\"btn btn-primary m-3 w-80\" b-qnmz31tnyn>Ok</button></form>");
    }
}

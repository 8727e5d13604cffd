using System.Net;
using RazorEngineCore;

namespace Tortevik.Razor;

/// <summary>
/// Base of the message templates: HTML-encodes what it writes, except <see cref="RawContent"/>; knows its layout and body.
/// </summary>
public class TortevikTemplate : RazorEngineTemplateBase
{
    public DynamicViewBag ViewBag { get; set; }

    public Func<string, object, object> IncludeCallback { get; set; }

    public Func<object> RenderBodyCallback { get; set; }

    public string Layout { get; set; }

    public override void Write(object obj = null)
        => base.Write(obj is RawContent ? obj : WebUtility.HtmlEncode(obj?.ToString()));

    public object RenderBody() => RenderBodyCallback?.Invoke();

    /// <summary>
    /// The rendered template of that name (a partial), for the given model or this template's own.
    /// </summary>
    public async Task<object> IncludeAsync(string name, object model = null)
    {
        var content = IncludeCallback(name, model ?? (object)Model);
        return content is Task<object> task ? await task.ConfigureAwait(false) : content;
    }
}

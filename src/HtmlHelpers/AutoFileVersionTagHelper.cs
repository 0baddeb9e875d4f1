using Microsoft.AspNetCore.Mvc.Razor.Infrastructure;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Master.HtmlHelpers;

/// <summary>
/// Appends the file's version (?v=hash) to the local script and stylesheet addresses that lack one,
/// so browsers load a file again when it changes.
/// </summary>
[HtmlTargetElement("script", Attributes = "src")]
[HtmlTargetElement("link", Attributes = "href")]
public class AutoFileVersionTagHelper : TagHelper
{
    private readonly IFileVersionProvider _fileVersionProvider;

    public AutoFileVersionTagHelper(IFileVersionProvider fileVersionProvider)
    {
        _fileVersionProvider = fileVersionProvider;
    }

    /// <summary>
    /// After the tag helpers that resolve "~/" and append versions themselves.
    /// </summary>
    public override int Order => int.MaxValue;

    [ViewContext]
    [HtmlAttributeNotBound]
    public ViewContext ViewContext { get; set; }

    public override void Process(TagHelperContext context, TagHelperOutput output)
    {
        var name = output.TagName == "link" ? "href" : "src";
        if (!output.Attributes.TryGetAttribute(name, out var attribute))
        {
            return;
        }

        var path = attribute.Value switch
        {
            string text => text,
            Microsoft.AspNetCore.Html.IHtmlContent content => Written(content),
            _ => null,
        };
        if (string.IsNullOrEmpty(path) || path.Contains("v=") || path.Contains("//"))
        {
            return;
        }

        var pathBase = ViewContext.HttpContext.Request.PathBase;
        if (path.StartsWith("~/"))
        {
            path = pathBase + path[1..];
        }

        output.Attributes.SetAttribute(name, _fileVersionProvider.AddFileVersionToPath(pathBase, path));
    }

    // The "~/" address the URL tag helper resolved is content to write, not to ToString().
    private static string Written(Microsoft.AspNetCore.Html.IHtmlContent content)
    {
        using var writer = new StringWriter();
        content.WriteTo(writer, System.Text.Encodings.Web.HtmlEncoder.Default);
        return System.Net.WebUtility.HtmlDecode(writer.ToString());
    }
}

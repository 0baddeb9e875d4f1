/*
 * Renders a <columnDefinitions> element as a script block that declares column definitions for
 * every name in listNames, followed by the element's own child content. Titles come from the
 * Controllers.{controllerName} resources of this assembly, with SharedResource as the fallback.
 * Child script can read the variable because the variable is emitted first.
 */
using System.Reflection;
using System.Text;

using Master.Services.Presentation.Lists;
using Master.Shared;

using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.Extensions.Localization;

namespace Master.Services.Presentation.WebIntegrations;

[HtmlTargetElement("columnDefinitions")]
public sealed class ColumnDefinitionsTagHelper : TagHelper
{
    private readonly IStringLocalizerFactory _localizerFactory;
    private readonly string _assemblyName = Assembly.GetExecutingAssembly().GetName().Name!;

    public ColumnDefinitionsTagHelper(IStringLocalizerFactory localizerFactory)
    {
        _localizerFactory = localizerFactory;
    }

    [HtmlAttributeName("listNames")]
    public string[] ListNames { get; set; }

    [HtmlAttributeName("controllerName")]
    public string ControllerName { get; set; }

    public bool OnContentLoaded { get; set; } = false;


    public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
    {
        // When OnContentLoaded is set, the base implementation runs and no definitions are
        // generated.
        if (OnContentLoaded)
        {
            await base.ProcessAsync(context, output);
            return;
        }

        var localizer = _localizerFactory.Create($"Controllers.{ControllerName}", _assemblyName);
        var sharedLocalizer = _localizerFactory.Create(typeof(SharedResource));

        // An unregistered list name makes PrepareDefinitions throw ArgumentException, which fails
        // the whole render.
        var columnDefinitionGroups = ListNames.Select(listName =>
        {
            var columnDefinition = ColumnDefinitionsProvider.PrepareDefinitions(listName, localizer, sharedLocalizer);

            return new ColumnDefinitionsGroup { Name = listName, Definitions = columnDefinition };
        }).ToList();


        var sb = new StringBuilder();

        sb.Append(ColumnDefinitionsGroupExtensions.ToJavascript(columnDefinitionGroups));


        var content = await output.GetChildContentAsync();

        sb.Append(content.GetContent());

        // Renaming the element to script means the custom tag itself never reaches the browser.
        output.TagName = "script";
        output.Content.AppendHtml(sb.ToString());
    }
}

/*
 * Layout component that declares only an injected file-version provider and builds no markup of
 * its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.Shared;

namespace Master.Pages.Layout.PageLayoutComponents;

public class Error404Layout : LayoutComponentBase
{
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; }
}

/*
 * Layout component whose code here adds only an injected IFileVersionProvider and overrides
 * nothing from LayoutComponentBase.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.Shared.Layout;

namespace Master.Pages.Layout.PageLayoutComponents
{
    public class Error404Layout : LayoutComponentBase
    {
		[Inject]
		private IFileVersionProvider FileVersionProvider { get; set; }

	}
}

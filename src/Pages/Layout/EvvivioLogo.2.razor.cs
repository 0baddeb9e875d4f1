/*
 * Renders the logo block: a versioned logo image, a fixed "EVVIVIO Master" label and the running
 * app's informational version. The version string is read once in OnInitialized and then written
 * as plain text on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.Reflection;
using FileVersionProviderExtensions = Master.HtmlHelpers.FileVersionProviderExtensions;

namespace Master.Pages.Layout;

public class EvvivioLogo : ComponentBase
{
	[Inject] private IFileVersionProvider FileVersionProvider { get; set; }

	private string version;

	protected override void OnInitialized()
	{
		// The null-conditional gives null when the entry assembly has no informational version
		// attribute, and the version text element then renders empty.
		version = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "logo-container");
		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "evvivio-version-container");
		builder.OpenElement(4, "div");
		builder.AddAttribute(5, "class", "master-logo");
		builder.OpenElement(6, "img");
		// The image path goes through the app's AddAutoVersion helper with the injected provider
		// rather than being written as a literal src.
		builder.AddAttribute(7, "src", FileVersionProviderExtensions.AddAutoVersion(FileVersionProvider, "/Images/EVVIVIO_Robotics_Logo.svg"));
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(8, "\n");
		builder.AddMarkupContent(9, "<text class=\"master-label\">EVVIVIO Master</text>\n");
		builder.OpenElement(10, "text");
		builder.AddAttribute(11, "class", "master-version");
		builder.AddContent(12, version);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}
}

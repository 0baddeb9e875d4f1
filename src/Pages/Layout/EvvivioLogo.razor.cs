/*
 * Renders the header logo block: a versioned logo image, a fixed product label and the entry
 * assembly's informational version string. OnInitialized reads the version once into a field, and
 * BuildRenderTree writes that field as text under the label.
 */
using System.Reflection;
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Layout
{
    public class EvvivioLogo : ComponentBase
    {
        private string version;

		[Inject]
		private IFileVersionProvider FileVersionProvider { get; set; }

		protected override void OnInitialized()
        {
	        // GetEntryAssembly returns the process's startup assembly, not the one holding this
	        // component. The null-conditional leaves version null when that attribute is missing,
	        // and AddContent then renders no text for it.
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
            // The fixed image path goes through AddAutoVersion with the injected
            // IFileVersionProvider. In ASP.NET Core, that interface adds a version query to static
            // file paths.
            builder.AddAttribute(7, "src", FileVersionProviderExtensions.AddAutoVersion(FileVersionProvider, "/Images/EVVIVIO_Robotics_Logo.svg"));
            builder.CloseElement();
            builder.CloseElement();

            // The label is fixed raw markup, not localized. Its sequence number 8 sits between the
            // image block (0–7) and the version element (9–11), so every frame keeps a constant
            // position for diffing.
            builder.AddMarkupContent(8, "<text class=\"master-label\">EVVIVIO Master</text>\r\n");

            builder.OpenElement(9, "text");
            builder.AddAttribute(10, "class", "master-version");
            builder.AddContent(11, version);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}

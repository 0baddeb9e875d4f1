/*
 * Builds a relative path from the page, action and entityId query values and navigates there, but
 * only when that path resolves to the application's own scheme, host and port; otherwise the
 * component stays on /Navigator.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common;

[Microsoft.AspNetCore.Components.Route("/Navigator")]
public partial class Navigator
{
	public Navigator()
	{
	}

	[SupplyParameterFromQuery(Name = "page")]
	public string Page { get; set; } = "";

	[SupplyParameterFromQuery(Name = "action")]
	public string Action { get; set; } = "";

	[SupplyParameterFromQuery(Name = "entityId")]
	public string Id { get; set; } = "";

	[Inject]
	private NavigationManager NavigationManager { get; set; } = null!;

	[Inject]
	private IFileVersionProvider FileVersionProvider { get; set; } = null!;

	protected override void OnInitialized()
	{
		// For page=Orders, action=Edit, entityId=7 this yields Orders/Edit/7; a missing value
		// leaves an empty segment, as in Orders//7.
		var target = $"{Page}/{Action}/{Id}";
		if (!IsWithinApplication(target))
		{
			return;
		}

		NavigationManager.NavigateTo(target, forceLoad: false, replace: false);
	}

	private bool IsWithinApplication(string target)
	{
		// The target is resolved against the base URI, so a relative path lands under the
		// application while an absolute one keeps its own host.
		var baseUri = new Uri(NavigationManager.BaseUri);
		if (!Uri.TryCreate(baseUri, target, out var resolved))
		{
			return false;
		}

		// GetLeftPart(UriPartial.Authority) keeps scheme, host and port, so a target naming
		// another host, including a //host form, fails this comparison.
		return string.Equals(resolved.GetLeftPart(UriPartial.Authority), baseUri.GetLeftPart(UriPartial.Authority), StringComparison.OrdinalIgnoreCase);
	}
}

/*
 * Code-behind for a group list item: the parent passes GroupName, and localization and
 * file-versioning services are injected.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.Workflows.Components.ActivityPicker;

public partial class ActivityBlockGroupListItem : ComponentBase
{
	/// <summary>
	/// The editor warns when a parent omits it.
	/// </summary>
	[Parameter]
	[EditorRequired]
	public required string GroupName { get; set; }
	
	[Inject]
	protected IStringLocalizer<Shared.SharedResource> Localizer { get; set; } = null!;
	
	[Inject]
	private IFileVersionProvider FileVersionProvider { get; set; } = null!;
}

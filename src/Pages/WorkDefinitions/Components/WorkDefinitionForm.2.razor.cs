/*
 * Declares part of a Blazor component: a required view model parameter, two injected services and
 * a constant form name.
 */
using Master.ViewModels.WorkDefinitions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.WorkDefinitions.Components;

public partial class WorkDefinitionForm : ComponentBase
{
	/// <summary>
	/// Blazor assigns Model before rendering; null! only quiets nullable warnings, and
	/// EditorRequired warns parents that omit it.
	/// </summary>
	[Parameter, EditorRequired]
	public WorkDefinitionViewModel Model { get; set; } = null!;

	[Inject] private IStringLocalizer<Shared.SharedResource> Localizer { get; set; } = null!;
	[Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;

	public const string FormName = "WorkDefinitionParams";
}

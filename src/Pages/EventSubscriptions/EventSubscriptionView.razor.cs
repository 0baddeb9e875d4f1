/*
 * Declares the parameters and services for a component that edits an
 * EventSubscriptionCreateRequest as part of a wizard. The parent supplies the request, the wizard
 * model and the select lists for access groups, entity types, observable entities and their
 * statuses, handler types, target entities and RPA parameters. The component itself builds none of
 * these lists.
 */
using Master.Pages.Common.Wizard.Models;
using Master.Pages.Common;
using Master.Pages.Workflows;
using Master.Shared;
using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.EventHandling.Contracts.Models;

namespace Master.Pages.EventSubscriptions;

public partial class EventSubscriptionView
{
	[Parameter, EditorRequired]
	public EventSubscriptionCreateRequest Data { get; set; } = null!;

	[Parameter, EditorRequired]
	public WizardModel Wizard { get; set; } = null!;

	/// <summary>
	/// Passed to the first step.
	/// </summary>
	[Parameter]
	public bool IsDisabled { get; set; } = false;

	[Inject]
	IStringLocalizer<SharedResource> Localizer { get; set; } = null!;

	/// <summary>
	/// IFileVersionProvider can add a content-based version query to static file paths, so browsers
	/// fetch a file again after it changes.
	/// </summary>
	[Inject]
	IFileVersionProvider FileVersionProvider { get; set; } = null!;

	/// <summary>
	/// EditorRequired only makes the compiler warn when a parent omits the parameter; an omitted
	/// list stays empty rather than null.
	/// </summary>
	[Parameter, EditorRequired]
	public List<SelectListItem> AccessGroupsList { get; set; } = [];

	[Parameter, EditorRequired]
	public List<SelectListItem> EntityTypeList { get; set; } = [];

	[Parameter, EditorRequired]
	public List<SelectListItem> ObservableEntityList { get; set; } = [];

	[Parameter, EditorRequired]
	public List<SelectListItem> ObservableEntityStatusList { get; set; } = [];

	[Parameter, EditorRequired]
	public List<SelectListItem> HandlerTypeList { get; set; } = [];

	[Parameter, EditorRequired]
	public List<SelectListItem> TargetEntityList { get; set; } = [];

	[Parameter, EditorRequired]
	public List<AccessGroupSelectListItem> RpaParameterSelectList { get; set; } = [];

	/// <summary>
	/// Unlike the lists above, this may be left unset by the parent, so it defaults to empty.
	/// </summary>
	[Parameter]
	public List<WorkDefinitionParamViewModel> TargetEntityParams { get; set; } = [];
}

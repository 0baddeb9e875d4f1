/*
 * Loads the access groups available to the current user and imports a JavaScript module after the
 * first render. A change of the filter input becomes an id passed to the module's WriteCookie
 * function, followed by a full page reload. The module exists only after that first render, so a
 * change before it skips the call but still reloads. Disposal releases the module and ignores a
 * lost JS connection.
 */
using Master.Services.WorkflowsUI.Dropdowns;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using EVVIVIO.Master.Common.Identity;

namespace Master.Pages.Common.GlobalFilter;

public partial class AccessGroupGlobalFilter : ComponentBase, IAsyncDisposable
{
	private IJSObjectReference? module;
	private List<DropdownEntry.IdTitle> AccessGroups { get; set; } = [];

	[Parameter]
	public bool Collapsed { get; set; }

	[Inject]
	private IJSRuntime JsRuntime { get; set; } = null!;

	[Inject]
	private Microsoft.Extensions.Localization.IStringLocalizer<Master.Shared.SharedResource> Localizer { get; set; } = null!;

	[Inject]
	private IMasterUser MasterUser { get; set; } = null!;

	[Inject]
	private NavigationManager NavigationManager { get; set; } = null!;

	protected override async Task OnInitializedAsync()
	{
		var groups = await MasterUser.ListAvailableGroupsAsync();
		AccessGroups = groups
			.Select(kv => new DropdownEntry.IdTitle(kv.Key, kv.Value))
			.ToList();
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (firstRender)
		{
			module = await JsRuntime.InvokeAsync<IJSObjectReference>("import", "./Pages/Common/GlobalFilter/AccessGroupGlobalFilter.razor.js?v=3.2.2");
			if (module != null)
				await module.InvokeVoidAsync("Initialize");
		}

		await base.OnAfterRenderAsync(firstRender);
	}

	private async Task ChangeInputEventHandlerAsync(ChangeEventArgs e)
	{
		var selectedValue = e.Value?.ToString() ?? string.Empty;
		// Matches the submitted text to a group Title, ignoring case. With no match or no groups,
		// -1 is sent, and duplicate titles resolve to the first.
		long? selectedId = AccessGroups.Count > 0 ? AccessGroups.Find(g => g.Title.Equals(selectedValue, StringComparison.OrdinalIgnoreCase))?.Id : null;

		if (module != null)
			await module.InvokeAsync<object>("WriteCookie", "GlobalFilterForAccessGroup", selectedId ?? -1L);

		// forceLoad makes a full browser request for the current URL instead of in-app navigation.
		NavigationManager.NavigateTo(NavigationManager.Uri, forceLoad: true);
	}

	async ValueTask IAsyncDisposable.DisposeAsync()
	{
		if (module != null)
		{
			try
			{
				await module.DisposeAsync();
			}
			catch (JSDisconnectedException) { }
		}
	}
}

/*
 * Page, rendered through BuildRenderTree, that lets the signed-in user choose which navigation
 * submenus are shown. OnInitializedAsync reads the user and starts with default settings. After
 * the first render, the page loads that user's stored settings and two permission flags, then
 * renders again. The form has one checkbox per submenu, and the robot license checkbox appears
 * only with read permission. Without UpdateOwnSettings, the checkboxes and the save button are
 * disabled. Saving writes Settings back to the app state store.
 */
using AutoMapper;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Entities;
using System;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Threading.Tasks;
using EVVIVIO.Master.Common.Identity;
using Master.Models.Admin;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.Admin
{
    /// <summary>
    /// View, which allows user to change navigation bar settings
    /// </summary>
    public class NavBarSettings : ComponentBase
    {
        [Inject] private IStringLocalizer<SharedResource> Localizer { get; set; }

        [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        /// <summary>
        /// Authentication state (determines if client is authorized user or not)
        /// </summary>
        private ClaimsPrincipal User { get; set; }

        /// <summary>
        /// Per-user settings store. OnAfterRenderAsync initializes it with the user's id before it
        /// reads the navigation settings.
        /// </summary>
        [Inject] private IAppState AppStateLocalStorage { get; set; }

        [Inject] private IFileVersionProvider FileVersionProvider { get; set; }

        [Inject] private IMapper Mapper { get; set; }

        [Inject] private IMasterUser MasterUser { get; set; }

        /// <summary>
        /// NavBar settings
        /// </summary>
        private UserNavBarSettings Settings { get; set; }

        /// <summary>
        /// Inverted flag: when true, it disables every checkbox and the save button. It stays false
        /// until permissions load, so the controls start enabled on the first render.
        /// </summary>
        private bool NotPermissionToUpdate { get; set; }
        /// <summary>
        /// Shows the robot license row only when true. It is false on the first render, so that row
        /// can only appear after permissions load.
        /// </summary>
        private bool HasPermissionForRobotLicenseRead { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            var authenticationState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            User = authenticationState.User;
            // Gives the first render a non-null model, because RenderFormContent reads Settings
            // properties directly. Stored values replace it after the first render.
            Settings = new UserNavBarSettings();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            if (firstRender)
            {
                // The NameIdentifier claim has to hold a GUID string, because Guid.Parse throws
                // when the claim is missing or malformed.
                var userId = Guid.Parse(User.FindFirst(ClaimTypes.NameIdentifier)?.Value);

                await AppStateLocalStorage.Initialize(userId);
                var settings = await AppStateLocalStorage.GetNavBarSettings();
                // Stored settings are mapped into the form model with AutoMapper. If nothing is
                // stored, a fresh object is created for this user id.
                Settings = settings != null ? Mapper.Map<UserNavBarSettings>(settings) : new UserNavBarSettings { UserId = userId};

                NotPermissionToUpdate = !await MasterUser.HasPermissionAsync(PermissionEnum.UpdateOwnSettings);
                HasPermissionForRobotLicenseRead = await MasterUser.HasPermissionAsync(PermissionEnum.RobotLicenseRead);
                // Blazor does not re-render after OnAfterRenderAsync on its own, so this call is
                // what displays the loaded settings and flags.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Save form data, when save button is clicked.
        /// </summary>
        private async Task SubmitForm()
        {
            var updateRequest = Mapper.Map<UserSettings>(Settings);
            updateRequest.UserId = Guid.Parse(User.FindFirst(ClaimTypes.NameIdentifier)?.Value);
            // The checkboxes already changed Settings in place through their ValueChanged setters,
            // so this writes the edited values back to the store.
            await AppStateLocalStorage.SetNavBarSettings(Settings);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddComponentParameter(1, "Model", Settings);
            // The child fragment ignores the EditContext and returns RenderFormContent as the form
            // body.
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormContent));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the settings card with one checkbox per submenu and the save button.
        /// </summary>
        private void RenderFormContent(RenderTreeBuilder builder)
        {
            // Builds col-md-9, then card, then header and body, then fieldset. The close calls at
            // the end undo these in reverse order.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-md-9");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-header");
            builder.AddContent(6, Localizer["SubmenuSettings"].Value);
            builder.CloseElement();
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "card-body");
            builder.OpenElement(9, "fieldset");

            // Each row takes a fixed sequence number from 10 to 14. The getter expression becomes
            // InputCheckbox's ValueExpression, as @bind-Value would supply it.
            AddCheckboxRow(builder, 10, Settings.ShowAgentSubmenu, value => Settings.ShowAgentSubmenu = value, () => Settings.ShowAgentSubmenu, "Agents");
            AddCheckboxRow(builder, 11, Settings.ShowTaskSubmenu, value => Settings.ShowTaskSubmenu = value, () => Settings.ShowTaskSubmenu, "Tasks");
            AddCheckboxRow(builder, 12, Settings.ShowBpmSubmenu, value => Settings.ShowBpmSubmenu = value, () => Settings.ShowBpmSubmenu, "Workflows");
            AddCheckboxRow(builder, 13, Settings.ShowIdpSubmenu, value => Settings.ShowIdpSubmenu = value, () => Settings.ShowIdpSubmenu, "IdpProcesses");

            // Row 14 keeps its fixed sequence number whether or not it is rendered, so the diff
            // still matches the save row at 15 when the permission changes.
            if (HasPermissionForRobotLicenseRead)
            {
                AddCheckboxRow(builder, 14, Settings.ShowRobotLicenseSubmenu, value => Settings.ShowRobotLicenseSubmenu = value, () => Settings.ShowRobotLicenseSubmenu, "RobotLicenses");
            }

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "row form-group");
            builder.AddAttribute(17, "style", "margin: 15px 0;");
            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "type", "submit");
            builder.AddAttribute(20, "value", Localizer["Save"].Value);
            builder.AddAttribute(21, "class", "btn btn-primary element-form-button");
            // Creating the callback with this as receiver makes the page re-render once SubmitForm
            // completes.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitForm));
            // Blazor omits a boolean attribute whose value is false, so the button stays enabled
            // unless NotPermissionToUpdate is true.
            builder.AddAttribute(23, "disabled", NotPermissionToUpdate);
            builder.CloseElement();
            builder.CloseElement();

            // Closes, in order, the fieldset, the card body, the card and the col-md-9 wrapper.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders a form row with a checkbox bound to a submenu setting and its label.
        /// </summary>
        private void AddCheckboxRow(
            RenderTreeBuilder builder,
            int sequence,
            bool value,
            Action<bool> setValue,
            Expression<Func<bool>> valueExpression,
            string labelKey)
        {
            // The region scopes the sequence numbers inside it, so every row can reuse 0–13
            // without clashing with its neighbours.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row form-group");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-md-8");
            builder.OpenComponent<InputCheckbox>(4);
            builder.AddComponentParameter(5, "CssClass", "table-checkbox");
            // This is not an InputCheckbox parameter, so it is forwarded as an attribute onto the
            // rendered input, just like the save button's flag.
            builder.AddComponentParameter(6, "disabled", NotPermissionToUpdate);
            builder.AddComponentParameter(7, "Value", value);
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
            // InputBase throws when ValueExpression is missing, and it uses the expression to
            // identify the field in the EditContext.
            builder.AddComponentParameter(9, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.AddMarkupContent(10, " ");
            builder.OpenElement(11, "label");
            builder.AddAttribute(12, "class", "form-check-label");
            // labelKey is a localizer key, such as "Agents", rather than display text.
            builder.AddContent(13, Localizer[labelKey].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}

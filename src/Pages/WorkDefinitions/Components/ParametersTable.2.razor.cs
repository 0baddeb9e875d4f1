using Master.Pages.Common.Elements;
using Master.Services.Extensions;
using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;
using Master.Services.Htmx;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.WorkDefinitions.Components;

public partial class ParametersTable : ComponentBase
    {
        /// <summary>Gets or sets the list of parameter view models to display in the table.</summary>
        [Parameter, EditorRequired] public List<WorkDefinitionParamViewModel> ParamsList { get; set; } = new();

        /// <summary>Gets or sets the list of RPA parameter options shown in the parameter source dropdown.</summary>
        [Parameter, EditorRequired] public List<AccessGroupSelectListItem> RpaParameterSelectList { get; set; } = new();

        /// <summary>Gets or sets the MVC controller name used as the base path for HTMX endpoints.</summary>
        [Parameter, EditorRequired] public string ControllerName { get; set; } = null!;

        /// <summary>Gets or sets a value indicating whether the 'Load from Project' button is visible.</summary>
        [Parameter, EditorRequired] public bool AllowProjectParametersLoading { get; set; } = true;

        /// <summary>Gets or sets a value indicating whether RPA parameter source options are available.</summary>
        [Parameter, EditorRequired] public bool AllowRpaParameters { get; set; } = true;

        /// <summary>Gets or sets the name of the parent HTML form whose fields are submitted when triggering an HTMX request.</summary>
        [Parameter, EditorRequired] public string ParametersFormName { get; set; } = null!;

        /// <summary>Gets the localized string resource provider.</summary>
        [Inject] private IStringLocalizer<Shared.SharedResource> Localizer { get; set; } = null!;

        /// <summary>Gets the file version provider used to generate cache-busted asset URLs.</summary>
        [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;
        /// <summary>
        /// Converts a <see cref="ParameterTableData"/> instance and a list of <see cref="WorkDefinitionParamViewModel"/> objects into a unified structure suitable for table view rendering.
        /// </summary>
        /// <param name="data">An instance of <see cref="ParameterTableData"/> containing available parameters and hydrated values.</param>
        /// <param name="currentParams">A list of <see cref="WorkDefinitionParamViewModel"/> objects representing current parameter configurations.</param>
        /// <param name="controllerName">The name of the controller that implements the HTMX-powered endpoints for LoadProjectParameters, AddParameterRow, and RemoveParameterRows.</param>
        /// <param name="parametersFormName">The name of the parent HTML form. HX-Include scopes considered only to fields within this form.</param>
        /// <returns>A <see cref="ParametersTableViewModel"/> instance containing the transformed data required for rendering the table.</returns>
        public static ParametersTableViewModel Compose(ParameterTableData data, List<WorkDefinitionParamViewModel> currentParams, string controllerName, string parametersFormName, bool allowProjectParametersLoading = true)
        {
            // The dropdown items are built once and shared: the same list both hydrates every row
            // and becomes the table's source options, so each row resolves its selection against
            // exactly the options the table renders.
            var rpaParamSelectListItems = data.AvailableParameters.ToDropdownValues();
            // Order and count of currentParams are kept one to one, since the razor markup gives
            // each row its position as Index; an empty list yields an empty table body with only
            // the action buttons.
            var workDefinitionParamViewModels = currentParams
                .Select(p => p.ToHydrated(rpaParamSelectListItems, data.HydratedValues))
                .ToList();

            // The returned model copies the flags and names through unchanged; AllowRpaParameters
            // has no counterpart here, so the component's own default of true applies when this
            // model feeds it.
            return new ParametersTableViewModel
            {
                ParamsList = workDefinitionParamViewModels,
                RpaParameterSelectList = rpaParamSelectListItems,
                ControllerName = controllerName,
                ParametersFormName = parametersFormName,
                AllowProjectParametersLoading = allowProjectParametersLoading
            };
        }

        /// <summary>
        /// A transformed view model optimized for table rendering.
        /// </summary>
        public record ParametersTableViewModel
        {
            /// <summary>Gets or initialises the list of parameter view models.</summary>
            public required List<WorkDefinitionParamViewModel> ParamsList { get; init; }

            /// <summary>Gets or initialises the RPA parameter options shown in the source dropdown.</summary>
            public required List<AccessGroupSelectListItem> RpaParameterSelectList { get; init; }

            /// <summary>Gets or initialises the MVC controller name used as the base path for HTMX endpoints.</summary>
            public required string ControllerName { get; set; }

            /// <summary>Gets or initialises the name of the parent HTML form whose fields are submitted for HTMX requests.</summary>
            public required string ParametersFormName { get; set; }

            /// <summary>Gets or initialises a value indicating whether the 'Load from Project' button is visible.</summary>
            public required bool AllowProjectParametersLoading { get; set; } = true;
        }
}

/*
 * Renders one editable row of a parameters table, writing the render tree by hand rather than from
 * Razor markup. Every form field is named "{ParametersFormName}[{Index}].{Property}", so a posted
 * form can bind back to an indexed list of WorkDefinitionParamViewModel. Changing either dropdown
 * posts the row to the controller's UpdateParameter action through htmx, and the response replaces
 * the row. The delete button posts to RemoveParameterRow and replaces the element with id
 * parametersFieldSet. Compose only copies its arguments into a ParameterComponentViewModel.
 */
using Master.HtmlHelpers;
using Master.Pages.Common.Elements;
using Master.Shared;

using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.WorkDefinitions.Components;

public class Parameter : OobSwappableComponent
{
	/// <summary>
	/// Added as a valueless attribute to every element this component writes, so style rules scoped
	/// to that attribute apply here; it has to match the scope used by the component's stylesheet.
	/// </summary>
	private const string CssScope = "b-nwc8kcyr5h";

	[Inject]
	private IStringLocalizer<SharedResource> Localizer { get; set; } = null!;

	[Inject]
	private IFileVersionProvider FileVersionProvider { get; set; } = null!;

	[Parameter, EditorRequired]
	public WorkDefinitionParamViewModel ParameterViewModel { get; set; } = null!;

	[Parameter, EditorRequired]
	public int Index { get; set; }

	/// <summary>
	/// When false, the source dropdown omits its "data" option and offers only "custom".
	/// </summary>
	[Parameter, EditorRequired]
	public bool AllowRpaParameters { get; set; } = true;

	[Parameter, EditorRequired]
	public List<AccessGroupSelectListItem> RpaParametersSelectList { get; set; } = null!;

	[Parameter, EditorRequired]
	public string ControllerName { get; set; } = null!;

	[Parameter, EditorRequired]
	public string ParametersFormName { get; set; } = null!;

	public record ParameterPayload(WorkDefinitionParamViewModel ViewModel, int Index, List<AccessGroupSelectListItem> RpaParametersSelectList);

	public record ParameterComponentViewModel
	{
		public required WorkDefinitionParamViewModel ParameterViewModel { get; init; }
		public required int Index { get; init; }
		public required List<AccessGroupSelectListItem> RpaParametersSelectList { get; init; }
		public required string ParametersFormName { get; init; }
		public required string ControllerName { get; init; }
	}

	/// <summary>
	/// The argument order differs from the record's property order, and dataDropdownValues becomes
	/// RpaParametersSelectList.
	/// </summary>
	public static ParameterComponentViewModel Compose(
		WorkDefinitionParamViewModel parameter,
		List<AccessGroupSelectListItem> dataDropdownValues,
		string controllerName,
		int index,
		string parametersFormName) =>
		new()
		{
			ParameterViewModel = parameter,
			Index = index,
			ControllerName = controllerName,
			RpaParametersSelectList = dataDropdownValues,
			ParametersFormName = parametersFormName
		};

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Example: Index 3, ControllerName "WorkDefinitions" and ParametersFormName "Parameters"
		// give id "rpaParameter3", URL "/WorkDefinitions/UpdateParameter?parameterIndex=3" and
		// field names such as "Parameters[3].Name".
		var rowId = $"rpaParameter{Index}";
		var updateUrl = $"/{ControllerName}/UpdateParameter?parameterIndex={Index}";
		var fieldPrefix = $"{ParametersFormName}[{Index}]";

		builder.OpenElement(0, "tr");
		builder.AddAttribute(1, "id", rowId);
		builder.AddAttribute(2, "class", "parameters-table__row");
		// Attributes supplied by the OobSwappableComponent base are spread onto the row element.
		builder.AddMultipleAttributes(3, SwapModeAttributes);
		builder.AddAttribute(4, CssScope);

		// Parameter name
		builder.OpenElement(5, "td");
		builder.AddAttribute(6, "class", "parameters-table__cell parameters-table__cell--parameter");
		// The description is shown only as a tooltip; the hidden input at the end of the row posts
		// it back, so it survives each row update.
		builder.AddAttribute(7, "title", ParameterViewModel.Description);
		builder.AddAttribute(8, CssScope);
		builder.OpenComponent<TextInput>(9);
		builder.AddComponentParameter(10, "name", $"{fieldPrefix}.{nameof(WorkDefinitionParamViewModel.Name)}");
		builder.AddComponentParameter(11, "type", "text");
		builder.AddComponentParameter(12, "value", ParameterViewModel.Name);
		builder.AddComponentParameter(13, "placeholder", Localizer["EnterPlaceholder"]);
		builder.AddComponentParameter(14, "Variant", TextInputVariant.Table);
		builder.CloseComponent();
		builder.CloseElement();
		builder.AddMarkupContent(15, "\n\n    ");

		// Value source
		builder.OpenElement(16, "td");
		builder.AddAttribute(17, "class", "parameters-table__cell parameters-table__cell--source");
		builder.AddAttribute(18, CssScope);
		// Any Type other than "data", including null, marks the "custom" option as selected.
		var isDataSelected = ParameterViewModel.Type == "data";
		builder.OpenComponent<Select>(19);
		builder.AddComponentParameter(20, "name", $"{fieldPrefix}.{nameof(WorkDefinitionParamViewModel.Type)}");
		builder.AddComponentParameter(21, "id", $"sourceSelectList{Index}");
		builder.AddComponentParameter(22, "Variant", SelectVariant.Table);
		// hx-include sends every input in this row with the post. hx-target and the outerHTML swap
		// replace the row with the server's response, so the value cell can switch between a
		// dropdown and a text box.
		builder.AddComponentParameter(23, "hx-post", updateUrl);
		builder.AddComponentParameter(24, "hx-include", $"closest #{rowId}");
		builder.AddComponentParameter(25, "hx-target", $"#{rowId}");
		builder.AddComponentParameter(26, "hx-swap", "outerHTML");
		builder.AddAttribute(27, "ChildContent", (RenderFragment)(options =>
		{
			if (AllowRpaParameters)
			{
				options.OpenElement(28, "option");
				options.AddAttribute(29, "value", "data");
				// Blazor leaves out a boolean attribute whose value is false, so only the chosen
				// option carries "selected".
				options.AddAttribute(30, "selected", isDataSelected);
				options.AddAttribute(31, CssScope);
				options.AddContent(32, Localizer["DataComboItem"].Value);
				options.CloseElement();
			}

			options.OpenElement(33, "option");
			options.AddAttribute(34, "value", "custom");
			options.AddAttribute(35, "selected", !isDataSelected);
			options.AddAttribute(36, CssScope);
			options.AddContent(37, Localizer["ValueComboItem"].Value);
			options.CloseElement();
		}));
		builder.CloseComponent();
		builder.CloseElement();
		builder.AddMarkupContent(38, "\n\n    ");

		// Value
		builder.OpenElement(39, "td");
		builder.AddAttribute(40, "class", "parameters-table__cell parameters-table__cell--value");
		builder.AddAttribute(41, CssScope);
		// A Type that is neither "data" nor "custom" leaves the value cell empty, while the source
		// dropdown still shows "custom".
		switch (ParameterViewModel.Type)
		{
			case "data":
				builder.OpenComponent<Select>(42);
				builder.AddComponentParameter(43, "name", $"{fieldPrefix}.{nameof(WorkDefinitionParamViewModel.RpaParameterId)}");
				builder.AddComponentParameter(44, "id", "parameterId" + Index);
				builder.AddComponentParameter(45, "Variant", SelectVariant.Table);
				// data-selectrow and data-inputrow carry the row index on the value control.
				builder.AddComponentParameter(46, "data-selectrow", Index);
				builder.AddComponentParameter(47, "hx-post", updateUrl);
				builder.AddComponentParameter(48, "hx-include", $"closest #{rowId}");
				builder.AddComponentParameter(49, "hx-target", $"#{rowId}");
				builder.AddComponentParameter(50, "hx-swap", "outerHTML");
				builder.AddAttribute(51, "ChildContent", (RenderFragment)(options =>
				{
					foreach (var item in RpaParametersSelectList)
					{
						// The option's Value string is parsed as a long before the comparison, so
						// non-numeric values are never selected. For example, Value "42" with
						// RpaParameterId 42 is selected. When no option matches, the browser shows
						// the first option.
						var isSelected = long.TryParse(item.Value, out var id) && id == ParameterViewModel.RpaParameterId;
						options.OpenElement(52, "option");
						options.AddAttribute(53, "value", item.Value);
						// Each option carries its item's AccessGroups in a data attribute, next to
						// the id it posts.
						options.AddAttribute(54, "data-access-groups", item.AccessGroups);
						options.AddAttribute(55, "selected", isSelected);
						options.AddAttribute(56, CssScope);
						options.AddContent(57, item.Text);
						options.CloseElement();
					}
				}));
				builder.CloseComponent();
				break;
			case "custom":
				builder.OpenComponent<TextInput>(58);
				builder.AddComponentParameter(59, "name", $"{fieldPrefix}.{nameof(WorkDefinitionParamViewModel.ParameterValue)}");
				builder.AddComponentParameter(60, "id", "parameterValue" + Index);
				builder.AddComponentParameter(61, "data-inputrow", Index);
				builder.AddComponentParameter(62, "value", ParameterViewModel.ParameterValue);
				builder.AddComponentParameter(63, "placeholder", Localizer["EnterPlaceholder"]);
				builder.AddComponentParameter(64, "Variant", TextInputVariant.Table);
				builder.CloseComponent();
				break;
		}
		builder.CloseElement();
		builder.AddMarkupContent(65, "\n\n    ");

		// Delete action
		builder.OpenElement(66, "td");
		builder.AddAttribute(67, "class", "parameters-table__cell parameters-table__cell--actions");
		builder.AddAttribute(68, CssScope);
		builder.OpenElement(69, "button");
		builder.AddAttribute(70, "type", "button");
		builder.AddAttribute(71, "class", "parameters-table__delete-btn");
		// Unlike the dropdown posts, this response replaces the whole element with id
		// parametersFieldSet rather than only this row.
		builder.AddAttribute(72, "hx-post", $"/{ControllerName}/RemoveParameterRow?parameterIndex={Index}");
		builder.AddAttribute(73, "hx-target", "#parametersFieldSet");
		builder.AddAttribute(74, "hx-swap", "outerHTML");
		builder.AddAttribute(75, CssScope);
		builder.OpenElement(76, "img");
		// AddAutoVersion appends a query string derived from the file's content, so browsers fetch
		// the icon again after it changes.
		builder.AddAttribute(77, "src", FileVersionProviderExtensions.AddAutoVersion(FileVersionProvider, "/Images/WorkDefinitions/Close.svg"));
		builder.AddAttribute(78, "alt", Localizer["Delete"].Value);
		builder.AddAttribute(79, "class", "parameters-table__delete-icon");
		builder.AddAttribute(80, CssScope);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(81, "\n\n\t");

		builder.OpenElement(82, "input");
		// Hidden field that returns Description with the row's other inputs, both on a full form
		// post and on the htmx row posts that include this row.
		builder.AddAttribute(83, "name", $"{fieldPrefix}.{nameof(WorkDefinitionParamViewModel.Description)}");
		builder.AddAttribute(84, "type", "hidden");
		builder.AddAttribute(85, "value", ParameterViewModel.Description);
		builder.AddAttribute(86, CssScope);
		builder.CloseElement();

		builder.CloseElement();
	}
}

/*
 * A string-valued form input that shows a list of choices from Items and writes the chosen one
 * back through the bound value. Selecting an item sets CurrentValueAsString and hides the list.
 * Clearing sets an empty string. Any text is accepted as the value without a parse error. While
 * IsVisible is true, each render ends by focusing the items container.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Logging;

namespace Master.Pages.Common.Combobox;

public partial class InputCombobox : InputBase<string>
{
    private bool IsVisible { get; set; }

    [Parameter]
    public List<string>? Items { get; set; }

    [Parameter]
    public string? DefaultValue { get; set; }

    [Inject]
    private ILogger<InputCombobox> Logger { get; set; } = null!;

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = null!;

    public ElementReference? ComboboxItemsContainer { get; set; } = null;

    private void SelectValueAsync(string item)
    {
        CurrentValueAsString = item;
        IsVisible = false;
    }

    private void OnClearSearchClick()
    {
        // The empty string is written only when a value exists, so clearing an unset field leaves
        // it null. The list is hidden either way.
        if (Value is not null) CurrentValueAsString = "";

        IsVisible = false;
    }

    private void HandleEscape(KeyboardEventArgs e)
    {
        // Only the Escape key changes state here, and all other keys are ignored.
        switch (e.Key)
        {
            case "Escape":
                IsVisible = true;
                return;
        }
    }

    /// <summary>
    /// Parsing always succeeds and passes the text through unchanged, so any errors must come from
    /// the edit context's other validators.
    /// </summary>
    protected override bool TryParseValueFromString(string? value, out string? result, out string? validationErrorMessage)
    {
        result = value;
        validationErrorMessage = null;
        return true;
    }

    /// <summary>
    /// Runs after every render, not only the first, so focus moves to the container again each time
    /// the component re-renders while visible and the reference has been captured.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (IsVisible)
        {
            if (ComboboxItemsContainer.HasValue)
                await ComboboxItemsContainer.Value.FocusAsync();
        }
    }
}

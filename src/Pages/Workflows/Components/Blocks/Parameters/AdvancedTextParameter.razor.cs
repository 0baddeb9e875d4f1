/*
 * Renders one workflow text parameter as a labelled single-row rich-text editor and connects it to
 * the surrounding form validation. Editor edits come in through ValueChanged, which writes the
 * HTML into the parameter state, keeps the plain text for validation, notifies the EditContext and
 * raises ParameterStateChanged. When a cascaded EditContext exists, initialization creates a
 * message store and subscribes ValidateField to validation requests, and Dispose removes that
 * subscription. The editor calls back into SetupInitialValue after it renders, to load the stored
 * HTML, and into RequestValues for dropdown entries merged from three lookup sources.
 */
using System.Linq.Expressions;
using Master.Pages.Workflows.Components.QuillTextEditor;
using Master.Shared;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using static Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions.ActivityParameterState;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.Services.WorkflowsUI.Dropdowns;
using DropdownEntry = Master.Services.WorkflowsUI.Dropdowns.DropdownEntry;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace Master.Pages.Workflows.Components.Blocks.Parameters;

public class AdvancedTextParameter : ParameterComponentBase, IDisposable
{
    [Parameter]
    public AdvancedText ParameterState { get; set; }

    [Parameter]
    public EventCallback<AdvancedText> ParameterStateChanged { get; set; }

    [Inject]
    private IHtmlLocalizer<SharedResource> SharedLocalizer { get; set; }

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; }

    [Inject]
    private IDropdownLookupService DropdownLookupService { get; set; }

    /// <summary>
    /// Filled by the reference capture in BuildRenderTree, so it stays null until the editor has
    /// rendered once; SetupInitialValue checks for that.
    /// </summary>
    private QuillTextEditor.QuillTextEditor _quillTextEditor;
    /// <summary>
    /// Holds the editor's plain text, not its HTML, because the validation pattern is matched
    /// against text; it starts empty, so validating before any edit tests an empty string.
    /// </summary>
    private string _textToValidate = string.Empty;
    private ValidationMessageStore _messageStore;
    private FieldIdentifier _fieldIdentifier;
    /// <summary>
    /// Kept in a field so Dispose can unsubscribe the very same delegate instance that was added.
    /// </summary>
    private EventHandler<ValidationRequestedEventArgs> _validationRequestedHandler;

    [CascadingParameter] private EditContext EditContext { get; set; }

    protected override void OnInitialized()
    {
        // Without a cascaded EditContext no validation is wired up; the store and handler stay
        // null, and ValidateField and Dispose test for that.
        if (EditContext == null)
        {
            return;
        }

        _messageStore = new ValidationMessageStore(EditContext);
        // Built on the ParameterState object seen at initialization; ValueChanged sets properties
        // on that same object instead of replacing it.
        _fieldIdentifier = new FieldIdentifier(ParameterState, nameof(ParameterState.Value));
        _validationRequestedHandler = (_, _) => ValidateField();
        EditContext.OnValidationRequested += _validationRequestedHandler;
    }

    public void Dispose()
    {
        if (EditContext != null && _validationRequestedHandler != null)
        {
            EditContext.OnValidationRequested -= _validationRequestedHandler;
        }
    }

    private async Task ValueChanged(QuillTextEditor.QuillTextEditor.QuillEditorContent editorContent)
    {
        // Both Value and DisplayValue receive the HTML, so the shown value matches the stored
        // markup.
        ParameterState.Value = editorContent.HtmlContent;
        ParameterState.DisplayValue = editorContent.HtmlContent;
        _textToValidate = editorContent.TextContent;
        // Marks the field as modified in the form before the parent is told about the new state.
        EditContext?.NotifyFieldChanged(_fieldIdentifier);
        await ParameterStateChanged.InvokeAsync(ParameterState);
    }

    private async Task SetupInitialValue()
    {
        if (_quillTextEditor != null)
        {
            // A null value is loaded as an empty paragraph, so the editor always gets a valid HTML
            // document.
            await _quillTextEditor.LoadHtmlContent(ParameterState.Value ?? "<p></p>");
        }

        StateHasChanged();
    }

    private void ValidateField()
    {
        if (_messageStore == null || EditContext == null)
        {
            return;
        }

        // Clearing first means each validation pass replaces earlier messages for this field
        // instead of adding to them.
        _messageStore.Clear(_fieldIdentifier);

        // Trailing CR and LF are removed because the editor's text may end in a newline; with a
        // pattern of ^\d+$ the text "12\n" becomes "12" and matches. A null Pattern gives null
        // rather than false, so no message is added.
        if (ParameterState.Pattern?.IsMatch(_textToValidate.TrimEnd('\r', '\n')) == false)
        {
            // Falls back to a shared default key when the parameter names no message key.
            var message = SharedLocalizer[ParameterState.ValidationMessageKey ?? "DefaultValidationMessage"].Value;
            _messageStore.Add(_fieldIdentifier, message);
        }

        // Makes the ValidationMessage rendered below re-read the store.
        EditContext.NotifyValidationStateChanged();
    }

    private async Task<List<DropdownEntry>> RequestValues()
    {
        // Block results are looked up only when the parent has a model, because its Id identifies
        // the block; otherwise that part is empty.
        var blockEntries = ParentComponent.Model == null
            ? []
            : await DropdownLookupService.FetchDropdownValuesAsync(
                new DropdownDataLookupSource.BlockResults(ParentComponent.Model.Id), true,
                new Dictionary<string, ActivityDefinition>(), CancellationToken.None);

        var dataEntries = await DropdownLookupService.FetchDropdownValuesAsync(
            new DropdownDataLookupSource.RpaParameter(), true,
            new Dictionary<string, ActivityDefinition>(), CancellationToken.None);

        var workflowEntries = await DropdownLookupService.FetchDropdownValuesAsync(
            new DropdownDataLookupSource.WorkflowParameter(), true,
            new Dictionary<string, ActivityDefinition>(), CancellationToken.None);

        // Keeps source order, block entries first, then RPA and workflow parameters; duplicates
        // across sources are not removed.
        List<DropdownEntry> merged = [..blockEntries, ..dataEntries, ..workflowEntries];

        return merged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row mb-3");

        builder.OpenElement(2, "label");
        // Adds the required class only for required parameters; otherwise an empty string is
        // appended.
        builder.AddAttribute(3, "class", "col-3 col-form-label form-label " + (ParameterState.DisplayMetadata.IsRequired ? "required" : ""));
        builder.AddAttribute(4, "for", "parameter-" + ParameterState.Name);
        if (ParameterState.DisplayMetadata.DisplayNameAsIs)
        {
            builder.AddContent(5, ParameterState.Name);
        }
        else
        {
            builder.AddContent(6, (string)Localizer[ParameterState.DisplayMetadata.ParameterLocalizedKey]);
        }
        builder.CloseElement();

        builder.AddMarkupContent(7, "\n    ");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "col-9");
        builder.OpenComponent<QuillTextEditor.QuillTextEditor>(10);
        builder.AddComponentParameter(11, "OnTextChanged",
            EventCallback.Factory.Create<QuillTextEditor.QuillTextEditor.QuillEditorContent>(this, ValueChanged));
        // The editor calls this after rendering, which is when the captured reference can receive
        // the initial HTML.
        builder.AddComponentParameter(12, "OnFinishRender", (Func<Task>)SetupInitialValue);
        builder.AddComponentParameter(13, "OnItemsRequested", (Func<Task<List<DropdownEntry>>>)RequestValues);
        builder.AddComponentParameter(14, "ToolbarCssClass", "hidden");
        builder.AddComponentParameter(15, "EditorCssClass", "one-row-editor");
        builder.AddComponentParameter(16, "Placeholder", (string)Localizer["ActivityParameter_Placeholder"]);
        builder.AddComponentParameter(17, "PasteOnlyPalinTextFromClipboard", ParameterState.PasteOnlyPlainTextFromClipboard);
        builder.AddAttribute(18, "ToolbarContent", (RenderFragment)(_ => { }));
        builder.AddComponentReferenceCapture(19, value => _quillTextEditor = (QuillTextEditor.QuillTextEditor)value);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(20, "\n\t");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "col-9 offset-3 mt-2 text-danger");
        builder.OpenComponent<ValidationMessage<string>>(23);
        // Same object and member name as the FieldIdentifier from OnInitialized, so messages added
        // by ValidateField show here.
        builder.AddComponentParameter(24, "For", (Expression<Func<string>>)(() => ParameterState.Value));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }
}

/*
 * Renders a Quill-based rich-text editor for an email-body parameter and reports each edit to the
 * parent as a new RichText record. The editor is wired through callbacks: it calls
 * SetupInitialValue once it has rendered, ValueChanged on each edit, and RequestValues when it
 * needs entries to insert. The stored HTML can reach the editor only through the captured
 * component reference, so loading depends on that capture having run. ParameterState is never
 * changed here; the parent receives a copy and must bind it back.
 */
using Master.Pages.Workflows.Components.QuillTextEditor;
using Master.Shared;
using static Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions.ActivityParameterState;
using Master.Services.WorkflowsUI.Dropdowns;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.Workflows.Contracts.Models;
namespace Master.Pages.Workflows.Components.Blocks.Parameters;
public class RichTextParameter : ParameterComponentBase
{
    /// <summary>
    /// Set by the reference capture at the end of BuildRenderTree, so it stays null until the first
    /// render has been applied.
    /// </summary>
    private QuillTextEditor.QuillTextEditor? _quillTextEditor;
    [Parameter]
    public RichText ParameterState { get; set; } = null!;
    [Parameter]
    public EventCallback<RichText> ParameterStateChanged { get; set; }
    [Inject] private IDropdownLookupService DropdownLookupService { get; set; } = null!;
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;
    /// <summary>
    /// Builds a copy with the record's with-expression, storing the HTML as Value and the editor's
    /// plain Content as DisplayValue, then hands it to the two-way binding callback.
    /// </summary>
    private async Task ValueChanged(QuillTextEditor.QuillTextEditor.QuillEditorContent editorContent)
    {
        await ParameterStateChanged.InvokeAsync(ParameterState with { Value = editorContent.HtmlContent, DisplayValue = editorContent.Content });
    }
    /// <summary>
    /// Runs when the editor reports it has finished rendering. A null Value loads an empty
    /// paragraph so the editor starts blank. If the reference is still null, nothing is loaded, but
    /// the component still re-renders.
    /// </summary>
    private async Task SetupInitialValue()
    {
        if (_quillTextEditor != null)
        {
            await _quillTextEditor.LoadHtmlContent(ParameterState.Value ?? "<p></p>");
        }
        StateHasChanged();
    }
    /// <summary>
    /// Gathers insertable entries from three sources in a fixed order: results of blocks for the
    /// parent's model, then RPA parameters, then workflow parameters. With no model, the block
    /// lookup is skipped and counts as empty. For example, 0 block, 3 RPA and 2 workflow entries
    /// give a list of 5 that starts with the RPA ones. The lookups run one after another and cannot
    /// be cancelled.
    /// </summary>
    private async Task<List<DropdownEntry>> RequestValues()
    {
        var blockEntries = ParentComponent.Model == null ? new List<DropdownEntry>() : await DropdownLookupService.FetchDropdownValuesAsync(new DropdownDataLookupSource.BlockResults(ParentComponent.Model.Id), true, new Dictionary<string, ActivityDefinition>(), CancellationToken.None);
        var dataEntries = await DropdownLookupService.FetchDropdownValuesAsync(new DropdownDataLookupSource.RpaParameter(), true, new Dictionary<string, ActivityDefinition>(), CancellationToken.None);
        var completeEntries = await DropdownLookupService.FetchDropdownValuesAsync(new DropdownDataLookupSource.WorkflowParameter(), true, new Dictionary<string, ActivityDefinition>(), CancellationToken.None);
        // The capacity is the exact total, so the three AddRange calls never resize the list.
        var entries = new List<DropdownEntry>(blockEntries.Count + dataEntries.Count + completeEntries.Count);
        entries.AddRange(blockEntries);
        entries.AddRange(dataEntries);
        entries.AddRange(completeEntries);
        return entries;
    }
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When IsRequired is false, the class ends in a trailing space, which the browser ignores.
        var labelClass = "col-3 col-form-label form-label " + (ParameterState.DisplayMetadata.IsRequired ? "required" : "");
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row mb-3");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", labelClass);
        // The label always uses the email-body key; it is not taken from the parameter's metadata.
        builder.AddContent(4, Localizer["EmailBody_Label"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(5, "\n");

        // Quill binds toolbar controls by their ql- class names. The header select offers a blank
        // default plus levels 1 to 5, followed by groups for inline styles, colours, lists and
        // links.
        RenderFragment toolbarContent = toolbar =>
        {
            toolbar.OpenElement(15, "select");
            toolbar.AddAttribute(16, "class", "ql-header");
            toolbar.OpenElement(17, "option");
            toolbar.AddAttribute(18, "selected");
            toolbar.CloseElement();
            toolbar.AddMarkupContent(19, "\n                ");
            toolbar.OpenElement(20, "option");
            toolbar.AddAttribute(21, "value", "1");
            toolbar.CloseElement();
            toolbar.AddMarkupContent(22, "\n                ");
            toolbar.OpenElement(23, "option");
            toolbar.AddAttribute(24, "value", "2");
            toolbar.CloseElement();
            toolbar.AddMarkupContent(25, "\n                ");
            toolbar.OpenElement(26, "option");
            toolbar.AddAttribute(27, "value", "3");
            toolbar.CloseElement();
            toolbar.AddMarkupContent(28, "\n                ");
            toolbar.OpenElement(29, "option");
            toolbar.AddAttribute(30, "value", "4");
            toolbar.CloseElement();
            toolbar.AddMarkupContent(31, "\n                ");
            toolbar.OpenElement(32, "option");
            toolbar.AddAttribute(33, "value", "5");
            toolbar.CloseElement();
            toolbar.CloseElement();
            toolbar.AddMarkupContent(34, "\n            ");
            toolbar.AddMarkupContent(35, "<span class=\"ql-formats\"><button class=\"ql-bold\"></button>\n                <button class=\"ql-italic\"></button>\n                <button class=\"ql-underline\"></button>\n                <button class=\"ql-strike\"></button></span>\n            ");
            toolbar.AddMarkupContent(36, "<span class=\"ql-formats\"><select class=\"ql-color\"></select>\n                <select class=\"ql-background\"></select></span>\n            ");
            toolbar.AddMarkupContent(37, "<span class=\"ql-formats\"><button class=\"ql-list\" value=\"ordered\"></button>\n                <button class=\"ql-list\" value=\"bullet\"></button></span>\n            ");
            toolbar.AddMarkupContent(38, "<span class=\"ql-formats\"><button class=\"ql-link\"></button></span>");
        };

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "row mb-3");
        builder.AddAttribute(8, "style", "padding: 0 calc(var(--bs-gutter-x) * .5);");
        // Parameters are passed by name as strings, so each must match a parameter the editor
        // declares, or Blazor throws when it sets them.
        builder.OpenComponent<QuillTextEditor.QuillTextEditor>(9);
        builder.AddComponentParameter(10, "OnTextChanged", EventCallback.Factory.Create<QuillTextEditor.QuillTextEditor.QuillEditorContent>(this, ValueChanged));
        builder.AddComponentParameter(11, "OnFinishRender", new Func<Task>(SetupInitialValue));
        builder.AddComponentParameter(12, "OnItemsRequested", new Func<Task<List<DropdownEntry>>>(RequestValues));
        builder.AddComponentParameter(13, "Placeholder", Localizer["ActivityParameter_Placeholder"].Value);
        builder.AddComponentParameter(14, "ToolbarContent", toolbarContent);
        // Keeps the rendered editor instance so SetupInitialValue can call LoadHtmlContent on it.
        builder.AddComponentReferenceCapture(39, reference => _quillTextEditor = (QuillTextEditor.QuillTextEditor)reference);
        builder.CloseComponent();
        builder.CloseElement();
    }
}

/*
 * Hosts a rich-text editor whose editing runs in a JavaScript module, with its public methods and
 * JS callbacks bridging .NET and that module. BuildRenderTree emits the toolbar and editor divs
 * and captures their element references. After the first render, the module is imported and the
 * editor is created on those elements, and then the OnFinishRender callback runs. Later calls pass
 * the editor element so the module can find the instance, and each call quietly does nothing until
 * the module exists. The script calls back through a DotNetObjectReference to report content
 * changes and to ask for filtered dropdown entries.
 */
using Master.Services.WorkflowsUI.Dropdowns;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.JSInterop;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Pages.Workflows.Components.QuillTextEditor;

public sealed class QuillTextEditor : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Stays null until the first render has finished importing the module, and every public method
    /// checks it so that calls made earlier return null or do nothing.
    /// </summary>
    private IJSObjectReference? _module = null;

    /// <summary>
    /// Export names that must match the functions exported by the script module, because a mismatch
    /// only fails at runtime when the JS call is made.
    /// </summary>
    private const string CreateQuillMethodName                = "createQuill";
    private const string GetQuillTextMethodName               = "getQuillText";
    private const string GetQuillHtmlMethodName               = "getQuillHTML";
    private const string GetQuillEncodedHtmlMethodName        = "getQuillEncodedHTML";
    private const string GetQuillContentMethodName            = "getQuillContent";
    private const string LoadQuillContentMethodName           = "loadQuillContent";
    private const string LoadQuillHtmlContentMethodName       = "loadQuillHTMLContent";
    private const string InsertQuillTextMethodName            = "insertQuillText";
    private const string EnableQuillEditorMethodName          = "enableQuillEditor";

    private const string ScriptModulePath                     = "./Pages/Workflows/Components/QuillTextEditor/QuillTextEditor.razor.js?v=3.2.2";
    /// <summary>
    /// Added as a valueless attribute on each hand-built div so that the component's scoped CSS
    /// selectors also match these elements.
    /// </summary>
    private const string CssScopeAttribute                    = "b-6d381hfp16";

    /// <summary>
    /// Both element references are filled by render-time captures, so they hold values only after
    /// the first BuildRenderTree and are first read in OnAfterRenderAsync.
    /// </summary>
    private ElementReference?                         _quillElement;
    /// <summary>
    /// Created in OnInitialized and handed to createQuill, which lets the script invoke the
    /// JSInvokable methods on this instance; it is disposed with the component.
    /// </summary>
    private DotNetObjectReference<QuillTextEditor>?   _quillRef;
    private ElementReference?                         _toolBar;

    [Parameter]
    public RenderFragment? ToolbarContent { get; set; }

    /// <summary>
    /// ReadOnly and the other editor options are sent only once, inside createQuill on the first
    /// render, so changing them later has no effect on the editor; use EnableEditor to toggle
    /// editing afterwards.
    /// </summary>
    [Parameter]
    public bool ReadOnly { get; set; }

    [Parameter]
    public string Placeholder { get; set; } = "Compose an epic...";

    [Parameter]
    public string Theme { get; set; } = "snow";

    [Parameter]
    public string[]? Formats { get; set; }

    [Parameter]
    public bool PasteOnlyPalinTextFromClipboard { get; set; }

    [Parameter]
    public string DebugLevel { get; set; } = "info";

    [Parameter]
    public bool BottomToolbar { get; set; }

    [Parameter]
    public bool Syntax { get; set; }

    [Parameter]
    public string EditorCssClass { get; set; } = string.Empty;

    [Parameter]
    public string EditorCssStyle { get; set; } = "padding: 0;";

    [Parameter]
    public string ToolbarCssClass { get; set; } = string.Empty;

    [Parameter]
    public string ToolbarCssStyle { get; set; } = string.Empty;

    [Parameter]
    public EventCallback<QuillEditorContent> OnTextChanged { get; set; }

    /// <summary>
    /// Awaited after the editor has been created, which makes it the point where a parent can
    /// safely call LoadContent or LoadHtmlContent.
    /// </summary>
    [Parameter, EditorRequired]
    public Func<Task>?                                    OnFinishRender      { get; set; }

    /// <summary>
    /// Called on each search request from the script, so it should return the full candidate list;
    /// filtering by the search term happens in OnQuillItemsRequested.
    /// </summary>
    [Parameter, EditorRequired]
    public Func<Task<List<DropdownEntry>>>?               OnItemsRequested    { get; set; }

    [Inject]
    private IJSRuntime          JsRuntime           { get; set; } = null!;

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = null!;

    /// <summary>
    /// The JSDisconnectedException is swallowed because the JS side may already be gone when the
    /// component is torn down, and the module then cannot be released anyway.
    /// </summary>
    async ValueTask IAsyncDisposable.DisposeAsync()
    {
         _quillRef?.Dispose();

        if (_module is not null)
            try
            {
                 await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        _quillRef = DotNetObjectReference.Create(this);
    }

    /// <summary>
    /// The module import and createQuill are done only on the first render because the element
    /// references are set during rendering and the editor must be created just once.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _module = await JsRuntime.InvokeAsync<IJSObjectReference>(
                "import", ScriptModulePath);

            await _module.InvokeAsync<object>(
                CreateQuillMethodName,
                _quillElement,
                _toolBar,
                ReadOnly,
                Placeholder,
                Theme,
                Formats,
                DebugLevel,
                Syntax,
                PasteOnlyPalinTextFromClipboard,
                _quillRef);

             await OnFinishRender!();
        }
    }

    /// <summary>
    /// Each getter has a CancellationToken overload. The overload without a token passes
    /// CancellationToken.None, so it can only stop through the JS interop's own timeout, if one
    /// applies.
    /// </summary>
    public async Task<string?> GetText()
    {
        if (_module is null)
        {
            return null;
        }

        var result = await _module.InvokeAsync<string>(GetQuillTextMethodName, CancellationToken.None, _quillElement);

        return result;
    }

    public async Task<string?> GetText(CancellationToken cancellationToken)
    {
        if (_module is null)
        {
            return null;
        }

        var result = await _module.InvokeAsync<string>(GetQuillTextMethodName, cancellationToken, _quillElement);

        return result;
    }

    public async Task<string?> GetHtml()
    {
        if (_module is null)
        {
            return null;
        }

        var result = await _module.InvokeAsync<string>(GetQuillHtmlMethodName, CancellationToken.None, _quillElement);

        return result;
    }

    public async Task<string?> GetHtml(CancellationToken cancellationToken)
    {
        if (_module is null)
        {
            return null;
        }

        var result = await _module.InvokeAsync<string>(GetQuillHtmlMethodName, cancellationToken, _quillElement);

        return result;
    }

    /// <summary>
    /// Fetches the encoded HTML as a stream reference instead of a string, which avoids a large
    /// single interop message. The caller receives the reference and handles reading and releasing
    /// it.
    /// </summary>
    public async Task<IJSStreamReference?> GetHtmlAsStream()
    {
        if (_module is null)
        {
            return null;
        }

        var result = await _module.InvokeAsync<IJSStreamReference>(GetQuillEncodedHtmlMethodName, CancellationToken.None, _quillElement);

        return result;
    }

    public async Task<IJSStreamReference?> GetHtmlAsStream(CancellationToken cancellationToken)
    {
        if (_module is null)
        {
            return null;
        }

        var result = await _module.InvokeAsync<IJSStreamReference>(GetQuillEncodedHtmlMethodName, cancellationToken, _quillElement);

        return result;
    }

    /// <summary>
    /// Returns whatever getQuillContent serialises as a string, the same form that LoadContent
    /// later accepts.
    /// </summary>
    public async Task<string?> GetContent()
    {
        if (_module is null)
        {
            return null;
        }

        var content = await _module.InvokeAsync<string>(GetQuillContentMethodName, CancellationToken.None, _quillElement);

        return content;
    }

    public async Task<string?> GetContent(CancellationToken cancellationToken)
    {
        if (_module is null)
        {
            return null;
        }

        var content = await _module.InvokeAsync<string>(GetQuillContentMethodName, cancellationToken, _quillElement);

        return content;
    }

    public async Task LoadContent(string content)
    {
        if (_module is null)
        {
            return;
        }

        await _module.InvokeAsync<object>(LoadQuillContentMethodName, CancellationToken.None, _quillElement, content);
    }

    public async Task LoadContent(string content, CancellationToken cancellationToken)
    {
        if (_module is null)
        {
            return;
        }

        await _module.InvokeAsync<object>(LoadQuillContentMethodName, cancellationToken, _quillElement, content);
    }

    /// <summary>
    /// Unlike LoadContent, this takes HTML markup and hands it to loadQuillHTMLContent.
    /// </summary>
    public async Task LoadHtmlContent(string quillHtmlContent)
    {
        if (_module is null)
        {
            return;
        }

        await _module.InvokeAsync<object>(LoadQuillHtmlContentMethodName, CancellationToken.None, _quillElement, quillHtmlContent);
    }

    public async Task LoadHtmlContent(string quillHtmlContent, CancellationToken cancellationToken)
    {
        if (_module is null)
        {
            return;
        }

        await _module.InvokeAsync<object>(LoadQuillHtmlContentMethodName, cancellationToken, _quillElement, quillHtmlContent);
    }

    public async Task InsertText(string text)
    {
        if (_module is null)
        {
            return;
        }

        await _module.InvokeAsync<object>(InsertQuillTextMethodName, CancellationToken.None, _quillElement, text);
    }

    public async Task InsertText(string text, CancellationToken cancellationToken)
    {
        if (_module is null)
        {
            return;
        }

        await _module.InvokeAsync<object>(InsertQuillTextMethodName, cancellationToken, _quillElement, text);
    }

    /// <summary>
    /// Lets callers switch editing on or off at runtime, because the initial ReadOnly value is
    /// never sent again.
    /// </summary>
    public async Task EnableEditor(bool mode)
    {
        if (_module is null)
        {
            return;
        }

        await _module.InvokeAsync<object>(EnableQuillEditorMethodName, CancellationToken.None, _quillElement, mode);
    }

    public async Task EnableEditor(bool mode, CancellationToken cancellationToken)
    {
        if (_module is null)
        {
            return;
        }

        await _module.InvokeAsync<object>(EnableQuillEditorMethodName, cancellationToken, _quillElement, mode);
    }

    /// <summary>
    /// Invoked by the script on each change. It makes three separate round trips, to get the
    /// content, the HTML and the plain text, and replaces any null result with an empty string
    /// before raising OnTextChanged.
    /// </summary>
    [JSInvokable]
    public async Task OnQuillContentChanged()
    {
        if (_module is null)
        {
            return;
        }

        var content     = await GetContent()  ?? string.Empty;
        var htmlContent = await GetHtml() ?? string.Empty;
        var textContent = await GetText() ?? string.Empty;

        await OnTextChanged.InvokeAsync(new QuillEditorContent(content, htmlContent, textContent));
    }

    /// <summary>
    /// Invoked by the script while the user types a search term. It returns an empty list before
    /// the module exists, and otherwise filters and converts the entries supplied by
    /// OnItemsRequested.
    /// </summary>
    [JSInvokable]
    public async Task<List<QuillInteropParameterDto>> OnQuillItemsRequested(string searchTerm)
    {
        if (_module is null)
        {
            return [];
        }

        var itemsTobeDisplayed = await OnItemsRequested!();

        // Keeps entries whose Title contains the term, ignoring case, so "ann" matches "Joanna".
        // An empty term matches every entry. The first matching switch arm decides the source
        // type, and any other DropdownEntry kind becomes Static with all three result properties
        // left null.
        return itemsTobeDisplayed
            .Where(item => item.Title.Contains(searchTerm, StringComparison.OrdinalIgnoreCase))
            .Select(x => x switch
            {
                DropdownEntry.IdTitle itnum => new QuillInteropParameterDto(ParameterValueSourceType.GotFromListByBusinessEntityId)
                {
                    IdResult = itnum
                },
                DropdownEntry.GuidQualifiedTitle emplcas => new QuillInteropParameterDto(ParameterValueSourceType.GotFromListByQualifiedBusinessEntityId)
                {
                    GuidResult = emplcas
                },
                DropdownEntry.GuidTitle emplcbr => new QuillInteropParameterDto(ParameterValueSourceType.GotFromListByIdProperty)
                {
                    GuidTitleResult = emplcbr
                },
                
                _ => new QuillInteropParameterDto(ParameterValueSourceType.Static)
            }).ToList();
    }

    /// <summary>
    /// Sequence numbers are fixed per source position, and the top and bottom toolbar branches use
    /// different ranges, so the diff can tell them apart when BottomToolbar changes. Only one
    /// toolbar is emitted, and both write into _toolBar.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!BottomToolbar)
        {
            // The toolbar div comes before the editor div here, so the toolbar renders above the
            // editor when BottomToolbar is false.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", ToolbarCssClass);
            builder.AddAttribute(2, "id", "QuillToolBar");
            builder.AddAttribute(3, "style", ToolbarCssStyle);
            builder.AddAttribute(4, CssScopeAttribute);
            builder.AddElementReferenceCapture(5, reference => _toolBar = reference);
            builder.AddContent(6, ToolbarContent);
            builder.CloseElement();
        }

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", EditorCssClass);
        builder.AddAttribute(9, "id", "QuillEditor");
        builder.AddAttribute(10, "style", EditorCssStyle);
        builder.AddAttribute(11, CssScopeAttribute);
        builder.AddElementReferenceCapture(12, reference => _quillElement = reference);
        builder.CloseElement();

        // With BottomToolbar true, the same toolbar markup is emitted after the editor div with
        // its own id and sequence numbers.
        if (BottomToolbar)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", ToolbarCssClass);
            builder.AddAttribute(15, "id", "QuillBottomToolbar");
            builder.AddAttribute(16, "style", ToolbarCssStyle);
            builder.AddAttribute(17, CssScopeAttribute);
            builder.AddElementReferenceCapture(18, reference => _toolBar = reference);
            builder.AddContent(19, ToolbarContent);
            builder.CloseElement();
        }
    }
    
    /// <summary>
    /// Payload for OnTextChanged, holding the same editor state in three forms: serialised content,
    /// HTML and plain text.
    /// </summary>
    public record QuillEditorContent(string Content, string HtmlContent, string TextContent);

    /// <summary>
    /// Returned to the script for each matching dropdown entry. SourceType shows which one of the
    /// result properties is set, and none is set for Static.
    /// </summary>
    public record QuillInteropParameterDto(ParameterValueSourceType SourceType)
    {
        public DropdownEntry.IdTitle?               IdResult                { get; init; }

        public DropdownEntry.GuidQualifiedTitle?    GuidResult              { get; init; }

        public DropdownEntry.GuidTitle?             GuidTitleResult         { get; init; }
    }
}

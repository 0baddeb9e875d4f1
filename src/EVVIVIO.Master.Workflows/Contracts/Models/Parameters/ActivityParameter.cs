using System.Text.RegularExpressions;

namespace EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

/// <summary>
/// A parameter of an activity as stored in a workflow, one record for each kind of editor.
/// </summary>
public abstract record ActivityParameter(string Name, bool IsRequired = false)
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public bool DisplayOnBlock { get; init; }
    public bool DisplayNameAsIs { get; init; }

    public record ActivityResultPropParameter(string Name, bool IsRequired = false) : ActivityParameter(Name, IsRequired)
    {
        public ActivityResultParameter Value { get; init; }
    }

    public record AdvancedTextParameter(string Name, bool IsRequired = false) : ActivityParameter(Name, IsRequired)
    {
        public string Value { get; init; }
        public string DefaultValue { get; init; }
        public int? MaxLength { get; init; }
        public Regex Pattern { get; init; }
        public string ValidationMessageKey { get; init; }
        public bool PasteOnlyPlainTextFromClipboard { get; init; }
    }

    public record BooleanParameter(string Name, bool IsRequired = false) : ActivityParameter(Name, IsRequired)
    {
        public bool? Value { get; init; }
        public bool? DefaultValue { get; init; }
    }

    public record ChildRunWorkActivityParameter(string Name, bool IsRequired, bool ShowChildTaskParams) : ActivityParameter(Name, IsRequired)
    {
        public Guid TargetActivityId { get; init; }
    }

    public record ConditionParameter(string Name, bool IsRequired, ActivityResultParameter ActivityResult, ComparisonOperators Operator)
        : ActivityParameter(Name, IsRequired)
    {
        public string ComparisonValue { get; init; }
    }

    public record DateTimeParameter(string Name, bool IsRequired = false) : ActivityParameter(Name, IsRequired)
    {
        public DateTime? Value { get; init; }
        public DateTime? DefaultValue { get; init; }
    }

    public record EmailFilterParameter(string Name, bool IsRequired, EmailFilterConditions FilterField) : ActivityParameter(Name, IsRequired)
    {
        public string ComparisonValue { get; init; }
    }

    public record MultilineTextParameter(string Name, bool IsRequired = false) : ActivityParameter(Name, IsRequired)
    {
        public string Value { get; init; }
        public string DefaultValue { get; init; }
        public int? MaxLength { get; init; }
    }

    public record MultisourceParameter(string Name, bool IsRequired, ParameterSourceTypes ValueSourceType, bool AllowClear = false)
        : ActivityParameter(Name, IsRequired)
    {
        public string Value { get; init; }
        public ActivityResultParameter ActivityResult { get; init; }
        public bool IsNameEditable { get; init; }
    }

    public record PlainNumberParameter(string Name, bool IsRequired = false) : ActivityParameter(Name, IsRequired)
    {
        public int? Value { get; init; }
        public int? DefaultValue { get; init; }
        public int? Min { get; init; }
        public int? Max { get; init; }
    }

    public record PlainTextParameter(string Name, bool IsRequired = false, int? MaxLength = null, bool? AllowClear = null)
        : ActivityParameter(Name, IsRequired)
    {
        public string Value { get; init; }
        public string DefaultValue { get; init; }
    }

    public record RichTextParameter(string Name, bool IsRequired = false) : ActivityParameter(Name, IsRequired)
    {
        public string Value { get; init; }
        public string DefaultValue { get; init; }
        public int? MaxLength { get; init; }
    }

    public record SecureTextParameter(string Name, bool IsRequired = false) : ActivityParameter(Name, IsRequired)
    {
        public string Value { get; init; }
        public int? MaxLength { get; init; }
    }

    public record SelectorParameter<T>(string Name, bool IsRequired, ParameterSourceTypes ValueSourceType, bool AllowClear = false, bool AllowCustomText = false)
        : ActivityParameter(Name, IsRequired)
        where T : SelectorData, new()
    {
        public T Value { get; init; }
    }
}

/*
 * Wraps each workflow activity parameter model in a mutable view-state record for the canvas, and
 * converts that state back into a model. CreateFromActivityParameter picks a nested record by the
 * parameter's runtime type. Each nested constructor copies the id, name, value and display
 * metadata, turning the value into the string held in Value or into a type-specific property.
 * ToActivityParameter reverses this, parsing strings back, so edits made in the view reach the
 * model only through that call. Each state starts with a new Guid from the base entity, which the
 * constructors that take a model replace with the model's own Id.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using Master.Services.WorkflowsUI.Dropdowns;
using Master.Store.Models;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;

/// <summary>
///     View state of an <see cref="IParameter" />.
///     Contains parameter itself and its current state in the view.
/// </summary>
public abstract record ActivityParameterState(
    string Name,
    ActivityDataTypes Type,
    ParameterDisplayMetadata DisplayMetadata,
    string? DisplayValue = null,
    string? Value = null,
    string? Description = null)
    : FluxorEntity<Guid>(Guid.NewGuid())
{
    /// <summary>
    /// The positional parameters are redeclared as settable properties initialised from themselves,
    /// so a state can be changed in place rather than only through with-expressions.
    /// </summary>
    public string Name { get; set; } = Name;
    public ActivityDataTypes Type { get; set; } = Type;
    public ParameterDisplayMetadata DisplayMetadata { get; set; } = DisplayMetadata;
    public string? Value { get; set; } = Value;
    public string? DisplayValue { get; set; } = DisplayValue;
    public string? Description { get; set; } = Description;
    /// <summary>
    /// Among the nested records only Checkbox assigns this; the other types fold their default into
    /// Value at construction instead.
    /// </summary>
    public string? DefaultValue { get; set; }

    /// <summary>
    /// Each nested record builds its matching model type from its current state; Undefined throws
    /// instead of returning.
    /// </summary>
    public abstract ActivityParameter? ToActivityParameter();

    public static ActivityParameterState CreateFromActivityParameter(ActivityParameter parameter)
    {
        // Dispatch is by runtime type, and selector parameters are matched per closed generic
        // type. A SelectorParameter over any SelectorData type not listed here, or any other
        // unlisted parameter type, throws ArgumentOutOfRangeException. Undefined is never produced
        // by this factory.
        return parameter switch
        {
            ActivityParameter.ActivityResultPropParameter ar => new ResultProp(ar),
            ActivityParameter.AdvancedTextParameter p => new AdvancedText(p),
            ActivityParameter.BooleanParameter b => new Checkbox(b),
            ActivityParameter.ChildRunWorkActivityParameter rw => new ChildTaskInfo(rw),
            ActivityParameter.ConditionParameter p => new Condition(p),
            ActivityParameter.DateTimeParameter p => new DatePicker(p),
            ActivityParameter.EmailFilterParameter p => new Filter(p),
            ActivityParameter.MultilineTextParameter p => new MultilinePlainText(p),
            ActivityParameter.MultisourceParameter p => new MultipleSourcesPicker(p), 
            ActivityParameter.PlainNumberParameter p => new PlainNumber(p),
            ActivityParameter.PlainTextParameter p => new PlainText(p),
            ActivityParameter.RichTextParameter p => new RichText(p), 
            ActivityParameter.SecureTextParameter p => new SecureText(p),
            ActivityParameter.SelectorParameter<SelectorData.QueueItemStatusData> p => new Combobox<SelectorData.QueueItemStatusData>(p),
            ActivityParameter.SelectorParameter<SelectorData.QueueItemPriorityData> p => new Combobox<SelectorData.QueueItemPriorityData>(p),
            ActivityParameter.SelectorParameter<SelectorData.QueueItemStatusProcessingData> p => new Combobox<SelectorData.QueueItemStatusProcessingData>(p),
            ActivityParameter.SelectorParameter<SelectorData.ActivityResultParameterData> p => new Combobox<SelectorData.ActivityResultParameterData>(p),
            ActivityParameter.SelectorParameter<SelectorData.GuidData> p => new Combobox<SelectorData.GuidData>(p),
            ActivityParameter.SelectorParameter<SelectorData.LongData> p => new Combobox<SelectorData.LongData>(p),
            ActivityParameter.SelectorParameter<SelectorData.StringData> p => new Combobox<SelectorData.StringData>(p),
            ActivityParameter.SelectorParameter<SelectorData.HttpRequestContentTypeData> p => new Combobox<SelectorData.HttpRequestContentTypeData>(p),
            ActivityParameter.SelectorParameter<SelectorData.HttpRequestMethodData> p => new Combobox<SelectorData.HttpRequestMethodData>(p),
            _ => throw new ArgumentOutOfRangeException(nameof(parameter))
        };
    }

    /// <summary>
    /// PlainText, MultilinePlainText, AdvancedText and RichText each declare their own MaxLength,
    /// which hides this one. Their constructors set the hiding property, so reading MaxLength
    /// through an ActivityParameterState reference returns this base property and not theirs.
    /// </summary>
    public int? MaxLength { get; set; }

    /// <summary>
    /// Boolean parameter state whose Value holds the flag as text produced by bool.ToString.
    /// </summary>
    public record Checkbox : ActivityParameterState
    {
        public Checkbox(ActivityParameter.BooleanParameter parameter) : this(parameter.Name)
        {
            Id = parameter.Id;
            // Value falls back to the default when the parameter has no value. With neither
            // present, Value stays null and ParsedBool reads it as false.
            Value = parameter.Value?.ToString() ?? parameter.DefaultValue?.ToString();
            // Replaces the placeholder metadata built from the name alone by the private
            // constructor, now built from the full parameter and its default.
            DisplayMetadata = new(typeof(Checkbox), parameter, parameter.DefaultValue);
            // DisplayValue uses only the parameter's own value, without the default fallback
            // applied to Value, and overwrites the "False" placeholder passed by the private
            // constructor.
            DisplayValue = parameter.Value.ToString();

            DefaultValue = parameter.DefaultValue?.ToString();
        }

        /// <summary>
        /// Fixes the data type to Boolean and passes false.ToString() as the initial DisplayValue,
        /// since the fourth positional argument is DisplayValue.
        /// </summary>
        private Checkbox(string name)
            : base(name, ActivityDataTypes.Boolean, new(typeof(Checkbox), name), false.ToString()) { }

        /// <summary>
        /// bool.TryParse ignores case, so "true" and "True" both give true. Null, empty or any
        /// other text gives false.
        /// </summary>
        public bool ParsedBool => bool.TryParse(Value, out var result) && result;

        /// <summary>
        /// Only Name, IsRequired, Id, the parsed flag and DisplayOnBlock are carried back;
        /// DefaultValue and DisplayValue stay in the view state.
        /// </summary>
        public override ActivityParameter.BooleanParameter ToActivityParameter()
        {
            return new(
                Name,
                DisplayMetadata.IsRequired)
            {
                Id = Id,
                Value = ParsedBool,
                DisplayOnBlock = DisplayMetadata.DisplayOnBlock
            };
        }
    }

    /// <summary>
    /// Dropdown state for a selector parameter. The selection stays typed as TValue in
    /// ComboboxValue rather than in the string Value, and the base Type is always String.
    /// </summary>
    public sealed record Combobox<TValue> : ActivityParameterState
            where TValue : SelectorData, new()
    {
        public Combobox(ActivityParameter.SelectorParameter<TValue> parameter)
            : base(parameter.Name, ActivityDataTypes.String, new(typeof(Combobox<TValue>), parameter))
        {
            Id = parameter.Id;
            ComboboxValue = parameter.Value;
            AllowCustomText = parameter.AllowCustomText;
            AllowClear = parameter.AllowClear;
            // Translates the model's source type into the lookup source that the dropdown draws
            // its entries from, with unknown values falling to Undefined. For example, Queues
            // becomes WorkQueues, and SourceType maps that back to Queues on save. The Activities
            // lookup is built with the full type name of CounterActivity.
            LookupSource = parameter.ValueSourceType switch
            {
                ParameterSourceTypes.UndefinedSource => new DropdownDataLookupSource.Undefined(),
                ParameterSourceTypes.UserInput => new DropdownDataLookupSource.Empty(),
                ParameterSourceTypes.ResultOfPreviousBlock => new DropdownDataLookupSource.BlockResults(null),
                ParameterSourceTypes.NotSpecifiedSource => new DropdownDataLookupSource.Undefined(),
                ParameterSourceTypes.RpaParameter => new DropdownDataLookupSource.RpaParameter(),
                ParameterSourceTypes.NotInheritWorkParameter => new DropdownDataLookupSource.WorkDefinitions(),
                ParameterSourceTypes.SchedulerWorkItem => new DropdownDataLookupSource.Schedulers(),
                ParameterSourceTypes.ScheduleDefinition => new DropdownDataLookupSource.ScheduleDefinitions(),
                ParameterSourceTypes.Queues => new DropdownDataLookupSource.WorkQueues(),
                ParameterSourceTypes.RolesPermission => new DropdownDataLookupSource.AccessGroups(PermissionEnum.ModifyEntity),
                ParameterSourceTypes.DataQueues => new DropdownDataLookupSource.DataQueues(),
                ParameterSourceTypes.QueueItemStatusProcessing => new DropdownDataLookupSource.QueueItemStatusProcessing(),
                ParameterSourceTypes.QueueItemPriority => new DropdownDataLookupSource.QueueItemPriority(),
                ParameterSourceTypes.EmailFilter => new DropdownDataLookupSource.EmailFilter(),
                ParameterSourceTypes.HttpRequestMethod => new DropdownDataLookupSource.HttpRequestMethod(),
                ParameterSourceTypes.HttpContentType => new DropdownDataLookupSource.HttpRequestContentType(),
                ParameterSourceTypes.Activities => new DropdownDataLookupSource.Activities(typeof(global::EVVIVIO.Master.Workflows.Activities.CounterActivity).FullName!),
                ParameterSourceTypes.PostServerFolders => new DropdownDataLookupSource.PostServerFolders(null),
                ParameterSourceTypes.WorkflowParameter => new DropdownDataLookupSource.WorkflowParameter(),
                ParameterSourceTypes.MailAccounts => new DropdownDataLookupSource.MailAccounts(),
                ParameterSourceTypes.SmtpMailAccounts => new DropdownDataLookupSource.SmtpMailAccounts(),
                ParameterSourceTypes.ImapMailAccounts => new DropdownDataLookupSource.ImapMailAccounts(),
                _ => new DropdownDataLookupSource.Undefined()
            };
        }

        /// <summary>
        /// Init-only, so changing the selection means producing a new record with a
        /// with-expression.
        /// </summary>
        public TValue ComboboxValue { get; init; }

        public DropdownDataLookupSource LookupSource { get; init; }

        /// <summary>
        ///     Use this key for localization of NullText
        /// </summary>
        public string NullTextLocalizedKey => Name + "_Combobox_NullText";
        public bool AllowCustomText { get; set; }
        public bool AllowClear { get; set; }
        /// <summary>
        /// Holds dropdown entries on the state; ToActivityParameter does not send them.
        /// </summary>
        public List<DropdownEntry>? EntriesCache { get; set; }

        /// <summary>
        /// The source type sent back comes from LookupSource through SourceType, not from the model
        /// the state was built from.
        /// </summary>
        public override ActivityParameter.SelectorParameter<TValue> ToActivityParameter()
        {
            return new(
                Name,
                DisplayMetadata.IsRequired,
                SourceType,
                DisplayMetadata.AllowClear,
                false)
            {
                Id = Id,
                Value = ComboboxValue,
                DisplayOnBlock = DisplayMetadata.DisplayOnBlock,
                DisplayNameAsIs = DisplayMetadata.DisplayNameAsIs
            };
        }

        /// <summary>
        /// Reverse of the constructor's mapping, but not every value survives the round trip.
        /// NotSpecifiedSource and any unlisted source become Undefined in the constructor, so they
        /// come back as UndefinedSource.
        /// </summary>
        private ParameterSourceTypes SourceType => LookupSource switch
            {
                //Not finished value sources are currently sent as Undefined
                DropdownDataLookupSource.AccessGroups => ParameterSourceTypes.RolesPermission,

                DropdownDataLookupSource.BlockResults => ParameterSourceTypes.ResultOfPreviousBlock,
                DropdownDataLookupSource.Schedulers => ParameterSourceTypes.SchedulerWorkItem,
                DropdownDataLookupSource.ScheduleDefinitions => ParameterSourceTypes.ScheduleDefinition,
                DropdownDataLookupSource.Activities => ParameterSourceTypes.Activities,
                DropdownDataLookupSource.DataQueues => ParameterSourceTypes.DataQueues,
                DropdownDataLookupSource.EmailFilter => ParameterSourceTypes.EmailFilter,
                DropdownDataLookupSource.Empty => ParameterSourceTypes.UserInput,
                DropdownDataLookupSource.HttpRequestContentType => ParameterSourceTypes.HttpContentType,
                DropdownDataLookupSource.HttpRequestMethod => ParameterSourceTypes.HttpRequestMethod,
                DropdownDataLookupSource.QueueItemPriority => ParameterSourceTypes.QueueItemPriority,
                DropdownDataLookupSource.QueueItemStatusProcessing => ParameterSourceTypes.QueueItemStatusProcessing,
                DropdownDataLookupSource.RpaParameter => ParameterSourceTypes.RpaParameter,
                DropdownDataLookupSource.Undefined => ParameterSourceTypes.UndefinedSource,
                DropdownDataLookupSource.WorkDefinitions => ParameterSourceTypes.NotInheritWorkParameter,
                DropdownDataLookupSource.WorkQueues => ParameterSourceTypes.Queues,
                DropdownDataLookupSource.PostServerFolders => ParameterSourceTypes.PostServerFolders,
                DropdownDataLookupSource.WorkflowParameter => ParameterSourceTypes.WorkflowParameter,
                DropdownDataLookupSource.MailAccounts => ParameterSourceTypes.MailAccounts,
                DropdownDataLookupSource.SmtpMailAccounts => ParameterSourceTypes.SmtpMailAccounts,
                DropdownDataLookupSource.ImapMailAccounts => ParameterSourceTypes.ImapMailAccounts,
                _ => ParameterSourceTypes.UndefinedSource,
            };
    }

    /// <summary>
    /// Integer parameter state. Value holds the number as text, and Min and Max hold the bounds.
    /// </summary>
    public sealed record PlainNumber : ActivityParameterState
    {
        public PlainNumber(ActivityParameter.PlainNumberParameter parameter) : this(parameter.Name, new(typeof(PlainNumber), parameter, parameter.DefaultValue))
        {
            Id = parameter.Id;
            // Prefers the parameter's value, then its default, then "0", so Value is never null
            // after this constructor.
            Value = parameter.Value?.ToString() ?? parameter.DefaultValue?.ToString() ?? "0";
            // A missing bound widens to the full int range, matching the property initialisers.
            Min = parameter.Min ?? int.MinValue;
            Max = parameter.Max ?? int.MaxValue;
        }

        public int Min { get; init; } = int.MinValue;
        public int Max { get; init; } = int.MaxValue;

        /// <summary>
        /// Leaves Value null and keeps the full-range Min and Max, so ParsedValue reads 0 until a
        /// value is set.
        /// </summary>
        public PlainNumber(string name, ParameterDisplayMetadata displayMetadata)
            : base(name, ActivityDataTypes.Number, displayMetadata) { }

        /// <summary>
        /// Text that is not an int, or that is out of range, gives 0. For example, "12a" and
        /// "3000000000" both become 0, while "-5" gives -5.
        /// </summary>
        public int ParsedValue => int.TryParse(Value, out var parsedInt) ? parsedInt : 0;

        /// <summary>
        /// Only the parsed value and basic flags are sent; Min and Max stay in the view state.
        /// </summary>
        public override ActivityParameter.PlainNumberParameter ToActivityParameter()
        {
            return new(Name, DisplayMetadata.IsRequired)
            {
                Id = Id,
                Value = ParsedValue,
                DisplayOnBlock = DisplayMetadata.DisplayOnBlock
            };
        }
    }

    /// <summary>
    /// Single-line text parameter state, with Type String.
    /// </summary>
    public sealed record PlainText : ActivityParameterState
    {
        public PlainText(ActivityParameter.PlainTextParameter parameter) : this(parameter.Name, new(typeof(PlainText), parameter, parameter.DefaultValue))
        {
            Id = parameter.Id;
            // Keeps the default when the parameter has no value; Value is null if both are
            // missing.
            Value = parameter.Value ?? parameter.DefaultValue;
            // Replaces the metadata built for the chained constructor with one that also copies
            // IsRequired and AllowClear. A null AllowClear becomes false.
            DisplayMetadata = new(typeof(PlainText), parameter, parameter.DefaultValue)
            {
                IsRequired = parameter.IsRequired,
                AllowClear = parameter.AllowClear.GetValueOrDefault()
            };
            // Assigns PlainText's own MaxLength, which hides the base property.
            MaxLength = parameter.MaxLength;
        }

        public PlainText(string name, ParameterDisplayMetadata displayMetadata)
            : base(name, ActivityDataTypes.String, displayMetadata) { }

        /// <summary>
        /// AllowClear is read back from the metadata; MaxLength stays in the view state.
        /// </summary>
        public override ActivityParameter.PlainTextParameter ToActivityParameter()
        {
            return new(Name, DisplayMetadata.IsRequired, null,
                    DisplayMetadata.AllowClear)
            {
                Id = Id,
                Value = Value,
                DisplayOnBlock = DisplayMetadata.DisplayOnBlock
            };
        }

        public int? MaxLength { get; set; }
    }

    /// <summary>
    /// Multi-line text parameter state, with Type String.
    /// </summary>
    public sealed record MultilinePlainText : ActivityParameterState
    {
        public MultilinePlainText(ActivityParameter.MultilineTextParameter parameter) : this(parameter.Name, new(typeof(MultilinePlainText), parameter, parameter.DefaultValue))
        {
            Id = parameter.Id;
            // Uses the parameter's value, else its default; Value is null when both are missing.
            Value = parameter.Value ?? parameter.DefaultValue;
            MaxLength = parameter.MaxLength;
        }

        private MultilinePlainText(string name, ParameterDisplayMetadata displayMetadata)
            : base(name, ActivityDataTypes.String, displayMetadata) { }

        /// <summary>
        /// Only Value and the basic flags are sent; MaxLength stays in the view state.
        /// </summary>
        public override ActivityParameter.MultilineTextParameter ToActivityParameter()
        {
            return new(Name, DisplayMetadata.IsRequired)
            {
                Id = Id,
                Value = Value,
                DisplayOnBlock = DisplayMetadata.DisplayOnBlock
            };
        }
    }

    /// <summary>
    /// Text parameter state that also carries a length limit, a format pattern with its message
    /// key, and a clipboard paste option.
    /// </summary>
    public sealed record AdvancedText : ActivityParameterState
    {
        /// <summary>
        /// The chained constructor builds placeholder metadata from the name only; the body then
        /// replaces it with metadata from the full parameter.
        /// </summary>
        public AdvancedText(ActivityParameter.AdvancedTextParameter parameter) : this(parameter.Name)
        {
            Id = parameter.Id;
            Value = parameter.Value ?? parameter.DefaultValue;
            DisplayMetadata = new(typeof(AdvancedText), parameter, parameter.DefaultValue);
            MaxLength = parameter.MaxLength;
            Pattern = parameter.Pattern;
            ValidationMessageKey = parameter.ValidationMessageKey;
            PasteOnlyPlainTextFromClipboard = parameter.PasteOnlyPlainTextFromClipboard;
        }

        /// <summary>
        /// Creates a state without a model. The metadata comes from the name only and Value is
        /// null.
        /// </summary>
        public AdvancedText(string name, bool pasteOnlyPlainTextFromClipboard = false)
            : base(name, ActivityDataTypes.String, new(typeof(AdvancedText), name))
        {
            PasteOnlyPlainTextFromClipboard = pasteOnlyPlainTextFromClipboard;
        }

        /// <summary>
        ///     <see cref="DxRichTextEdit.PasteCustomize" />
        /// </summary>
        public bool PasteOnlyPlainTextFromClipboard { get; init; }

        /// <summary>
        /// Only Value and the basic flags go back; MaxLength, Pattern, ValidationMessageKey and
        /// PasteOnlyPlainTextFromClipboard remain in the view state.
        /// </summary>
        public override ActivityParameter.AdvancedTextParameter ToActivityParameter()
        {
            return new(Name, DisplayMetadata.IsRequired)
            {
                Id = Id,
                Value = Value,
                DisplayOnBlock = DisplayMetadata.DisplayOnBlock
            };
        }

        /// <summary>
        ///     Limits the count of words and whitespaces in a <see cref="Value" /> string
        /// </summary>
        public int? MaxLength { get; set; }

        /// <summary>
        ///     Limits the format of a <see cref="Value" /> string.
        ///     <see cref="ValidationMessageKey" /> is required, if set
        /// </summary>
        public Regex? Pattern { get; set; }

        /// <summary>
        ///     Should be set if <see cref="Pattern" /> is set
        /// </summary>
        public string? ValidationMessageKey { get; set; }
    }

    /// <summary>
    /// Rich-text parameter state, with Type String and its own MaxLength.
    /// </summary>
    public record RichText : ActivityParameterState
    {
        public RichText(ActivityParameter.RichTextParameter parameter) : this(parameter.Name, new(typeof(RichText), parameter, parameter.DefaultValue))
        {
            Id = parameter.Id;
            // Uses the value, else the default; Value is null when both are missing.
            Value = parameter.Value ?? parameter.DefaultValue;
            MaxLength = parameter.MaxLength;
        }

        public RichText(string name, ParameterDisplayMetadata displayMetadata)
            : base(name, ActivityDataTypes.String, displayMetadata) { }

        /// <summary>
        /// Only Value and the basic flags are sent; MaxLength is not.
        /// </summary>
        public override ActivityParameter.RichTextParameter ToActivityParameter()
        {
            return new(Name, DisplayMetadata.IsRequired)
            {
                Id = Id,
                Value = Value,
                DisplayOnBlock = DisplayMetadata.DisplayOnBlock
            };
        }

        public int? MaxLength { get; set; }
    }

    /// <summary>
    /// Secure-string parameter state. Its metadata is built from the name, DisplayOnBlock and
    /// IsRequired plus DisplayNameAsIs, not from the full parameter.
    /// </summary>
    public sealed record SecureText : ActivityParameterState
    {
        public SecureText(ActivityParameter.SecureTextParameter parameter) : this(parameter.Name, new(typeof(SecureText), parameter.Name, parameter.DisplayOnBlock, parameter.IsRequired)
        {
            DisplayNameAsIs = parameter.DisplayNameAsIs
        })
        {
            Id = parameter.Id;
            // There is no default fallback here, unlike the other text states.
            Value = parameter.Value;
        }

        private SecureText(string name, ParameterDisplayMetadata displayMetadata)
            : base(name, ActivityDataTypes.SecureString, displayMetadata) { }

        public override ActivityParameter.SecureTextParameter ToActivityParameter()
        {
            return new(Name, DisplayMetadata.IsRequired)
            {
                Id = Id,
                Value = Value,
                DisplayOnBlock = DisplayMetadata.DisplayOnBlock,
                DisplayNameAsIs = DisplayMetadata.DisplayNameAsIs
            };
        }
    }

    /// <summary>
    /// Date parameter state that keeps the date as text in Value.
    /// </summary>
    public record DatePicker : ActivityParameterState
    {
        public DatePicker(ActivityParameter.DateTimeParameter parameter) : this(parameter.Name, new(typeof(DatePicker), parameter))
        {
            Id = parameter.Id;
            // Converting the date with ToString makes the text format follow the current culture.
            // A nullable value with no date yields an empty string, which ToActivityParameter
            // turns back into null.
            Value = parameter.Value.ToString();
        }

        private DatePicker(string name, ParameterDisplayMetadata displayMetadata)
            : base(name, ActivityDataTypes.DateTimeOffset, displayMetadata) { }

        public override ActivityParameter.DateTimeParameter ToActivityParameter()
        {
            // Parses with the current culture, matching the ToString in the constructor. Text that
            // fails to parse, such as "", is sent as null rather than throwing.
            var isValid = DateTime.TryParse(Value, out var resultDateTime);

            return new(Name, DisplayMetadata.IsRequired)
            {
                Id = Id,
                Value = isValid ? resultDateTime : null,
                DisplayOnBlock = DisplayMetadata.DisplayOnBlock
            };
        }
    }

    /// <summary>
    /// State for a reference to a result of an activity. The reference lives in
    /// ResultParameterState, not in the string Value.
    /// </summary>
    public sealed record ResultProp : ActivityParameterState
    {
        /// <summary>
        /// Metadata is built from the name and DisplayOnBlock only.
        /// </summary>
        public ResultProp(ActivityParameter.ActivityResultPropParameter parameter) : this(parameter.Name, new(typeof(ResultProp), parameter.Name, parameter.DisplayOnBlock))
        {
            Id = parameter.Id;
            // Builds the result state from the parameter's Value; ToActivityParameter sends it
            // back as the model's Value.
            ResultParameterState = new(parameter.Value);
        }

        private ResultProp(string name, ParameterDisplayMetadata displayMetadata)
            : base(name, ActivityDataTypes.String, displayMetadata) { }

        public override ActivityParameter.ActivityResultPropParameter ToActivityParameter()
        {
            return new(Name, DisplayMetadata.IsRequired)
            {
                Id = Id,
                Value = ResultParameterState,
                DisplayOnBlock = DisplayMetadata.DisplayOnBlock
            };
        }

        public ActivityResultParameterState? ResultParameterState { get; set; }
    }

    /// <summary>
    /// Comparison condition state. It holds the result being compared, the operator and the
    /// comparison text in its own properties, and its Type is Boolean.
    /// </summary>
    public sealed record Condition : ActivityParameterState
    {
        /// <summary>
        /// The chained constructor leaves the state with an empty Name, placeholder metadata and a
        /// null Value. The body then sets Name and the metadata from the parameter.
        /// </summary>
        public Condition(ActivityParameter.ConditionParameter parameter) : this(resultParameter: parameter.ActivityResult,
                comparisonOperator: parameter.Operator)
        {
            Id = parameter.Id;
            Name = parameter.Name;
            DisplayMetadata = new(typeof(Condition), parameter.Name, parameter.DisplayOnBlock);
            ComparisonValue = parameter.ComparisonValue;
        }

        /// <summary>
        /// Creates a new condition with an empty name. The operator defaults to DoesNotEqual, and
        /// the result reference and Value are optional.
        /// </summary>
        public Condition(
                string? value = null,
                ComparisonOperators comparisonOperator = ComparisonOperators.DoesNotEqual,
                ActivityResultParameterState? resultParameter = null)
                : base(string.Empty,
                        ActivityDataTypes.Boolean,
                        new(typeof(Condition), string.Empty),
                        Value: value)
        {
            ComparisonOperator = comparisonOperator;
            ResultParameter = resultParameter;
        }

        public string? ComparisonValue { get; set; }

        public ComparisonOperators ComparisonOperator { get; set; }

        public ActivityResultParameterState? ResultParameter { get; set; }

        public List<DropdownEntry.GuidQualifiedTitle>? EntriesCache { get; set; }

        /// <summary>
        /// Value is not sent; ResultParameter, ComparisonOperator and ComparisonValue carry the
        /// condition.
        /// </summary>
        public override ActivityParameter.ConditionParameter ToActivityParameter()
        {
            return new(Name, DisplayMetadata.IsRequired, ResultParameter, ComparisonOperator)
            {
                Id = Id,
                ComparisonValue = ComparisonValue,
                DisplayOnBlock = DisplayMetadata.DisplayOnBlock
            };
        }
    }

    /// <summary>
    /// State for a parameter that points at a child activity. The target id is kept as Guid text in
    /// Value.
    /// </summary>
    public record ChildTaskInfo : ActivityParameterState
    {
        /// <summary>
        /// The state's Name is always "RunWorkActivityId" from the public constructor. The
        /// parameter's own name only goes into the display metadata.
        /// </summary>
        public ChildTaskInfo(ActivityParameter.ChildRunWorkActivityParameter parameter) : this(new ParameterDisplayMetadata(typeof(ChildTaskInfo), parameter.Name, parameter.DisplayOnBlock,
                    parameter.IsRequired))
        {
            Id = parameter.Id;
            Value = parameter.TargetActivityId.ToString();
            ShowChildTaskParams = parameter.ShowChildTaskParams;
        }

        public ChildTaskInfo(ParameterDisplayMetadata displayMetadata)
            : base("RunWorkActivityId", ActivityDataTypes.String, displayMetadata) { }

        public bool ShowChildTaskParams { get; init; }

        /// <summary>
        /// A null or unparsable Value gives Guid.Empty, which ToActivityParameter then sends as
        /// TargetActivityId.
        /// </summary>
        public Guid ChildTaskGuid => Guid.TryParse(Value, out Guid guid) ? guid : Guid.Empty;

        /// <summary>
        /// ShowChildTaskParams is init-only, so it is sent exactly as it was read from the model or
        /// set at creation.
        /// </summary>
        public override ActivityParameter.ChildRunWorkActivityParameter ToActivityParameter()
        {
            return new(Name, DisplayMetadata.IsRequired, ShowChildTaskParams)
            {
                Id = Id,
                TargetActivityId = ChildTaskGuid,
                DisplayOnBlock = DisplayMetadata.DisplayOnBlock
            };
        }
    }

    /// <summary>
    /// Email filter condition state. The compared field and text live in their own properties, and
    /// Value is neither filled nor sent.
    /// </summary>
    public sealed record Filter : ActivityParameterState
    {
        public Filter(ActivityParameter.EmailFilterParameter parameter) : this(parameter.Name, new(typeof(Filter), parameter.Name, parameter.DisplayOnBlock))
        {
            Id = parameter.Id;
            ComparisonValue = parameter.ComparisonValue;
            FilterField = parameter.FilterField;
        }

        public Filter(string name, ParameterDisplayMetadata displayMetadata)
            : base(name, ActivityDataTypes.Boolean, displayMetadata) { }

        public string? ComparisonValue { get; set; }
        public EmailFilterConditions FilterField { get; set; }

        /// <summary>
        /// FilterField and ComparisonValue carry the whole filter back.
        /// </summary>
        public override ActivityParameter.EmailFilterParameter ToActivityParameter()
        {
            return new(Name, DisplayMetadata.IsRequired, FilterField)
            {
                Id = Id,
                ComparisonValue = ComparisonValue,
                DisplayOnBlock = DisplayMetadata.DisplayOnBlock
            };
        }
    }

    /// <summary>
    /// State for a value that can come from several sources. MultiSourceValue holds both the source
    /// kind and the data for that kind.
    /// </summary>
    public record MultipleSourcesPicker : ActivityParameterState
    {
        /// <summary>
        /// Seeds MultiSourceValue with an empty value for the source type; every other constructor
        /// runs this first and then may replace it.
        /// </summary>
        private MultipleSourcesPicker(string name, ParameterSourceTypes sourceType)
            : base(name, ActivityDataTypes.String, new(typeof(MultipleSourcesPicker), name))
        {
            MultiSourceValue = Models.ParameterDefinitions.MultiSourceValue.CreateEmpty(sourceType);
        }

        public MultipleSourcesPicker(string name, ParameterSourceTypes sourceType, ParameterDisplayMetadata displayMetadata)
            : this(name, sourceType)
        {
            DisplayMetadata = displayMetadata;
        }

        /// <summary>
        /// A work item data parameter becomes an RPA-parameter source pointing at its DataId.
        /// </summary>
        public MultipleSourcesPicker(global::EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkParameters.WorkItemDataParameter dataParameter)
            : this(dataParameter.ParameterName, ParameterSourceTypes.RpaParameter)
        {
            MultiSourceValue = new MultiSourceValue.RpaParameter(dataParameter.DataId);
        }

        /// <summary>
        /// A work item user input parameter becomes a plain user-input value.
        /// </summary>
        public MultipleSourcesPicker(global::EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkParameters.WorkItemUserInputParameter userInputParameter)
                : this(userInputParameter.ParameterName, ParameterSourceTypes.UserInput)
        {
            MultiSourceValue = new MultiSourceValue.Value(userInputParameter.Value);
        }

        public MultipleSourcesPicker(ActivityParameter.MultisourceParameter parameter)
                : this(parameter.Name, parameter.ValueSourceType)
        {
            Id = parameter.Id;
            // The source type chooses the variant and how Value is read. User input keeps the
            // text; RpaParameter parses an int, so "42" gives 42 and "abc" gives -1;
            // WorkflowParameter parses a Guid, with failure giving Guid.Empty;
            // ResultOfPreviousBlock wraps ActivityResult. Any other source type throws.
            MultiSourceValue = parameter.ValueSourceType switch
            {
                ParameterSourceTypes.UserInput => new MultiSourceValue.Value(parameter.Value!),
                ParameterSourceTypes.RpaParameter => new MultiSourceValue.RpaParameter(int.TryParse(parameter.Value!, out var valueId) ? valueId : -1),
                ParameterSourceTypes.ResultOfPreviousBlock => new MultiSourceValue.ActivityResult(new(parameter.ActivityResult!)),
                ParameterSourceTypes.WorkflowParameter => new MultiSourceValue.WorkflowParameter(Guid.TryParse(parameter.Value!, out var workParameterId) ? workParameterId : Guid.Empty),
                _ => throw new ArgumentOutOfRangeException(nameof(parameter.ValueSourceType)),
            };
            // Replaces the metadata built from the name alone with one that also copies IsRequired
            // and AllowClear.
            DisplayMetadata = new(typeof(MultipleSourcesPicker), parameter.Name, parameter.DisplayOnBlock)
            {
                IsRequired = parameter.IsRequired,
                AllowClear = parameter.AllowClear
            };
            IsNameEditable = parameter.IsNameEditable;
        }

        /// <summary>
        /// Computed on every read from the current variant, so it follows later changes to
        /// MultiSourceValue and returns a new instance each time. Source types outside the four
        /// supported ones throw.
        /// </summary>
        public DropdownDataLookupSource LookupSource => MultiSourceValue.SourceType switch
        {
            ParameterSourceTypes.UserInput => new DropdownDataLookupSource.Empty(),
            ParameterSourceTypes.RpaParameter => new DropdownDataLookupSource.RpaParameter(),
            ParameterSourceTypes.ResultOfPreviousBlock => new DropdownDataLookupSource.BlockResults(null),
            ParameterSourceTypes.WorkflowParameter => new DropdownDataLookupSource.WorkflowParameter(),
            _ => throw new ArgumentOutOfRangeException(nameof(MultiSourceValue.SourceType), MultiSourceValue.SourceType, null)
        };

        public MultiSourceValue MultiSourceValue { get; set; }
        public bool IsNameEditable { get; set; }
        public List<DropdownEntry>? EntriesCache { get; set; }

        /// <summary>
        /// Builds the shared part first, then a with-expression fills only the field the variant
        /// uses. ActivityResult receives the block reference; the others set Value as text, so RPA
        /// parameter id 42 becomes "42".
        /// </summary>
        public override ActivityParameter.MultisourceParameter ToActivityParameter()
        {
            var parameter = new ActivityParameter.MultisourceParameter(Name, DisplayMetadata.IsRequired, MultiSourceValue.SourceType, DisplayMetadata.AllowClear)
            {
                Id = Id,
                IsNameEditable = IsNameEditable,
                DisplayOnBlock = DisplayMetadata.DisplayOnBlock
            };

            return MultiSourceValue switch
            {
                MultiSourceValue.ActivityResult activityResult => parameter with { ActivityResult = activityResult.ResultReference },
                MultiSourceValue.RpaParameter rpaParameter => parameter with { Value = rpaParameter.RpaParameterId.ToString() },
                MultiSourceValue.Value value => parameter with { Value = value.UserInput },
                MultiSourceValue.WorkflowParameter workflowParameter => parameter with { Value = workflowParameter.ParameterId.ToString() },
                _ => throw new ArgumentOutOfRangeException(nameof(MultiSourceValue))
            };
        }
    }

    /// <summary>
    /// Placeholder state with the fixed name "undefined", data type Undefined and an empty display
    /// name. CreateFromActivityParameter never creates it, and it cannot be converted back to a
    /// model.
    /// </summary>
    public sealed record Undefined : ActivityParameterState
    {
        public Undefined() : base("undefined", ActivityDataTypes.Undefined,
            new(typeof(Undefined), ""))
        { }

        public override ActivityParameter? ToActivityParameter()
        {
            throw new NotSupportedException();
        }
    }
};

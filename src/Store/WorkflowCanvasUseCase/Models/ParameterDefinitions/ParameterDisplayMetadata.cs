using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;

/// <summary>
/// How a parameter shows in the settings dialog and on its block. The name is the localisation
/// key of its label.
/// </summary>
public record ParameterDisplayMetadata
{
    public ParameterDisplayMetadata(Type stateType, string name, bool displayOnBlock = true, bool isRequired = false,
        object? defaultValue = null, bool displayNameAsIs = false)
    {
        ParameterLocalizedKey = name;
        DisplayOnBlock = displayOnBlock;
        IsRequired = isRequired;
        DisplayNameAsIs = displayNameAsIs;
    }

    public ParameterDisplayMetadata(Type stateType, ActivityParameter parameter, object? defaultValue = null)
        : this(stateType, parameter.Name, parameter.DisplayOnBlock, parameter.IsRequired, defaultValue, parameter.DisplayNameAsIs)
    {
    }

    public string ParameterLocalizedKey { get; init; }
    public bool IsRequired { get; init; }
    public bool AllowClear { get; init; }
    public bool DisplayOnBlock { get; init; }
    public bool DisplayNameAsIs { get; init; }
}

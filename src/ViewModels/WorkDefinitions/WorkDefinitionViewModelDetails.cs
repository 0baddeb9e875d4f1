namespace Master.ViewModels.WorkDefinitions;

/// <summary>
/// Defines the model for the details of a workdefinition
/// </summary>
public record WorkDefinitionViewModelDetails : WorkDefinitionViewModel { }

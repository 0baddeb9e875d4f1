namespace Master.ViewModels.WorkDefinitions;

/// <summary>
/// Defines the model for a new workdefinition
/// </summary>
public record WorkDefinitionViewModelCreate : WorkDefinitionViewModel { }

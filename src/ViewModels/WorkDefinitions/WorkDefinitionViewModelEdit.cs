namespace Master.ViewModels.WorkDefinitions;

/// <summary>
/// Defines the model for editing a workdefinition
/// </summary>
public record WorkDefinitionViewModelEdit : WorkDefinitionViewModel { }

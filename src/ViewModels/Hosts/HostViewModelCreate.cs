namespace Master.ViewModels.Hosts;

/// <summary>
/// View model for creating new hosts. No additional properties needed for create operations.
/// </summary>
public record HostViewModelCreate : HostViewModel;

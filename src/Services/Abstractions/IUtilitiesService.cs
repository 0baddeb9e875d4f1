namespace Master.Services.Abstractions;

/// <summary>
/// Helpers of the projects screen; it asks nothing of them yet.
/// </summary>
public interface IUtilitiesService;

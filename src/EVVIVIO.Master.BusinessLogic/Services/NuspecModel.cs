namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The fields of a package's .nuspec that the upload form fills in for the user.
/// </summary>
public class NuspecModel
{
    public string? Name { get; set; }

    public string? Version { get; set; }

    public string? License { get; set; }

    public string? Authors { get; set; }

    public string? Tags { get; set; }

    public string? Description { get; set; }
}

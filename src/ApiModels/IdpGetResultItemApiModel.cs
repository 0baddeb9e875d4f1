namespace Master.ApiModels;

/// <summary>
/// Body of api/Idp/ResultByProcessExt.
/// </summary>
public class IdpGetResultItemApiModel
{
    public string? ProcessName { get; set; }
}

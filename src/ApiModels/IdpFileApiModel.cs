namespace Master.ApiModels;

/// <summary>
/// Form data of api/Idp/FilesExt (the file comes as the request's attachment).
/// </summary>
public class IdpFileApiModel
{
    public string? ProcessName { get; set; }
}

namespace Master.ApiModels;

/// <summary>
/// Form data of api/Idp/RecognizeExt (the file comes as the request's attachment).
/// </summary>
public class IdpRecognizeApiModel
{
    public string? TemplateName { get; set; }
}

namespace EVVIVIO.Master.BusinessLogic.Specifications;

/// <summary>
/// What an uploaded file of one type must look like.
/// </summary>
public interface IFileTypeSettings
{
    /// <summary>
    /// The file name ending required, with its dot (".nupkg").
    /// </summary>
    string Extension { get; }
}

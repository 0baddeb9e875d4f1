namespace EVVIVIO.Master.Workflows.Services.Contracts;

public interface ITagService
{
    /// <summary>
    /// The text with its parameter tags replaced by the parameters' readable names.
    /// </summary>
    string ReplaceTagsWithFriendlyParameterName(string text);
}

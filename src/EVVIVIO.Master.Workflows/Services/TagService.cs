using EVVIVIO.Master.Workflows.Core.Engine;
using EVVIVIO.Master.Workflows.Services.Contracts;

namespace EVVIVIO.Master.Workflows.Services;

public class TagService : ITagService
{
    /// <summary>
    /// Each tag becomes the name it points at in braces: <c>{{id.Result}}</c> and <c>{{Result}}</c>
    /// both read <c>{Result}</c>.
    /// </summary>
    public string ReplaceTagsWithFriendlyParameterName(string text) =>
        text == null ? null! : WorkflowTags.Replace(text, (_, name) => "{" + name + "}");
}

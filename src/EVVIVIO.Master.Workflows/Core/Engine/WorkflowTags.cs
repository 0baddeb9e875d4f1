using System.Text.RegularExpressions;

namespace EVVIVIO.Master.Workflows.Core.Engine;

/// <summary>
/// Tags in parameter texts: <c>{{activity id.Result name}}</c> stands for a result of an activity,
/// <c>{{Name}}</c> for a parameter of the workflow.
/// </summary>
public static partial class WorkflowTags
{
    [GeneratedRegex(@"\{\{(?:(?<activity>[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})\.)?(?<name>[^{}]+?)\}\}")]
    public static partial Regex Tag();

    /// <summary>
    /// The text with each tag replaced by what <paramref name="value"/> gives for its activity id
    /// (null for a workflow parameter) and name.
    /// </summary>
    public static string Replace(string text, Func<Guid?, string, string> value) =>
        Tag().Replace(text, m => value(m.Groups["activity"].Success ? Guid.Parse(m.Groups["activity"].Value) : null, m.Groups["name"].Value));
}

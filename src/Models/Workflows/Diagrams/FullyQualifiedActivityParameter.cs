/*
 * Names an activity parameter. FullName joins activity, parameter and the fixed suffix, so
 * ("Send", "To") gives "Send.To.taskParam". ShortName is the parameter alone.
 */
namespace Master.Models.Workflows.Diagrams
{
    public record FullyQualifiedActivityParameter(
        string ActivityName,
        string ParameterName)
        : IQualifiedName
    {
        private readonly string _taskSuffix = "taskParam";

        public string FullName
            => $"{this.ActivityName}.{this.ParameterName}.{this._taskSuffix}";

        public string ShortName
            => this.ParameterName;
    }
}

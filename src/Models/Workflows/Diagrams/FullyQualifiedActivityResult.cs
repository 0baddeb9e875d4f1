/*
 * Names an activity result. FullName is "Activity.Result", prefixed with SourceName and a dot when
 * SourceName is non-empty, so ("Send", "Ok") gives "Send.Ok", and with source "Loop" it gives
 * "Loop.Send.Ok".
 */
namespace Master.Models.Workflows.Diagrams {
    public record FullyQualifiedActivityResult(
        string ActivityName,
        string ResultName,
        string SourceName = "")
        : IQualifiedName
    {
        private string Name
            => this.ActivityName + "." + this.ResultName;

        public string FullName
        {
            get
            {
                // A null SourceName counts the same as the empty default and adds no prefix.
                if (!string.IsNullOrEmpty(this.SourceName))
                {
                    string separator = ".";
                    return string.Join(
                        separator,
                        this.SourceName,
                        this.Name
                    );
                }

                return this.Name;
            }
        }

        public string ShortName
            => this.ResultName;
    }
}

/*
 * Names a dependency and which version of it to download.
 */
namespace Master.ApiModels
{
    public record DependencyDownloadApiModel
    {
        public string Dependency { get; set; }

        public string Version { get; set; }
    }
}

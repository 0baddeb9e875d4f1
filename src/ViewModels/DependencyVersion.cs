/*
 * Data for one version: file id, version, license and authors. Authors has no initial value and
 * starts null.
 */
namespace Master.ViewModels;

public record DependencyVersion
{
    public string? FileId { get; set; }
    public string? Version { get; set; }
    public string? License { get; set; }
    public List<string> Authors { get; set; }
}

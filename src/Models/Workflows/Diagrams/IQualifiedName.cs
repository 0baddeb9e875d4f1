/*
 * ShortName is always required, while FullName may be null.
 */
namespace Master.Models.Workflows.Diagrams;

public interface IQualifiedName
{
    string ShortName { get; }
    string? FullName { get; }
}

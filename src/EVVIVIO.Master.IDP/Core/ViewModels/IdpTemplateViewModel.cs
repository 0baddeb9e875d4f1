/*
 * A template's id, name and optional description, as a view model.
 */
namespace EVVIVIO.Master.IDP.Core.ViewModels;

public class IdpTemplateViewModel
{
    public long Id { get; set; }
    public string Name { get; set; }
    public string? Description { get; set; }
}

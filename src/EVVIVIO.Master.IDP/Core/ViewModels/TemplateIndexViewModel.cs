namespace EVVIVIO.Master.IDP.Core.ViewModels;

/// <summary>
/// Item type of the IDP template list page model (the rows are loaded by the table).
/// No caller reads a member yet.
/// </summary>
public class TemplateIndexViewModel
{
}

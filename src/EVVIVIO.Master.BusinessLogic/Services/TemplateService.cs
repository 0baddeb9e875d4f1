using EVVIVIO.Master.BusinessLogic.Abstractions.Services;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Only registered so far: nothing in the program calls its interface yet.
/// </summary>
public class TemplateService : ITemplateService
{
}

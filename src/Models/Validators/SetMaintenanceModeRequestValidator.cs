using FluentValidation;
using Master.ApiModels;

namespace Master.Models.Validators;

/// <summary>
/// The rules SettingsApiController.SetMaintenanceMode states: both values given, a delay of at least 10 seconds.
/// </summary>
public class SetMaintenanceModeRequestValidator : AbstractValidator<SetMaintenanceModeRequest>
{
    public SetMaintenanceModeRequestValidator()
    {
        RuleFor(x => x.SoftStop).NotNull();
        RuleFor(x => x.Delay).NotNull().GreaterThanOrEqualTo(10);
    }
}

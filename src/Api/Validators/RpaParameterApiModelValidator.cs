/*
 * Checks an RPA parameter request in three ways: an optional access group must exist, Type must
 * name a DataType member, and Value, Login and Password must suit that type. Each rule parses Type
 * again on its own, so an unknown Type fails several rules at once and reports more than one
 * error.
 */
using System;
using System.Threading.Tasks;
using FluentValidation;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Contracts.Models;

namespace Master.Api.Validators;

public class RpaParameterApiModelValidator : AbstractValidator<RpaParameterApiModel>
{
    public RpaParameterApiModelValidator(IAccessGroupsService accessGroupsService)
    {
        RuleFor(x => x.AccessGroupId)
            .MustAsync(async (id, _) => await CheckAccessGroupAsync(id, accessGroupsService))
            .WithMessage(x => $"Access group {x.AccessGroupId} does not exist");

        RuleFor(x => x.Type)
            .Must(type => Enum.TryParse(type, out DataType _))
            .WithMessage("Unknown parameter type");

        // Credential values may be empty because the secret travels in Login and Password
        // instead; an unparsable Type also fails this rule.
        RuleFor(x => x.Value)
            .Cascade(CascadeMode.Stop)
            .Must((request, value) =>
                Enum.TryParse(request.Type, out DataType dataType) &&
                (dataType == DataType.Credential || !string.IsNullOrEmpty(value)))
            .WithMessage("Value should not be empty");

        RuleFor(x => x)
            .Must(request =>
            {
                if (!Enum.TryParse(request.Type, out DataType dataType))
                    return false;

                // Example: Type "Integer" with Value "12a" fails here. Types other than Integer
                // and Boolean pass whatever Value holds.
                if (dataType == DataType.Integer && !int.TryParse(request.Value, out _))
                    return false;

                if (dataType == DataType.Boolean && !bool.TryParse(request.Value, out _))
                    return false;

                return true;
            })
            .WithMessage(request =>
            {
                if (!Enum.TryParse(request.Type, out DataType dataType))
                    return "Unknown parameter type";
                if (dataType == DataType.Integer)
                    return "Parameter value is not integer";
                if (dataType == DataType.Boolean)
                    return "Parameter value is not boolean";
                // The message is built only after the Must above has failed, and that happens only
                // in the three cases matched above, so this fallback is never shown.
                return null!;
            });

        // Credential parameters need both Login and Password to be non-empty. Other known types
        // pass whatever those fields hold.
        RuleFor(x => x)
            .Must(request =>
                Enum.TryParse(request.Type, out DataType dataType) &&
                (dataType != DataType.Credential ||
                 !string.IsNullOrEmpty(request.Login) && !string.IsNullOrEmpty(request.Password)))
            .WithMessage("Login and password should not be empty for parameter with type \"Credential\"");
    }

    /// <summary>
    /// A missing access group id passes without a service call, and only an id that is set gets
    /// looked up.
    /// </summary>
    private static async Task<bool> CheckAccessGroupAsync(long? accessGroupId, IAccessGroupsService service)
    {
        if (!accessGroupId.HasValue)
            return true;

        return await service.CheckIfExistsAsync(accessGroupId.Value);
    }
}

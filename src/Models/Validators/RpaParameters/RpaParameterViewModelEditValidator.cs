/*
 * Validates an edit of an existing RPA parameter by merging the shared
 * RpaParameterViewModelValidator rules with password rules for credential parameters. Unlike
 * creation, an empty password is accepted when one is already stored. In that case
 * CheckIfPasswordDefinedAsync falls back to the saved, encrypted value of the parameter or of the
 * matching agent entry. The parameter-level rule and the per-agent rule both call this helper and
 * differ only in whether an agent id is passed.
 */
using FluentValidation;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Services.Abstractions;
using System;
using System.Threading.Tasks;
using Master.Controllers;
using Master.Models.Validators.RpaParameters;
using Master.Services.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using System.Linq;
using Master.ViewModels.Data;

namespace Master.Models.Validators.RpaParameters
{
    public sealed class RpaParameterViewModelEditValidator : AbstractValidator<RpaParameterViewModelEdit>
    {
        private readonly IMasterDatabaseFactory _databaseFactory;
        private readonly IEncryptionService _encryptionService;
        public RpaParameterViewModelEditValidator(
            IMasterDatabaseFactory databaseFactory,
            IEncryptionService encryptionService,
            IAgentsService agentsService,
            IStringLocalizer<RpaParametersController> localizer)
        {
            _databaseFactory = databaseFactory;
            _encryptionService = encryptionService;

            Include(new RpaParameterViewModelValidator(encryptionService, agentsService, localizer));

            // This rule validates the whole model rather than AuthPassword, so the failure is not
            // attached to that property. Passing a null agent id selects the stored
            // parameter-level password.
            RuleFor(x => x)
                .MustAsync((x, y, c) => CheckIfPasswordDefinedAsync(x.Id, null, x.AuthPassword))
                .When(x => x.Type == DataType.Credential)
                .WithMessage(string.Format(localizer["Data_Value_RequiredErrorMessage"], localizer["Password"]));

            // For each agent entry, x is the parent model and y is the entry, so the parent's Id
            // is combined with the entry's AgentId.
            RuleForEach(x => x.AgentParameterList)
                .MustAsync((x, y, c) => CheckIfPasswordDefinedAsync(x.Id, y.AgentId, y.AuthPassword))
                .When(x => x.Type == DataType.Credential)
                .WithMessage(x => string.Format(localizer["Data_Value_RequiredErrorMessage"], localizer["AgentPassword"]));
        }

        /// <summary>
        /// A typed password passes at once without touching the database. Otherwise the stored
        /// parameter is loaded with its agent entries, and the stored credentials are decrypted to
        /// decide the result.
        /// </summary>
        private async Task<bool> CheckIfPasswordDefinedAsync(long parameterId, long? agentId, string authPassword)
        {
            if (!string.IsNullOrEmpty(authPassword))
            {
                return true;
            }

            var existingParameter = await _databaseFactory.QuerySingleAsync<RpaParameter>(
                            query => query.FirstOrDefaultAsync(x => x.Id == parameterId),
                            include: p => p.Include(x => x.AgentParameter));

            // The parameter's own value is decrypted even when only an agent entry is being
            // checked.
            var existingCreds = (await _encryptionService.DecryptValue(existingParameter.Value)).GetAuthCredentialModel();

            // If the agent has no stored entry, the value is null, so an agent check with an empty
            // typed password fails.
            var existingAgentCreds = existingParameter.AgentParameter.FirstOrDefault(x => x.AgentId == agentId)?.Value;
            var existingCred = existingAgentCreds is null ? null : (await _encryptionService.DecryptValue(existingAgentCreds)).GetAuthCredentialModel();

            // Without an agentId, only the parameter's stored password counts. With an agentId,
            // only that agent entry's stored password counts.
            return (!agentId.HasValue && !string.IsNullOrEmpty(existingCreds.Password)) || (agentId.HasValue && !string.IsNullOrEmpty(existingCred?.Password));
        }
    }
}

/*
 * Validates an agent edit form in three ways: a login is required when credentials are enabled, at
 * least one agent group must be selected, and a blank password is accepted only when the stored
 * agent already has a password for the same login. The password rule reads the stored agent
 * through _db with an async predicate, so the validator must be run asynchronously.
 */
using FluentValidation;
using Master.ViewModels.Agents;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using Microsoft.Extensions.Localization;
using Master.Resources;
using Master.Shared;

namespace Master.Models.Validators
{
    public class AgentViewModelEditValidator : AbstractValidator<AgentViewModelEdit>
    {
        private readonly IMasterDatabaseFactory _db;

        public AgentViewModelEditValidator(IMasterDatabaseFactory db, IStringLocalizer<SharedResource> localizer)
        {
            _db = db;
            
            RuleFor(x => x.Login)
                .Must((x, _) => !x.WithCredential || !string.IsNullOrEmpty(x.Login))
                .WithMessage(localizer["Data_Value_RequiredErrorMessage"]);
            
            RuleFor(x => x.Password)
                .MustAsync(async (x, _, c) => !await CheckPasswordRequired(x, c))
                .WithMessage(localizer["Data_Value_RequiredErrorMessage"]);
            
            RuleFor(x => x.SelectedAgentGroupIds)
                .Must((x, _) => x.SelectedAgentGroupIds.Count > 0)
                .WithMessage(localizer["AgentGroup_RequiredErrorMessage"]);
        }

        /// <summary>
        /// Returns true when a password must be typed. For example, with credentials on, an empty
        /// Password, and a stored agent holding login "a" and a password, form login "a" gives
        /// false and the rule passes; form login "b" gives true, because Equals compares ordinally
        /// and case-sensitively.
        /// </summary>
        private async Task<bool> CheckPasswordRequired(AgentViewModelEdit agent, CancellationToken cancellationToken)
        {
            if (!agent.WithCredential || !string.IsNullOrEmpty(agent.Password))
            {
                return false;
            }
            
            var existingAgent = await _db.GetByIdAsync<DetailedAgent>(
                agent.Id, 
                QueryInclude<DetailedAgent>.Empty(), 
                cancellationToken: cancellationToken);

            return existingAgent == null || 
                   string.IsNullOrEmpty(existingAgent.Password) || 
                   string.IsNullOrEmpty(existingAgent.Login) || 
                   !existingAgent.Login.Equals(agent.Login);
        }
    }
}

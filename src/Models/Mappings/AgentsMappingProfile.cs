/*
 * Converts agents between web view models, business-layer models and stored entities using
 * AutoMapper. Passwords typed into the create and edit forms are encrypted by the injected
 * credential manager when mapped inward. The notification-status checkbox selections are folded
 * into one flag value, and the helper methods split that value back into checkbox items, numeric
 * strings or names for display. The facade view model is filled from an agent entity plus its
 * detailed record through IncludeMembers, so it relies on the DetailedAgent map declared alongside
 * it.
 */
using AutoMapper;
using Master.ViewModels.Agents;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Agent;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Models.Mappings;

public class AgentsMappingProfile : Profile
{
    /// <summary>
    /// The credential manager is captured by the mapping lambdas, so encryption runs each time a
    /// view model is mapped, not when the profile is built.
    /// </summary>
    public AgentsMappingProfile(ICredentialManager credentialManager)
    {
        // A password is encrypted only when credentials are enabled and a non-empty password was
        // entered, otherwise the model gets null; notification statuses are likewise null unless
        // robot-error notification is switched on.
        CreateMap<AgentViewModelCreate, AgentModelNew>()
            .ForMember(m => m.AgentGroupIds, opt => opt.MapFrom(p => p.SelectedAgentGroupIds))
            .ForMember(m => m.Password, m => m.MapFrom(p => p.WithCredential && !string.IsNullOrEmpty(p.Password) ? credentialManager.EncryptData(p.Password!) : null))
            .ForMember(m => m.NotificationStatuses, opt => opt.MapFrom(p => p.IsRobotErrorNotificationUsed ? GetCombinedNotificationStatus(p.SelectedNotificationStatuses) : (NotificationStatus?)null))
            .ForMember(m => m.Key, m => m.MapFrom(p => p.AgentKey));
        
        CreateMap<AgentViewModelEdit, AgentModelEdit>()
            .ForMember(m => m.AgentGroupIds, opt => opt.MapFrom(p => p.SelectedAgentGroupIds))
            .ForMember(m => m.AgentGroupIds, opt => opt.MapFrom(p => p.SelectedAgentGroupIds))
            .ForMember(m => m.Password, m => m.MapFrom(p => p.WithCredential && !string.IsNullOrEmpty(p.Password) ? credentialManager.EncryptData(p.Password!) : null))
            .ForMember(m => m.NotificationStatuses, opt => opt.MapFrom(p => p.IsRobotErrorNotificationUsed ? GetCombinedNotificationStatus(p.SelectedNotificationStatuses) : (NotificationStatus?)null));
        
        // Credential, notification, description and screen fields are read from the agent's
        // Detailed record; a missing group collection becomes an empty id list rather than null.
        CreateMap<Agent, AgentModelEdit>()
            .ForMember(m => m.AgentGroupIds,
                opt => opt.MapFrom(p => p.AgentGroups != null ? p.AgentGroups.Select(x => x.Id).ToList() : new List<long>()))
            .ForMember(m => m.WithCredential, opt => opt.MapFrom(p => p.Detailed.WithCredential))
            .ForMember(m => m.Login, opt => opt.MapFrom(p => p.Detailed.Login))
            .ForMember(m => m.Password, opt => opt.MapFrom(p => p.Detailed.Password))
            .ForMember(m => m.NotificationEmail, opt => opt.MapFrom(p => p.Detailed.NotificationEmail))
            .ForMember(m => m.NotificationStatuses, opt => opt.MapFrom(p => p.Detailed.NotificationStatuses))
            .ForMember(m => m.ScreenWidth, opt => opt.MapFrom(p => p.Detailed.ScreenWidth))
            .ForMember(m => m.Description, opt => opt.MapFrom(p => p.Detailed.Description))
            .ForMember(m => m.ScreenHeight, opt => opt.MapFrom(p => p.Detailed.ScreenHeight));

        CreateMap<AgentDependentWorkDefinitionModel, DependentWorkDefinitionInputViewModel>();
        

        // The checkbox items and the selected-value strings are both derived from the single
        // combined NotificationStatuses flag value.
        CreateMap<AgentModelEdit, AgentViewModelEdit>()
            .ForMember(m => m.SelectedAgentGroupIds, opt => opt.MapFrom(p => p.AgentGroupIds))
            .ForMember(m => m.NotificationStatusesList, opt => opt.MapFrom(p => GetSelectedNotificationStatus(p)))
            .ForMember(m => m.SelectedNotificationStatuses, opt => opt.MapFrom(p => GetSelectedNotificationStatusNumbers(p)))
            .ForMember(m => m.AgentKey, m => m.MapFrom(p => p.Key));

        CreateMap<DetailedAgent, AgentFacadeViewModel>()
            .ForMember(m => m.NotificationStatuses, opt => opt.MapFrom(p => GetSelectedNotificationStatusNames(p)));
        
        // IncludeMembers fills the remaining facade members from Detailed using the DetailedAgent
        // map above, so the notification names come from that map.
        CreateMap<EVVIVIO.Master.Common.Models.Entities.Agent, AgentFacadeViewModel>()
            .ForMember(vm => vm.AgentKey, opt => opt.MapFrom(a => a.Key))
            .ForMember(vm => vm.Host, opt => opt.MapFrom(a => a.Host.Name))
            .ForMember(vm => vm.AgentGroups,
                opt => opt.MapFrom(a => a.AgentGroups != null ? a.AgentGroups.Select(x => new AgentGroupInfo(x.Id, x.Name)).ToList() : new List<AgentGroupInfo>()))
            .IncludeMembers(a => a.Detailed);
    }

    /// <summary>
    /// Parses each string with Enum.Parse, which accepts member names or numeric strings, and ORs
    /// the results together; for example, values 1 and 4 combine to 5. Null or empty input yields
    /// null, and a string that does not parse throws.
    /// </summary>
    private static NotificationStatus? GetCombinedNotificationStatus(List<string>? selectedNotificationStatuses)
    {
        if (selectedNotificationStatuses != null && selectedNotificationStatuses.Count > 0)
        {
            var parsedStatuses = selectedNotificationStatuses.Select(s => Enum.Parse<NotificationStatus>(s)).ToList();
            var statusCombined = parsedStatuses[0];

            for (var i = 1; i < parsedStatuses.Count; i++)
            {
                statusCombined |= parsedStatuses[i];
            }

            return statusCombined;
        }

        return null;
    }

    /// <summary>
    /// Produces one item per enum member with its numeric value as Value, selected when all of that
    /// member's bits are set in the agent's flags; with no flags, every item is unselected.
    /// </summary>
    private static List<SelectListItem> GetSelectedNotificationStatus(AgentModelEdit agent)
    {
        return Enum.GetValues(typeof(NotificationStatus))
                   .Cast<NotificationStatus>()
                   .Select(v => new SelectListItem
                   {
                       Text = v.ToString(),
                       Value = ((int)v).ToString(),
                       Selected = agent.NotificationStatuses.HasValue
                                  && (agent.NotificationStatuses.Value & v) == v
                   })
                   .ToList();
    }

    /// <summary>
    /// Returns the numeric strings of the members contained in the flags, so 5 gives "1" and "4"
    /// when those are members, which GetCombinedNotificationStatus can parse back.
    /// </summary>
    private static List<string> GetSelectedNotificationStatusNumbers(AgentModelEdit agent)
    {
        if (!agent.NotificationStatuses.HasValue)
        {
            return new List<string>();
        }

        return Enum.GetValues(typeof(NotificationStatus))
            .Cast<NotificationStatus>()
            .Where(w => (((agent.NotificationStatuses) & w) == w))
            .Select(s => ((int)s).ToString())
            .ToList();
    }

    /// <summary>
    /// Uses the same containment test as the numeric version but returns member names for display.
    /// </summary>
    private static List<string> GetSelectedNotificationStatusNames(DetailedAgent agent)
    {
        if (!agent.NotificationStatuses.HasValue)
        {
            return [];
        }

        var results = Enum.GetValues(typeof(NotificationStatus))
            .Cast<NotificationStatus>()
            .Where(w => (((agent.NotificationStatuses) & w) == w))
            .Select(s => s.ToString())
            .ToList();

        return results;
    }
}

/*
 * Configures AutoMapper conversions between the agent API contracts and business-layer models:
 * list requests become filters through a custom converter, list items and edit models become
 * responses, and create and update requests become models. The injected credential manager is
 * captured in mapping lambdas and runs at map time. Notification statuses travel as a string array
 * in requests, a single combined flag value in models and an array of enum values in responses.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Agent;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Contracts.Requests.V2.Agents;
using EVVIVIO.Master.Contracts.Responses.V2.Agents;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Api.Mappings;

/// <summary>
/// Маппинги для API значений
/// </summary>
public sealed class AgentApiMappingProfile : Profile
{
    /// <summary>
    /// Создаёт экземпляр класса <see cref="AgentApiMappingProfile"/>.
    /// </summary>
    /// <param name="credentialManager">Менеджер пользовательских учётных данных.</param>
    public AgentApiMappingProfile(ICredentialManager credentialManager)
    {
        #region request -> filter

        CreateMap<AgentListRequest, AgentFacadeListFilter>()
            .ConvertUsing(new AgentFilterSetTypeConverter());

        #endregion

        #region entity -> response item

        // Flattens the nested Agent fields. A null Action becomes an empty string, and a missing
        // access group gives a null AccessGroupId instead of throwing.
        CreateMap<AgentFacadeListItem, AgentListResponseItem>()
            .ForMember(m => m.Name,
                opt => opt.MapFrom(p => p.Agent.Name))
            .ForMember(m => m.IsConnected,
                opt => opt.MapFrom(p => p.Agent.IsConnect))
            .ForMember(m => m.IsReconnecting,
                opt => opt.MapFrom(p => p.Agent.IsReconnecting))
            .ForMember(m => m.Action,
                opt => opt.MapFrom(p => p.Agent.Action.HasValue ? p.Agent.Action.Value.ToString() : ""))
            .ForMember(m => m.AccessGroupId,
                opt => opt.MapFrom(p => p.AccessGroup != null ? p.AccessGroup.Id : (long?)null))
            .ForMember(m => m.AgentGroupIds,
                opt => opt.MapFrom(p => p.AgentGroups.Select(p1 => p1.Id)));

        #endregion

        #region request -> model

        // Splits the combined NotificationStatus back into the array of individual enum members
        // whose bits it contains. Password is ignored, so the stored value never reaches the
        // response.
        CreateMap<AgentModelEdit, AgentDetailsResponse>()
            .ForMember(m => m.NotificationStatuses,
                opt => opt.MapFrom(p => p.NotificationStatuses != null
                    ? Enum.GetValues(typeof(NotificationStatus))
                        .Cast<NotificationStatus>()
                        .Where(v => p.NotificationStatuses.Value.HasFlag(v))
                        .ToArray()
                    : null))
            .ForMember(m => m.Password, opt => opt.Ignore());

        // Each mapping call creates a fresh Key with Guid.NewGuid, so the key never comes from the
        // request. Null group ids become an empty list. The password is encrypted only when
        // WithCredential is set and the text is non-empty, and is null otherwise.
        CreateMap<AgentCreateRequest, AgentModelNew>()
            .ForMember(m => m.Key,
                opt => opt.MapFrom(p => Guid.NewGuid()))
            .ForMember(m => m.AgentGroupIds,
                opt => opt.MapFrom(p => p.AgentGroupIds ?? new List<long>()))
            .ForMember(m => m.Password,
                opt => opt.MapFrom(p => p.WithCredential && !string.IsNullOrEmpty(p.Password)
                    ? credentialManager.EncryptData(p.Password)
                    : null))
            .ForMember(m => m.NotificationStatuses,
                opt => opt.MapFrom(p => GetCombinedNotificationStatus(p.NotificationStatuses)));

        // Applies the same password and status rules as create, but generates no key and maps
        // group ids as they arrive.
        CreateMap<AgentUpdateRequest, AgentModelEdit>()
            .ForMember(m => m.Password,
                opt => opt.MapFrom(p => p.WithCredential && !string.IsNullOrEmpty(p.Password)
                    ? credentialManager.EncryptData(p.Password)
                    : null))
            .ForMember(m => m.NotificationStatuses,
                opt => opt.MapFrom(p => GetCombinedNotificationStatus(p.NotificationStatuses)));

        #endregion
    }

    /// <summary>
    /// Получает объединенный статус нотификаций.
    /// </summary>
    private static NotificationStatus? GetCombinedNotificationStatus(string[] notificationStatuses)
    {
        // A null or empty array returns null, which keeps "no statuses given" apart from any flag
        // value.
        if (notificationStatuses is { Length: > 0 })
        {
            // Enum.Parse is case-sensitive here and throws on any name that is not a
            // NotificationStatus member, which fails the whole mapping.
            var statuses = notificationStatuses.Select(s => Enum.Parse<NotificationStatus>(s)).ToList();
            var combinedStatus = statuses[0];
            // Folds the values with bitwise OR. Two distinct flags yield both bits set, while a
            // repeated name leaves the result unchanged.
            for (var i = 1; i < statuses.Count; i++)
                combinedStatus |= statuses[i];
            return combinedStatus;
        }
        return null;
    }
}

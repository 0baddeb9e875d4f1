/*
 * Converts event subscriptions, event logs, handler logs and custom event types between API
 * requests and responses, domain models and stored entities, using AutoMapper. A subscription
 * request carries an observable entity type and an action type, which are turned into an internal
 * message name and a handler type. Its action parameters are wrapped in a dictionary under the key
 * "ActionParameters". That dictionary is saved as a JSON string on the entity and parsed back when
 * read, and GetActionParameters turns the stored entry back into parameter models. Each
 * enum-to-name or enum-to-enum switch has an inverse, so a case added to one must be added to the
 * other, or the reverse mapping throws.
 */
using System.Text.Json;
using AutoMapper;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Contracts.Requests.V2.EventSubscriptions;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using EVVIVIO.Master.EventHandling.Abstractions.Models;
using EVVIVIO.Master.EventHandling.Contracts.Models;
using EVVIVIO.Master.EventHandling.Core.Data.Models;
using Master.Models.EventHandling.Response;

namespace Master.Api.Mappings;

internal sealed class EventHandlingApiMappingProfile : Profile
{
    public EventHandlingApiMappingProfile()
    {
        // The custom converter builds the whole filter, so no member of the request is mapped by
        // name convention.
        CreateMap<EventSubscriptionListRequest, EventSubscriptionListFilter>()
            .ConvertUsing(new EventSubscriptionFilterSetTypeConverter());

        CreateMap<EventSubscriptionListItem, EventSubscriptionListResponseItem>();

        // Only these three members are computed. The rest are copied by matching property names.
        CreateMap<EventSubscriptionCreateRequest, EventSubscriptionModelNew>()
            .ForMember(dest => dest.InternalEventMessageName,
                opt => opt.MapFrom(src => ToInternalEventMessageName(src.ObservableEntityType)))
            .ForMember(dest => dest.HandlerType,
                opt => opt.MapFrom(src => ToHandlerType(src.HandlerType)))
            .ForMember(dest => dest.HandlerConfiguration,
                opt => opt.MapFrom(src => ToHandlerConfiguration(src)));

        CreateMap<EventSubscriptionUpdateRequest, EventSubscriptionModelEdit>()
            .ForMember(dest => dest.InternalEventMessageName,
                opt => opt.MapFrom(src => ToInternalEventMessageName(src.ObservableEntityType)))
            .ForMember(dest => dest.HandlerType,
                opt => opt.MapFrom(src => ToHandlerType(src.HandlerType)))
            .ForMember(dest => dest.HandlerConfiguration,
                opt => opt.MapFrom(src => ToHandlerConfiguration(src)));

        // Reverses the create and update mapping. The message name goes back to an entity type,
        // the handler type goes back to an action type, and the parameters are read out of the
        // configuration dictionary.
        CreateMap<EventSubscriptionModelEdit, EventSubscriptionUpdateRequest>()
            .ForMember(dest => dest.ObservableEntityType,
                opt => opt.MapFrom(src => ToObservableEntityType(src.InternalEventMessageName)))
            .ForMember(dest => dest.ActionParameters,
                opt => opt.MapFrom(src => GetActionParameters(src.HandlerConfiguration)))
            .ForMember(dest => dest.HandlerType,
                opt => opt.MapFrom(src => ToHandlerActionType(src.HandlerType)));

        CreateMap<EventSubscriptionModelNew, EventSubscription>()
            .ForMember(dest => dest.HandlerConfiguration,
                opt => opt.MapFrom(src => SerializeConfiguration(src.HandlerConfiguration)));

        CreateMap<EventSubscriptionModelEdit, EventSubscription>()
            .ForMember(dest => dest.HandlerConfiguration,
                opt => opt.MapFrom(src => SerializeConfiguration(src.HandlerConfiguration)));

        // EventFilter and AccessGroupName are left unset by this map. The JSON configuration
        // string is parsed back into a dictionary.
        CreateMap<EventSubscription, EventSubscriptionModelEdit>()
            .ForMember(dest => dest.EventFilter, opt => opt.Ignore())
            .ForMember(dest => dest.AccessGroupName, opt => opt.Ignore())
            .ForMember(dest => dest.HandlerConfiguration,
                opt => opt.MapFrom(src => DeserializeConfiguration(src.HandlerConfiguration)));

        CreateMap<EventSubscriptionModelEdit, EventSubscriptionDetailsResponse>()
            .ForMember(dest => dest.ObservableEntityType,
                opt => opt.MapFrom(src => ToObservableEntityType(src.InternalEventMessageName)))
            .ForMember(dest => dest.ActionParameters,
                opt => opt.MapFrom(src => GetActionParameters(src.HandlerConfiguration)))
            .ForMember(dest => dest.HandlerType,
                opt => opt.MapFrom(src => ToHandlerActionType(src.HandlerType)));

        CreateMap<EventSubscriptionModelEdit, ViewModels.EventSubscription.EventSubscriptionDeleteViewModel>();

        CreateMap<EventLogModelNew, EventLog>();

        CreateMap<EventLogModelEdit, EventLog>();

        CreateMap<EventLog, EventLogModelEdit>();

        CreateMap<EventLog, EventLogDetailsResponse>()
            .ForMember(dest => dest.CustomEventTypeName,
                opt => opt.MapFrom(src => src.CustomEventType != null ? src.CustomEventType.Name : null))
            .ForMember(dest => dest.HandlerLogs,
                opt => opt.MapFrom(src => src.HandlerLogs));

        // HasError is false for both a null and an empty Error. ErrorSummary keeps at most 200
        // characters, so a 350-character error becomes its first 200 and a shorter one is copied
        // whole. The three counts read HandlerLogs, and only the Success and Failed statuses are
        // counted separately.
        CreateMap<EventLog, EventLogListResponseItem>()
            .ForMember(dest => dest.CustomEventTypeName,
                opt => opt.MapFrom(src => src.CustomEventType != null ? src.CustomEventType.Name : null))
            .ForMember(dest => dest.HasError,
                opt => opt.MapFrom(src => !string.IsNullOrEmpty(src.Error)))
            .ForMember(dest => dest.ErrorSummary,
                opt => opt.MapFrom(src => src.Error != null && src.Error.Length > 200 ? src.Error.Substring(0, 200) : src.Error))
            .ForMember(dest => dest.HandlersCount,
                opt => opt.MapFrom(src => src.HandlerLogs.Count))
            .ForMember(dest => dest.SuccessfulHandlersCount,
                opt => opt.MapFrom(src => src.HandlerLogs.Count(h => h.Status == EventHandlerStatuses.Success)))
            .ForMember(dest => dest.FailedHandlersCount,
                opt => opt.MapFrom(src => src.HandlerLogs.Count(h => h.Status == EventHandlerStatuses.Failed)));

        CreateMap<EventHandlerLogModelNew, EVVIVIO.Master.EventHandling.Core.Data.Models.EventHandlerLog>();

        CreateMap<EventHandlerLogModelEdit, EVVIVIO.Master.EventHandling.Core.Data.Models.EventHandlerLog>();

        CreateMap<EVVIVIO.Master.EventHandling.Core.Data.Models.EventHandlerLog, EventHandlerLogModelEdit>();

        // The subscription name and handler type are taken through the log's EventSubscription
        // navigation property.
        CreateMap<EVVIVIO.Master.EventHandling.Core.Data.Models.EventHandlerLog, EventHandlerLogResponse>()
            .ForMember(dest => dest.EventSubscriptionName,
                opt => opt.MapFrom(src => src.EventSubscription.Name))
            .ForMember(dest => dest.HandlerType,
                opt => opt.MapFrom(src => src.EventSubscription.HandlerType));

        CreateMap<Models.EventHandling.Request.EventTypeCreateRequest, global::EVVIVIO.Master.EventHandling.Core.Data.Models.CustomEventType>();

        CreateMap<Models.EventHandling.Request.EventTypeUpdateRequest, global::EVVIVIO.Master.EventHandling.Core.Data.Models.CustomEventType>();

        // ActiveSubscriptionsCount counts only the subscriptions with IsActive set, not every
        // linked subscription.
        CreateMap<global::EVVIVIO.Master.EventHandling.Core.Data.Models.CustomEventType, EventTypeDetailsResponse>()
            .ForMember(dest => dest.AccessGroupName,
                opt => opt.MapFrom(src => src.AccessGroup != null ? src.AccessGroup.Name : null))
            .ForMember(dest => dest.ActiveSubscriptionsCount,
                opt => opt.MapFrom(src => src.Subscriptions.Count(s => s.IsActive)));

        CreateMap<global::EVVIVIO.Master.EventHandling.Core.Data.Models.CustomEventType, EventTypeListResponseItem>()
            .ForMember(dest => dest.AccessGroupName,
                opt => opt.MapFrom(src => src.AccessGroup != null ? src.AccessGroup.Name : null))
            .ForMember(dest => dest.ActiveSubscriptionsCount,
                opt => opt.MapFrom(src => src.Subscriptions.Count(s => s.IsActive)));
    }

    /// <summary>
    /// Each supported entity type maps to one fixed message-name string. Any other value throws
    /// ArgumentOutOfRangeException, which fails the whole mapping.
    /// </summary>
    private static string ToInternalEventMessageName(ObservableEntityTypes observableEntityType)
    {
        return observableEntityType switch
        {
            ObservableEntityTypes.TransactionItem => "WorkStateChangedMessage",
            ObservableEntityTypes.Workflow => "WorkflowStateChangedMessage",
            ObservableEntityTypes.DataQueueItem => "DataQueueStateChangedMessage",
            _ => throw new ArgumentOutOfRangeException(nameof(observableEntityType), observableEntityType, null)
        };
    }

    /// <summary>
    /// This is the inverse of ToInternalEventMessageName. A null or unrecognised message name
    /// throws, so an edit model holding any other name cannot be mapped to an update request or a
    /// details response.
    /// </summary>
    private static ObservableEntityTypes ToObservableEntityType(string? messageTypeName)
    {
        return messageTypeName switch
        {
            "WorkStateChangedMessage" => ObservableEntityTypes.TransactionItem,
            "WorkflowStateChangedMessage" => ObservableEntityTypes.Workflow,
            "DataQueueStateChangedMessage" => ObservableEntityTypes.DataQueueItem,
            _ => throw new ArgumentOutOfRangeException(nameof(messageTypeName), messageTypeName, null)
        };
    }

    /// <summary>
    /// Both create and update requests are passed here. The parameter list is stored as the
    /// dictionary's only entry, which is what GetActionParameters later looks up by the same key.
    /// </summary>
    private static Dictionary<string, object> ToHandlerConfiguration(EventSubscriptionApiModel request)
    {
        return new Dictionary<string, object>
        {
            { "ActionParameters", request.ActionParameters }
        };
    }

    /// <summary>
    /// A missing dictionary or a missing key gives an empty list rather than null. Only a
    /// JsonElement value is parsed, and that is the form values take after
    /// DeserializeConfiguration. For example, a stored string {"ActionParameters":[...]} is read
    /// back as a JsonElement array and turned into the model list. Any other value type gives an
    /// empty list.
    /// </summary>
    private static List<EventActionParameterModel> GetActionParameters(Dictionary<string, object>? handlerConfiguration)
    {
        if (handlerConfiguration == null || !handlerConfiguration.TryGetValue("ActionParameters", out var actionParamsObj))
        {
            return new List<EventActionParameterModel>();
        }

        if (actionParamsObj is JsonElement jsonElement)
        {
            // A JSON null under the key deserializes to null, and the null-coalescing fallback
            // turns that into an empty list.
            return JsonSerializer.Deserialize<List<EventActionParameterModel>>(jsonElement.GetRawText()) ?? new List<EventActionParameterModel>();
        }

        return new List<EventActionParameterModel>();
    }

    /// <summary>
    /// The action types with the Start prefix map to the WorkItem and Workflow handler types.
    /// Procedure and Http keep the same name.
    /// </summary>
    private static EventHandlerTypes ToHandlerType(EventHandlerActionTypes actionType)
    {
        return actionType switch
        {
            EventHandlerActionTypes.Procedure => EventHandlerTypes.Procedure,
            EventHandlerActionTypes.Http => EventHandlerTypes.Http,
            EventHandlerActionTypes.StartWorkItem => EventHandlerTypes.WorkItem,
            EventHandlerActionTypes.StartWorkflow => EventHandlerTypes.Workflow,
            _ => throw new ArgumentOutOfRangeException(nameof(actionType), actionType, null)
        };
    }

    /// <summary>
    /// This is the inverse of ToHandlerType. An unlisted handler type throws instead of falling
    /// back to a default.
    /// </summary>
    private static EventHandlerActionTypes ToHandlerActionType(EventHandlerTypes handlerType)
    {
        return handlerType switch
        {
            EventHandlerTypes.Procedure => EventHandlerActionTypes.Procedure,
            EventHandlerTypes.Http => EventHandlerActionTypes.Http,
            EventHandlerTypes.WorkItem => EventHandlerActionTypes.StartWorkItem,
            EventHandlerTypes.Workflow => EventHandlerActionTypes.StartWorkflow,
            _ => throw new ArgumentOutOfRangeException(nameof(handlerType), handlerType, null)
        };
    }

    /// <summary>
    /// A null, empty or whitespace-only string gives an empty dictionary. Values in the parsed
    /// dictionary come back as JsonElement because the value type is object. Malformed JSON throws
    /// JsonException.
    /// </summary>
    private static Dictionary<string, object> DeserializeConfiguration(string configurationJson)
    {
        if (string.IsNullOrWhiteSpace(configurationJson))
        {
            return new Dictionary<string, object>();
        }

        return JsonSerializer.Deserialize<Dictionary<string, object>>(configurationJson, GetOptions()) 
               ?? new Dictionary<string, object>();
    }

    /// <summary>
    /// A null configuration is stored as an empty string. DeserializeConfiguration turns that back
    /// into an empty dictionary, so the round trip does not fail.
    /// </summary>
    private static string SerializeConfiguration(Dictionary<string, object> configuration)
    {
        if (configuration == null)
        {
            return string.Empty;
        }

        return JsonSerializer.Serialize(configuration, GetOptions());
    }

    /// <summary>
    /// New options are built on each call. Case-insensitive property matching only affects reading
    /// JSON.
    /// </summary>
    private static JsonSerializerOptions GetOptions()
    {
        return new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };
    }

    /// <summary>
    /// Turns the list request's query values into the generic filter model used for listing
    /// subscriptions.
    /// </summary>
    public class EventSubscriptionFilterSetTypeConverter : ITypeConverter<EventSubscriptionListRequest, EventSubscriptionListFilter>
    {
        public EventSubscriptionListFilter Convert(EventSubscriptionListRequest source, EventSubscriptionListFilter destination,
            ResolutionContext context)
        {
            // No fast filters are ever added, so an empty list is always passed on.
            var fastFilters = new List<FastFilterItem>();
            var customFilters = new List<CustomFilterItem>();

            // An access group id becomes a numeric custom filter on the "AccessGroup" field, with
            // the id as text; for example, id 5 becomes Value "5". Without an id, no custom filter
            // is added.
            if (source.AccessGroupId.HasValue)
            {
                customFilters.Add(new CustomFilterItem
                {
                    FieldId = "AccessGroup",
                    ValueType = FilterValueTypes.BooleanOrNumericOrCombobox,
                    FilterElement = FilterElements.CustomFilterGeneralNumeric,
                    Value = source.AccessGroupId.Value.ToString()
                });
            }

            // ListName is fixed to "EventSubscriptions". The search term is passed through
            // unchanged, even when it is null.
            var model = new EventSubscriptionListFilter
            {
                ListName = "EventSubscriptions",
                SearchTerm = source.SearchTerm,
                FastFilters = fastFilters,
                CustomFilters = customFilters,
            };

            return model;
        }
    }
}

/*
 * Configures AutoMapper conversions between the V2 works API contracts and the business-logic work
 * definition models. It also provides the converter that turns a work list request into a list
 * filter. Read-side maps chain together: a work definition model maps its parameter list through
 * the parameter map, and that map in turn maps each RPA parameter. Create and update requests map
 * the other way, renaming WorkParams to WorkDefinitionParams. The list request converter emits one
 * custom filter per supplied criterion and fixes the list name.
 */
using AutoMapper;
using Master.ApiModels;
using Master.Extensions;
using Master.Models.ApiModels.Tasks.Request;
using Master.Models.ApiModels.Tasks.Response;
using Microsoft.AspNetCore.Mvc;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkDefinitions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.SerializationTypes;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Requests.V2.Works;
using EVVIVIO.Master.Contracts.Responses.V2.Works;
using WorkParamModel = EVVIVIO.Master.Contracts.Responses.V2.Works.WorkParamModel;
using WorkRpaParameterModel = EVVIVIO.Master.Contracts.Responses.V2.Works.WorkRpaParameterModel;

namespace Master.Api.Mappings;

/// <summary>
/// Профиль для маппинга между контрактами и бизнес моделями API
/// </summary>
internal sealed class WorksApiMappingsProfile : Profile
{
    /// <summary>
    /// Создает экземпляр <see cref="WorksApiMappingsProfile"/>
    /// </summary>
    public WorksApiMappingsProfile()
    {
        #region Get

        // ConvertUsing hands the whole conversion to the converter below, so no
        // property-by-property mapping applies to this pair.
        CreateMap<WorkDefinitionListRequest, WorkDefinitionListFilter>()
            .ConvertUsing(new WorkDefinitionFilterSetTypeConverter());

        CreateMap<WorkDefinitionListAgentItem, WorkListResponseAgentItem>();
        CreateMap<WorkDefinitionListProjectItem, WorkListResponseProjectItem>();
        CreateMap<WorkDefinitionListQueueItem, WorkListResponseQueueItem>();
        CreateMap<WorkDefinitionListStatusItem, WorkListResponseStatusItem>();

        // A missing access group yields a null AccessGroupId instead of failing, and the status is
        // rebuilt so its enum value reaches the response as its name string.
        CreateMap<WorkDefinitionListItem, WorkListResponseItem>()
            .ForMember(
                m => m.AccessGroupId,
                opt => opt.MapFrom(p => p.AccessGroup != null ? (long?)p.AccessGroup.Id : null))
            .ForMember(
                m => m.Status,
                opt => opt.MapFrom(p => new WorkListResponseStatusItem
                {
                    Status = p.Status.Status.ToString(),
                    StatusTime = p.Status.StatusTime,
                }));

        // WorkParams is filled from WorkDefinitionParams element by element through the parameter
        // map that follows, which itself relies on the RPA parameter map for its RpaParameter
        // member.
        CreateMap<WorkDefinitionModel, WorkDetailsResponse>()
            .ForMember(m => m.WorkParams, opt => opt.MapFrom(p =>
                p.WorkDefinitionParams));

        CreateMap<EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkDefinitions.WorkParamModel, WorkParamModel>()
            .ForMember(m => m.RpaParameter, opt => opt.MapFrom(p =>
                p.RpaParameter));

        CreateMap<RpaParameterModel, WorkRpaParameterModel>();

        #endregion

        #region Create/Update

        // Both a null and a zero WorkQueueId become 0 in the model, for example null gives 0, 0
        // gives 0 and 7 gives 7; the update map applies the same rule.
        CreateMap<WorkDefinitionCreateRequest, WorkDefinitionModel>()
            .ForMember(d => d.WorkDefinitionParams, opt => opt.MapFrom(s => s.WorkParams))
            .ForMember(d => d.WorkQueueId, opt => opt.MapFrom(s => s.WorkQueueId.HasValue && s.WorkQueueId != default ? s.WorkQueueId : 0));

        CreateMap<WorkDefinitionUpdateRequest, WorkDefinitionModel>()
            .ForMember(d => d.WorkDefinitionParams, opt => opt.MapFrom(s => s.WorkParams))
            .ForMember(d => d.WorkQueueId, opt => opt.MapFrom(s => s.WorkQueueId.HasValue && s.WorkQueueId != default ? s.WorkQueueId : 0));

        CreateMap<WorkParamApiModel, EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkDefinitions.WorkParamModel>();

        CreateMap<TaskParameterForApi, ComplexTaskParameters>();

        // The request's Parameters list is written to TaskParameters, since the names differ and
        // would not match by convention.
        CreateMap<TaskParametersRequest, ParamsForSend>()
            .ForMember(d => d.TaskParameters, opt => opt.MapFrom(s => s.Parameters));
        #endregion

        CreateMap<WorkItem, GetTaskQueueItemStatusResponse>()
            .ConvertUsing(new TaskQueueItemStatusResponseConverter());
    }
}
/// <summary>
/// Конвертер <see cref="WorkDefinitionListRequest"/> в <see cref="WorkDefinitionListFilter"/>
/// </summary>
public class WorkDefinitionFilterSetTypeConverter : ITypeConverter<WorkDefinitionListRequest, WorkDefinitionListFilter>
{
    /// <summary>
    /// Конвертер
    /// </summary>
    public WorkDefinitionListFilter Convert(WorkDefinitionListRequest source, WorkDefinitionListFilter destination,
        ResolutionContext context)
    {
        var fastFilters = new List<FastFilterItem>();
        var customFilters = new List<CustomFilterItem>();

        // Each supplied id is passed as its decimal string, and a criterion left null adds no
        // filter, so a request with no criteria produces an empty custom filter list.
        if (source.AccessGroupId.HasValue)
        {
            customFilters.Add(new CustomFilterItem
            {
                FieldId = "AccessGroup",
                ValueType = FilterValueTypes.Long,
                FilterElement = FilterElements.AccessGroup,
                Value = source.AccessGroupId.Value.ToString()
            });
        }

        // The agent filter uses a multi-list value type even though the request carries a single
        // agent id.
        if (source.AgentId.HasValue)
        {
            customFilters.Add(new CustomFilterItem
            {
                FieldId = "Agents",
                ValueType = FilterValueTypes.MultiList,
                FilterElement = FilterElements.Agents,
                Value = source.AgentId.Value.ToString()
            });
        }

        // Only the Project and WorkQueue filters set an Equal condition; the other filters leave
        // ConditionOperator at its default.
        if (source.ProjectId.HasValue)
        {
            customFilters.Add(new CustomFilterItem
            {
                FieldId = "Project",
                ValueType = FilterValueTypes.List,
                FilterElement = FilterElements.Project,
                ConditionOperator = FilterConditions.Equal,
                Value = source.ProjectId.Value.ToString()
            });
        }

        if (source.QueueId.HasValue)
        {
            customFilters.Add(new CustomFilterItem
            {
                FieldId = "WorkQueue",
                ValueType = FilterValueTypes.List,
                FilterElement = FilterElements.WorkQueue,
                ConditionOperator = FilterConditions.Equal,
                Value = source.QueueId.Value.ToString()
            });
        }

        if (!string.IsNullOrEmpty(source.Status))
        {
            // Parsing ignores case, and a string that parses keeps its original spelling.
            // Enum.TryParse also accepts numeric strings. Any other text is replaced by the name
            // of the enum's zero value, so an unrecognised status still produces a Status filter
            // instead of being dropped.
            var status = Enum.TryParse(typeof(WorkStatus), source.Status, true, out _)
                ? source.Status
                : default(WorkStatus).ToString();

            customFilters.Add(new CustomFilterItem
            {
                FieldId = "Status",
                ValueType = FilterValueTypes.Long,
                FilterElement = FilterElements.Status,
                Value = status
            });
        }

        // ListName is always "WorkDefinitions", and the search term passes through unchanged,
        // including null.
        return new WorkDefinitionListFilter
        {
            ListName = "WorkDefinitions",
            SearchTerm = source.SearchTerm,
            FastFilters = fastFilters,
            CustomFilters = customFilters,
        };
    }
}
